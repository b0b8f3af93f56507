/*
 * Forwards the debug view's start button to the application: while this mediator is registered,
 * each dispatch of the view's local signal is dispatched again as the injected
 * StartApplicationSignal.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using strange.extensions.context.api;

namespace de.ixvabex.mobile.application
{
  public class ApplicationDebugMediator : Mediator
	{
		[Inject]
		public ApplicationDebugView view {get;set;}

		[Inject]
    public StartApplicationSignal startApplicationSignal{get;set;}

    public ApplicationDebugMediator() {}

		public override void OnRegister()
		{
			view.startApplicationSignal.AddListener(onStartApplicationClick);
		}

		public override void OnRemove()
		{
			// This must mirror the AddListener call in OnRegister, so that a removed view no
			// longer calls into this mediator.
			view.startApplicationSignal.RemoveListener(onStartApplicationClick); 
		}

		private void onStartApplicationClick()
		{
			// pass to controller
      startApplicationSignal.Dispatch();
		}
    
  }
}
