/*
 * Scales screen fractions to pixels: (0.1, 0.2, 0.5, 0.25) on 1280x720 gives (128, 144, 640, 180).
 */
using UnityEngine;

namespace de.ixvabex.mobile.application
{
	public class ScreenUtil : IScreenUtil
	{
		public Rect GetScreenRect(float x, float y, float width, float height)
		{
			return new Rect(x * Screen.width, y * Screen.height, width * Screen.width, height * Screen.height);
		}
	}
}
