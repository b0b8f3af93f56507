/*
 * A parameterless signal type of its own, so it can be bound and injected by type.
 */
using strange.extensions.mediation.impl;
using strange.extensions.command.impl;
using strange.extensions.signal.impl;
using strange.extensions.context.api;

namespace de.ixvabex.mobile.application
{
	public class ApplicationStartedSignal : Signal
	{
	    public ApplicationStartedSignal() {}

	}
}
