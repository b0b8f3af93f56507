/*
 * Creates a new GameObject carrying an ApplicationDebugView and parents it under the injected
 * context view, so the debug start button appears when this command runs.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using strange.extensions.context.api;

namespace de.ixvabex.mobile.application
{
    public class ApplicationIndependentStartCommand : Command
	{
		[Inject(ContextKeys.CONTEXT_VIEW)]
		public GameObject contextView {get;set;}

		[Inject]
		public IInput input{get;set;}


    public ApplicationIndependentStartCommand(){}


		public override void Execute()
		{
			Debug.Log("ApplicationIndependentStartCommand::Execute");

			// initialize independent view for current module
			GameObject testView = new GameObject("ApplicationDebugView");
			testView.AddComponent<ApplicationDebugView>();
			// Parenting keeps the new view inside the context view's object hierarchy.
			testView.transform.parent = contextView.transform;
		}


	}
}
