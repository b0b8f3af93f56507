using strange.extensions.signal.impl;

namespace de.ixvabex.mobile.application
{
	/// <summary>
	/// Signal with no payload, dispatched by ApplicationDebugMediator when the start button is clicked.
	/// </summary>
	public class StartApplicationSignal : Signal
	{
	}
}
