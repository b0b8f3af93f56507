using UnityEngine;
using System.Collections;

namespace de.ixvabex.mobile.application
{
	/**
	 * @description Provides model for a content package
	 */
	public class PackageModel {
		
		public string packageName;
		public string packagePath;
		/// <summary>
		/// Holds TargetModel entries filled from packages.json.
		/// </summary>
		public ArrayList targetList = new ArrayList ();
		/// <summary>
		/// Set when the package folder already exists, so downloadMissingPackages skips it.
		/// </summary>
		public bool isDownloaded;
	}

}
