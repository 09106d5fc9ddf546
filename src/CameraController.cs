using System;
using UnityEngine;

/// <summary>
/// Makes a camera and a HUD for every local player, lays their viewports out for split-screen, and
/// switches to the black transition camera between rounds.
/// </summary>
public class CameraController : SingletonBehaviour<CameraController>
{
	[SerializeField]
	private Camera _playerCameraPrefab;

	[SerializeField]
	private HUD _hudPrefab;

	private Camera[] _playerCameras = new Camera[0];

	/// <summary>
	/// Indexed by local player index; empty while no player cameras exist.
	/// </summary>
	public HUD[] playerHUDs { get; private set; }

	public override void Awake()
	{
		base.Awake();
		playerHUDs = new HUD[0];
	}

	public void CreatePlayerCameras()
	{
		DestroyPlayerCameras();

		int numPlayers = GameSession.instance.numLocalPlayers;
		_playerCameras = new Camera[numPlayers];
		playerHUDs = new HUD[numPlayers];
		for (int i = 0; i < numPlayers; i++)
		{
			_playerCameras[i] = Instantiate(_playerCameraPrefab) as Camera;
			_playerCameras[i].transform.parent = transform;
			ApplyCameraSplitScreen(_playerCameras[i], i);

			HUD hud = Instantiate(_hudPrefab) as HUD;
			hud.transform.parent = transform;
			// Each HUD is placed 5000 units from the next so their sprites never overlap, below the
			// menus.
			hud.transform.position = new Vector3(5000 * i, -2000, 0f);
			ApplyCameraSplitScreen(hud.camera, i);
			hud.Init(i);
			playerHUDs[i] = hud;
		}

		TransitionCamera.instance.Hide();
	}

	public void DestroyPlayerCameras()
	{
		foreach (Camera playerCamera in _playerCameras)
		{
			if (playerCamera != null)
			{
				Destroy(playerCamera.gameObject);
			}
		}
		foreach (HUD hud in playerHUDs)
		{
			if (hud != null)
			{
				Destroy(hud.gameObject);
			}
		}
		_playerCameras = new Camera[0];
		playerHUDs = new HUD[0];
	}

	/// <summary>
	/// Null for an index without a camera.
	/// </summary>
	public Camera GetPlayerCamera(int playerIndex)
	{
		return (playerIndex >= 0 && playerIndex < _playerCameras.Length) ? _playerCameras[playerIndex] : null;
	}

	/// <summary>
	/// Puts the player's camera at the given point, such as the player's eye.
	/// </summary>
	public void SetPlayerCamera(int playerIndex, Transform parent)
	{
		Camera playerCamera = GetPlayerCamera(playerIndex);
		playerCamera.transform.parent = parent;
		playerCamera.transform.localPosition = Vector3.zero;
		playerCamera.transform.localRotation = Quaternion.identity;
	}

	public void ShowTransitionCamera()
	{
		TransitionCamera.instance.Show();
	}

	public void EachHUD(Action<HUD> action)
	{
		foreach (HUD hud in playerHUDs)
		{
			action(hud);
		}
	}

	/// <summary>
	/// Gives the camera its local player's part of the screen: two players one above the other,
	/// player 0 on top, or on a tablet side by side with player 0 on the right, each view turned to
	/// face its player at that end; three or four players take quarters, left to right, then top
	/// to bottom.
	/// </summary>
	public static void ApplyCameraSplitScreen(Camera camera, int playerIndex)
	{
		RemoveCameraSplitScreen(camera);
		int numPlayers = GameSession.instance.numLocalPlayers;
		if (numPlayers <= 1 || playerIndex < 0)
		{
			return;
		}

		if (GameSession.instance.isTabletSplitScreen)
		{
			camera.rect = new Rect((playerIndex == 0) ? 0.5f : 0f, 0f, 0.5f, 1f);
			// Turned a quarter, the view is as wide as the screen is high.
			float aspect = Screen.height / (Screen.width * 0.5f);
			Matrix4x4 projection = camera.orthographic
				? Matrix4x4.Ortho(-camera.orthographicSize * aspect, camera.orthographicSize * aspect, -camera.orthographicSize, camera.orthographicSize, camera.nearClipPlane, camera.farClipPlane)
				: Matrix4x4.Perspective(camera.fieldOfView, aspect, camera.nearClipPlane, camera.farClipPlane);
			camera.projectionMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, (playerIndex == 0) ? 90f : -90f), Vector3.one) * projection;
		}
		else if (numPlayers == 2)
		{
			camera.rect = new Rect(0f, (playerIndex == 0) ? 0.5f : 0f, 1f, 0.5f);
		}
		else
		{
			camera.rect = new Rect((playerIndex % 2) * 0.5f, (playerIndex < 2) ? 0.5f : 0f, 0.5f, 0.5f);
		}
	}

	public static void RemoveCameraSplitScreen(Camera camera)
	{
		camera.rect = new Rect(0f, 0f, 1f, 1f);
		camera.ResetProjectionMatrix();
	}
}
