/*
 * A command with an injected input service and an empty Execute, so running it has no effect
 * beyond injection.
 */
using UnityEngine;
using strange.extensions.mediation.impl;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using strange.extensions.context.api;

namespace de.ixvabex.mobile.application
{
    public class ApplicationModuleStartCommand : Command
	{
		[Inject]
		public IInput input{get;set;}

		public override void Execute()
		{
		}
	}
}
