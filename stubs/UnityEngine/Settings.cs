// Stand-in for the Unity engine: quality, render and lightmap settings, lights, system information, and the drawing
// calls (Graphics), which keep their settings and draw nothing.
using System;

namespace UnityEngine
{
	public static class QualitySettings
	{
		static int s_Level = 3;

		public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

		public static int GetQualityLevel() { return s_Level; }

		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		/// <summary>
		/// Only the level index is stored here and applyExpensiveChanges is ignored; Unity also
		/// applies that level's settings, such as pixel light count, anti-aliasing and shadow
		/// distance, which stay as they are in this stub.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }

		public static int pixelLightCount { get; set; } = 2;
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; } = 1;
		public static int masterTextureLimit { get; set; }
		public static float shadowDistance { get; set; } = 150f;
		public static float lodBias { get; set; } = 1f;

		/// <summary>
		/// Not part of Unity: it puts the level back to 3 and leaves every other quality setting
		/// unchanged.
		/// </summary>
		internal static void Reset() { s_Level = 3; }
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Color fogColor { get; set; } = Color.grey;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Material skybox { get; set; }
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
		public Texture2D lightmapNear { get; set; }
	}

	/// <summary>Baked light probes. None are baked here, so every sample is black.</summary>
	public sealed class LightProbes : Object
	{
		public Vector3[] positions { get; set; } = new Vector3[0];
		public float[] coefficients { get; set; } = new float[0];
		public int count { get { return positions.Length; } }

		public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients)
		{
			if (coefficients == null || coefficients.Length < 27) throw new ArgumentException("Coefficients array must have 9*3 elements");
			Array.Clear(coefficients, 0, coefficients.Length);
		}
	}

	public enum LightmapsMode { Single = 0, Dual = 1, Directional = 2 }

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
		public static LightProbes lightProbes { get; set; } = new LightProbes();
		public static LightmapsMode lightmapsMode { get; set; }
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public sealed class LightProbeGroup : Component
	{
		public Vector3[] probePositions { get; set; } = new Vector3[0];
	}

	public static class SystemInfo
	{
		/// <summary>Host-facing, as Screen's sizes are: a host or a test sets the device it plays.</summary>
		public static string deviceModel { get; set; } = "Stand-in";
		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>
		/// Always "0" in this stub; Unity gives an identifier unique to the device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "0"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		/// <summary>
		/// Fixed in this stub; Unity reports the real device's memory sizes in megabytes.
		/// </summary>
		public static int systemMemorySize { get { return 1024; } }
		public static int graphicsMemorySize { get { return 256; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceName { get { return "Stand-in"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static string graphicsDeviceVersion { get { return "Stand-in"; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsShadows { get { return true; } }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}
}
