/*
 * Chooses a graphics quality level and applies what depends on it: shader LOD ceiling, fixed
 * timestep, Android screen resolution and a per-level CustomSettings entry. Awake on the singleton
 * instance disables screen sleep and records the native size as landscape width and height, which
 * UpdateResolution later scales from. Start picks the level from saved data and applies each
 * setting without broadcasting; SetToDefaultQuality and SetQuality re-run the same updates and
 * then send OnQualitySettingsChanged to every active GameObject.
 */
using UnityEngine;

[ExecuteInEditMode]
public class QualityController : SingletonBehaviour<QualityController>
{
	[SerializeField] private CustomSettings[] _customSettings;

	public static int nativeScreenWidth { get; private set; }
	public static int nativeScreenHeight { get; private set; }
	public CustomSettings customSettings { get; private set; }

	public override void Awake()
	{
		base.Awake();
		// Setup runs only when this object is the singleton instance.
		if (this == QualityController.instance)
		{
			// Since the device will adjust itself automatically when the screensaver is invoked
			// (due to changing resolution mode/quality), it will occasionally mess up a play session
			// when the user resumes the app.
			Screen.sleepTimeout = -1;

			// Max and min store a landscape size whatever the current orientation, e.g. a 720x1280
			// portrait screen stores 1280 wide and 720 high.
			nativeScreenWidth = Mathf.Max(Screen.width, Screen.height);
			nativeScreenHeight = Mathf.Min(Screen.width, Screen.height);

			DebugUtils.Log("Graphics device ID:" + SystemInfo.graphicsDeviceID);
			DebugUtils.Log("Graphics device name:" + SystemInfo.graphicsDeviceName);
			DebugUtils.Log("Graphics device vendor ID:" + SystemInfo.graphicsDeviceVendorID);
			DebugUtils.Log("Graphics device vendor name:" + SystemInfo.graphicsDeviceVendor);
		}
	}

	private void NotifyQualitySettingsChanged()
	{
		// Objects without an OnQualitySettingsChanged handler are skipped because of
		// DontRequireReceiver.
		foreach (GameObject go in GameObject.FindObjectsOfType(typeof (GameObject)))
		{
			go.SendMessage ("OnQualitySettingsChanged", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void Start()
	{
		FindBestQualityLevel ();
		UpdateShaderLOD ();
		UpdateTimeDelta ();
		UpdateResolution ();
		UpdateCustomSettings ();
	}

	public void SetToDefaultQuality(int qualityOffset = 0)
	{
		// Dependent settings are refreshed and broadcast only when the chosen level differs from
		// the current one.
		if( FindBestQualityLevel (qualityOffset) )
		{
			UpdateShaderLOD ();
			UpdateTimeDelta ();
			UpdateResolution ();
			UpdateCustomSettings ();
			NotifyQualitySettingsChanged ();
		}
	}

	public void SetQuality(int qualityLevel)
	{
		if (QualitySettings.GetQualityLevel() != qualityLevel)
		{
			QualitySettings.SetQualityLevel(qualityLevel);
			UpdateShaderLOD();
			UpdateTimeDelta();
			UpdateResolution();
			UpdateCustomSettings();
			NotifyQualitySettingsChanged();
		}
	}

	private bool FindBestQualityLevel(int qualityOffset = 0)
	{
		// The saved value is raised by one, so a stored -2 gives -1 and skips the change; stored 1
		// with offset 1 gives 3, then clamped to the last defined level.
		int quality = SaveGameManager.instance.globalSaveData [0].quality + 1;
		if (BuildPrefs.GetString ("platform", string.Empty) == "OUYA")
		{
			quality = 2;
		}

		if( quality != -1 )
		{
			quality = Mathf.Clamp (quality + qualityOffset, 0, QualitySettings.names.Length - 1);
			if (quality != QualitySettings.GetQualityLevel ())
			{
				// Passing true also applies the settings that are costly to change.
				QualitySettings.SetQualityLevel (quality, true);
				return true;
			}
		}
		return false;
	}

	private void UpdateTimeDelta()
	{
		// Levels 0 and 1 step physics 30 times per second, higher levels 50 times (0.02 s).
		if (QualitySettings.GetQualityLevel() <= 1)
		{
			Time.fixedDeltaTime = 1f/30f;
		}
		else
		{
			Time.fixedDeltaTime = .020f;
		}
	}

	private void UpdateShaderLOD()
	{
		switch (QualitySettings.GetQualityLevel())
		{
		case 0:
			Shader.globalMaximumLOD = 150;
			break;
		case 1:
			Shader.globalMaximumLOD = 200;
			break;
		case 2:
			Shader.globalMaximumLOD = 250;
			break;
		case 3:
		// Level 3 and any higher level share the top ceiling.
		default:
			Shader.globalMaximumLOD = 300;
			break;
		}
	}

	private void UpdateResolution()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			if (GameSession.isOuyaBuild)
			{
				if (QualitySettings.GetQualityLevel() >= 2)
				{
					// The OUYA only likes certain resolutions... This one is 16:9
					Screen.SetResolution(1280, 720, true);
				}
				else
				{
					// The OUYA only likes certain resolutions...
					Screen.SetResolution(1136, 640, true);
				}
			}
			else
			{
				// Other Android devices scale from the native landscape size recorded in Awake.
				int width = nativeScreenWidth;
				int height = nativeScreenHeight;

				if (QualitySettings.GetQualityLevel() < 2)
				{
					// Levels 0 and 1 render at 75%, e.g. 1920x1080 becomes 1440x810.
					width = Mathf.RoundToInt(width * 0.75f);
					height = Mathf.RoundToInt(height * 0.75f);
				}
				else if (QualitySettings.GetQualityLevel() < 3 && height > 800)
				{
					// Level 2 on screens taller than 800 caps height at 720 and keeps the aspect
					// ratio: 1920x1080 becomes 1280x720; level 3 and up keep the native size.
					width = Mathf.RoundToInt((720f * nativeScreenWidth) / nativeScreenHeight);
					height = Mathf.RoundToInt(720f);
				}

				DebugUtils.Log("New screen res: ", width, "x", height);
				Screen.SetResolution(width, height, true);
			}
		}
	}

	private void UpdateCustomSettings()
	{
		var qualityLevel = QualitySettings.GetQualityLevel();
		// Levels past the end of the array reuse its last entry.
		if (qualityLevel < _customSettings.Length)
		{
			customSettings = _customSettings[qualityLevel];
		}
		else
		{
			customSettings = _customSettings[_customSettings.Length - 1];
		}
	}

	[System.Serializable]
	public class CustomSettings
	{
		public float drawDistance = 200.0f;
		public bool enableFog = true;
	}
}
