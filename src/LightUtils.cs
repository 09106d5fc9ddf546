using UnityEngine;

public static class LightUtils
{
	/// <summary>
	/// The baked light reaching position from direction: the interpolated light probe (nine
	/// coefficients a colour channel) evaluated along direction, alpha 1.
	/// </summary>
	public static Color SampleLight(Renderer renderer, Vector3 position, Vector3 direction)
	{
		float[] probe = new float[27];
		LightmapSettings.lightProbes.GetInterpolatedLightProbe(position, renderer, probe);
		Vector3 d = direction;
		float[] basis = { 1f, d.x, d.y, d.z, d.x * d.y, d.y * d.z, d.z * d.z, d.z * d.x, d.x * d.x - d.y * d.y };
		float[] rgb = new float[3];
		for (int i = 0; i < basis.Length; i++)
		{
			for (int channel = 0; channel < 3; channel++)
			{
				rgb[channel] += probe[i * 3 + channel] * basis[i];
			}
		}
		return new Color(rgb[0], rgb[1], rgb[2], 1f);
	}
}
