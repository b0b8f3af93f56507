/*
 * Input contract with no members; implementers have nothing to provide.
 */
namespace de.ixvabex.mobile.application
{
	public interface IInput
	{
	}
}
