// Stand-in for the EZ GUI plug-in: UIManager, the one object that keeps the UI cameras and hands
// pointer input to controls. `instance` finds the scene's manager or makes one, as EZ GUI does.
// No input is read here: a host or a test hands events to a control through its OnInput.
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager s_Instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];

	public static UIManager instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = (UIManager)FindObjectOfType(typeof(UIManager));
				if (s_Instance == null)
				{
					s_Instance = new GameObject("UIManager").AddComponent<UIManager>();
				}
			}
			return s_Instance;
		}
	}

	public static bool Exists()
	{
		return s_Instance != null || FindObjectOfType(typeof(UIManager)) != null;
	}

	/// <summary>
	/// Inserts a camera at index (clamped to the list).
	/// </summary>
	public void AddCamera(Camera cam, int mask, float depth, int index)
	{
		EZCameraSettings settings = new EZCameraSettings();
		settings.camera = cam;
		settings.mask = mask;
		settings.rayDepth = depth;
		System.Collections.Generic.List<EZCameraSettings> list = new System.Collections.Generic.List<EZCameraSettings>(uiCameras);
		list.Insert(Mathf.Clamp(index, 0, list.Count), settings);
		uiCameras = list.ToArray();
	}

	public void RemoveCamera(int index)
	{
		if (index < 0 || index >= uiCameras.Length)
		{
			return;
		}
		System.Collections.Generic.List<EZCameraSettings> list = new System.Collections.Generic.List<EZCameraSettings>(uiCameras);
		list.RemoveAt(index);
		uiCameras = list.ToArray();
	}
}
