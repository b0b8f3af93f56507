/*
 * Logs the launch and then dispatches the injected ApplicationStartedSignal, so every listener
 * bound to that signal runs once this command executes.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using strange.extensions.context.api;

namespace de.ixvabex.mobile.application
{
	public class SetupApplicationCommand : Command
	{
		[Inject(ContextKeys.CONTEXT_VIEW)]
		public GameObject contextView {get;set;}

		[Inject]
		public ApplicationStartedSignal applicationStartedSignal{get;set;}

        public SetupApplicationCommand(){}
	

		public override void Execute()
		{
			Debug.Log("ApplicationStartCommand::Execute");
			Debug.LogError("TEST LAUNCH");
			
			// notify startup
			applicationStartedSignal.Dispatch();  
	}
	}
}
