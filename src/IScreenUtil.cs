using UnityEngine;

namespace de.ixvabex.mobile.application
{
	public interface IScreenUtil
	{
		/// <summary>
		/// Turns fractions of the screen into a pixel rect.
		/// </summary>
		Rect GetScreenRect(float x, float y, float width, float height);
	}
}
