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
	
	/// <summary>
	/// Hues are 0–255 and scaled to 0–1; for example, hue 85 becomes 0.333, or 120°.
	/// </summary>
	public static PlayerColours CreateFromHues(int primaryHue, int secondaryHue, int illuminationHue)
	{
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
		// Zero saturation gives grey at brightness B.
		if (hsbS == 0f)
		{
			red = hsbB;
			green = hsbB;
			blue = hsbB;
		}
		else
		{
			float num = hsbB;
			// Chroma C = B·S; the minimum channel is B - C. B = 1 and S = 0.5 give 0.5 at the
			// minimum.
			float num2 = hsbB * hsbS;
			float num3 = hsbB - num2;
			float num4 = hsbH * 360f;
			if (num4 < 60f)
			{
				red = num;
				green = num4 * num2 / 60f + num3;
				blue = num3;
			}
			else if (num4 < 120f)
			{
				red = -(num4 - 120f) * num2 / 60f + num3;
				green = num;
				blue = num3;
			}
			else if (num4 < 180f)
			{
				red = num3;
				green = num;
				blue = (num4 - 120f) * num2 / 60f + num3;
			}
			else if (num4 < 240f)
			{
				red = num3;
				green = -(num4 - 240f) * num2 / 60f + num3;
				blue = num;
			}
			else if (num4 < 300f)
			{
				red = (num4 - 240f) * num2 / 60f + num3;
				green = num3;
				blue = num;
			}
			else if (num4 <= 360f)
			{
				red = num;
				green = num3;
				blue = -(num4 - 360f) * num2 / 60f + num3;
			}
			else
			{
				red = 0f;
				green = 0f;
				blue = 0f;
			}
		}
		// Clamping keeps inputs outside 0–1 within valid channels.
		return new Color(Mathf.Clamp01(red), Mathf.Clamp01(green), Mathf.Clamp01(blue), hsbA);
	}
}
