/*
 * Lists three placement values, two banner positions and full screen, numbered 0 to 2.
 */
using UnityEngine;

public enum FlurryAdPlacement
{
	BannerBottom = 0,
	BannerTop = 1,
	FullScreen = 2,
}
