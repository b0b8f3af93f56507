using UnityEngine;

namespace de.ixvabex.mobile.application
{
	/**
	 * @description Provides general Application properties
	 */
	public class ApplicationModel : IApplicationModel
	{

		/// <summary>
		/// Holds no state; Reset has nothing to clear.
		/// </summary>
		public ApplicationModel()
		{

		}

		public void Reset()
		{
			
		}

	}

}
