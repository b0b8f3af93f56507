using strange.extensions.context.impl;

namespace de.ixvabex.mobile.application
{
	/// <summary>
	/// Binds the models, signals to commands and the debug view to its mediator, then runs
	/// SetupApplicationCommand once.
	/// </summary>
	public class ApplicationContext : Context
	{
		public ApplicationContext(ContextView contextView) : base(contextView) {}

		protected override void MapBindings()
		{
			BindSingleton<IApplicationModel, ApplicationModel>();
			Bind<IScreenUtil, ScreenUtil>();
			Bind<IInput, TouchInput>();
			BindCommand<ApplicationStartedSignal, ApplicationIndependentStartCommand>();
			BindCommand<StartApplicationSignal, ApplicationModuleStartCommand>();
			BindMediator<ApplicationDebugView, ApplicationDebugMediator>();
		}

		protected override void Launch()
		{
			Run<SetupApplicationCommand>();
		}
	}
}
