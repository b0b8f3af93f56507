using strange.extensions.context.impl;

namespace de.ixvabex.mobile.application
{
	/// <summary>
	/// The context view on the scene's root GameObject: starts the application's context.
	/// </summary>
	public class ApplicationRoot : ContextView
	{
		void Awake()
		{
			new ApplicationContext(this).Start();
		}
	}
}
