/*
 * Holds one target read from the package list: its type, media path or link, scale and position
 * values, its owning package and, once a dataset is loaded, the matching trackable.
 */
using UnityEngine;

namespace de.ixvabex.mobile.application
{
	/**
	 * @description Provides model for a content target
	 */
	public class TargetModel {

		public PackageModel package;
		public TrackableBehaviour trackableBehaviour;
	
		public string targetName;
		public string targetType;
		public string targetPath;
		public string targetLink;
		public float scaleX;
		public float scaleY;
		public float positionX;
		public float positionY;
		public float positionZ;
}

}
