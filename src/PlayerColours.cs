/*
 * Holds a player's three colours, which default to white. It can also build them from hue values
 * combined with the saturation and brightness defaults stored in LevelMetadata. All inputs in the
 * 0–255 range are divided by byte.MaxValue before ToColor converts them from HSB to RGB.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerColours
{
	public Color primaryColour;
	public Color secondaryColour;
	public Color illuminationColour;
	
	public PlayerColours()
	{
		primaryColour = Color.white;
		secondaryColour = Color.white;
		illuminationColour = Color.white;
	}
	
	public static PlayerColours CreateFromHues(int primaryHue, int secondaryHue, int illuminationHue)
	{
		// Hue 128 becomes 128/255 ≈ 0.502, which ToColor turns into about 180.7 degrees.
		return new PlayerColours
		{
			primaryColour = ToColor((float)primaryHue / byte.MaxValue, (float)LevelMetadata.instance.defaultCustomizationPrimarySaturation / byte.MaxValue, (float)LevelMetadata.instance.defaultCustomizationPrimaryBrightness / byte.MaxValue, 1f),
			secondaryColour = ToColor((float)secondaryHue / byte.MaxValue, (float)LevelMetadata.instance.defaultCustomizationSecondarySaturation / byte.MaxValue, (float)LevelMetadata.instance.defaultCustomizationSecondaryBrightness / byte.MaxValue, 1f),
			illuminationColour = ToColor((float)illuminationHue / byte.MaxValue, (float)LevelMetadata.instance.defaultCustomizationIlluminationSaturation / byte.MaxValue, (float)LevelMetadata.instance.defaultCustomizationIlluminationBrightness / byte.MaxValue, 1f)
		};
	}

	public static Color ToColor(float hsbH, float hsbS, float hsbB, float hsbA)
	{
		float red;
		float green;
		float blue;
		// Zero saturation gives grey, with every channel equal to the brightness.
		if (hsbS == 0f)
		{
			red = hsbB;
			green = hsbB;
			blue = hsbB;
		}
		else
		{
			// Chroma is the gap between the largest and smallest channel, and each 60-degree
			// sector ramps one channel between them.
			float chroma = hsbB * hsbS;
			float minChannel = hsbB - chroma;
			float hueDegrees = hsbH * 360f;
			// For h = 0.5, s = 1, b = 1: the hue is 180 degrees, chroma is 1 and minChannel is 0,
			// so the fourth sector gives red 0, green −(180 − 240)/60 = 1, blue 1.
			if (hueDegrees < 60f)
			{
				red = hsbB;
				green = hueDegrees * chroma / 60f + minChannel;
				blue = minChannel;
			}
			else if (hueDegrees < 120f)
			{
				red = -(hueDegrees - 120f) * chroma / 60f + minChannel;
				green = hsbB;
				blue = minChannel;
			}
			else if (hueDegrees < 180f)
			{
				red = minChannel;
				green = hsbB;
				blue = (hueDegrees - 120f) * chroma / 60f + minChannel;
			}
			else if (hueDegrees < 240f)
			{
				red = minChannel;
				green = -(hueDegrees - 240f) * chroma / 60f + minChannel;
				blue = hsbB;
			}
			else if (hueDegrees < 300f)
			{
				red = (hueDegrees - 240f) * chroma / 60f + minChannel;
				green = minChannel;
				blue = hsbB;
			}
			else if (hueDegrees <= 360f)
			{
				red = hsbB;
				green = minChannel;
				blue = -(hueDegrees - 360f) * chroma / 60f + minChannel;
			}
			else
			{
				// Hues beyond 360 degrees give black.
				red = 0f;
				green = 0f;
				blue = 0f;
			}
		}
		// Each channel is clamped to 0–1, and alpha passes through unchanged.
		return new Color(Mathf.Clamp01(red), Mathf.Clamp01(green), Mathf.Clamp01(blue), hsbA);
	}
}
