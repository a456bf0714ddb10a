/*
 * Exposes platform flags and platform lists, and computes the screen's physical diagonal size.
 */
using UnityEngine;

namespace GameCore {
public class ApplicationExtension {

	public static bool isMobilePlatform { get; private set; }
	public static RuntimePlatform[] mobilePlatforms;

	public static bool isStandalonePlatform { get; private set; }
	public static RuntimePlatform[] standalonePlatforms;
	public static bool isStandalonePlatformOrEditor => isStandalonePlatform || Application.isEditor;

	/// <summary>
	/// Each side in pixels divided by dpi gives inches, so 1080x1920 at 480 dpi gives 2.25 and 4,
	/// for a diagonal of about 4.59.
	/// </summary>
	public static float GetDeviceDiagonalSizeInInches() {
		var screenWidth = Screen.width / Screen.dpi;
		var screenHeight = Screen.height / Screen.dpi;
		return Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
	}
}
}//end namespace
