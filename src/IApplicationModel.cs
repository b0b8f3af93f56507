/*
 * Contract for the application model, whose only member is a reset.
 */
namespace de.ixvabex.mobile.application
{
	public interface IApplicationModel
	{
		void Reset();
	}
}
