namespace de.ixvabex.mobile.application
{
	/// <summary>
	/// The input injected as IInput; no member of it is called yet.
	/// </summary>
	public class TouchInput : IInput
	{
	}
}
