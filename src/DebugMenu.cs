/*
 * Runs a debug start menu that sets the quality level and the local player count, loads built-in
 * scenes, and downloads scenes listed by a web server as asset bundles. Start rewrites the two
 * server paths and starts fetching the scene list. OnGUI draws the menu, or only a progress bar
 * while a load coroutine runs. Update moves a highlight index with the d-pad or arrow keys, and
 * Button compares it against a counter that OnGUI threads through every call. The coroutines share
 * the loading flags, text and progress with OnGUI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Set in the Inspector and loaded by name; a null array just leaves the local section empty.
	/// </summary>
	[SerializeField] private string[] _sceneNames;

	/// <summary>
	/// Scene names from the server with ".unity" removed; stays null until a list request succeeds.
	/// </summary>
	private string[] _networkScenes;
	/// <summary>
	/// Static, so it outlives this component across scene loads; holds downloaded scene names,
	/// which OnGUI then offers as plain loads instead of downloading them again.
	/// </summary>
	private static List<string> _loadedNetworkScenes;

	/// <summary>
	/// _loadingList hides the refresh button while a list request runs; _loadingScene switches
	/// OnGUI to the progress screen.
	/// </summary>
	private bool _loadingList   = false;
	private bool _loadingScene  = false;
	private float _loadingProgress = 0.0f;
	private string _loadingText = string.Empty;

	/// <summary>
	/// The highlighted entry, counted in the order of the Button calls; Update can push it out of
	/// range, and the end of OnGUI wraps it back.
	/// </summary>
	private int _currentButtonIndex;
	private int _confirmedFrame = -1;

	/// <summary>
	/// Only the host part of these paths is replaced in Start; the get path has the scene name plus
	/// ".unity" appended.
	/// </summary>
	[SerializeField] private string _getPath = "http://server.example/Projects/get.php?level=";
	[SerializeField] private string _listPath = "http://server.example/Projects/list.php";
	
	void Start()
	{
		if (_loadedNetworkScenes == null)
			_loadedNetworkScenes = new List<string>();

		// The debug server's address is a build setting.
		string host = new System.Uri(_listPath).Host;
		// Falls back to the list path's own host, which leaves both paths unchanged. Replace swaps
		// the host text in the get path too, so it only changes if the get path contains the same
		// host.
		string server = BuildPrefs.GetString("debugServerAddress", host);
		_getPath = _getPath.Replace(host, server);
		_listPath = _listPath.Replace(host, server);
		
		StartCoroutine(GetNetworkScenes());
	}

	/// <summary>
	/// Each call claims the next index by incrementing index; the entry whose index equals
	/// _currentButtonIndex is drawn between "&gt; &lt;" and also fires on Cross or Return. With the
	/// cursor at 2, for example, the third Button call in OnGUI is the highlighted one.
	/// </summary>
	private bool Button(string message, float buttonWidth, float buttonHeight, ref int index)
	{
		index++;
		
		if (_currentButtonIndex == index - 1)
		{
			if (Gamepad.GetButtonDown(Gamepad.Button.Cross) || Input.GetKeyDown(KeyCode.Return))
			{
				// OnGUI runs for several events a frame; the press acts in the first of them only.
				bool first = _confirmedFrame != Time.frameCount;
				_confirmedFrame = Time.frameCount;
				return first;
			}
		
			// A mouse click still works on the highlighted entry when no key is pressed.
			return GUILayout.Button("> " + message + " <", GUILayout.MinWidth(buttonWidth), GUILayout.MinHeight(buttonHeight));
		}
		else
			return GUILayout.Button(message, GUILayout.MinWidth(buttonWidth), GUILayout.MinHeight(buttonHeight));
	}
	
	void OnGUI()
	{
		int currentIndex = 0;

		// Sizes scale with screen width against a 1024-pixel base: at 2048 pixels wide a button is
		// at least 600 by 90.
		float buttonWidth = 300.0f * Screen.width/1024.0f;
		float buttonHeight = 45.0f * Screen.width/1024.0f;

		if (_loadingScene)
		{
			GUI.Label(new Rect(Screen.width * 0.45f, Screen.height * 0.4f, 500, 50), _loadingText);
			
			Rect bar = new Rect(Screen.width * 0.25f, Screen.height * 0.45f, Screen.width * 0.5f, Screen.height * 0.1f);
			
			// The first box shows the percentage across the full bar; the second, drawn on top, is
			// shrunk to the progress fraction, so 0.4 fills 40% of the width.
			GUI.Box(bar, Mathf.RoundToInt(_loadingProgress * 100) + "%");
			bar.width *= _loadingProgress;
			GUI.Box(bar, string.Empty);

			// Returning here means no Button is called, so the wrap checks at the end are skipped
			// while a load runs.
			return;
		}
				
		GUILayout.BeginArea(new Rect(Screen.width * 0.25f, 0.0f, Screen.width * 0.5f, Screen.height));

		GUILayout.Label("-- Quality --");
		
		GUILayout.BeginHorizontal();
		
		if (Button("Low", Screen.width/6, buttonHeight, ref currentIndex))
		{
			// Indices into the project's quality level list; passing true applies costly changes
			// such as anti-aliasing at once.
			QualitySettings.SetQualityLevel(1, true);
		}
		if (Button("Medium", Screen.width/6, buttonHeight, ref currentIndex))
		{
			QualitySettings.SetQualityLevel(2, true);
		}
		if (Button("High", Screen.width/6, buttonHeight, ref currentIndex))
		{
			QualitySettings.SetQualityLevel(3, true);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.Label("-- Local scenes --");

		if (_sceneNames != null)
		{
			foreach (string scene in _sceneNames)
			{
				if (Button(scene, buttonWidth, buttonHeight, ref currentIndex))
				{
					StartCoroutine(LoadLocalScene(scene));
				}
			}
		}
		
		GUILayout.BeginHorizontal();
		
		if (Button("-", buttonHeight, buttonHeight, ref currentIndex))
		{
			// The player count is kept between 1 and 4 by the two buttons.
			GameSession.instance.numLocalPlayers = Mathf.Max(1, GameSession.instance.numLocalPlayers - 1);
		}
		
		GUILayout.Label("Players: " + GameSession.instance.numLocalPlayers);
		
		if (Button("+", buttonHeight, buttonHeight, ref currentIndex))
		{
			GameSession.instance.numLocalPlayers = Mathf.Min(4, GameSession.instance.numLocalPlayers + 1);
		}
		
		// Evaluated on every GUI event, so the game mode follows the player count: more than one
		// player means Coop.
		GameSession.instance.gameMode = (GameSession.instance.numLocalPlayers > 1 ? GameSession.GameMode.Coop : GameSession.GameMode.SinglePlayer);

		GUILayout.EndHorizontal();
		
		GUILayout.Label(string.Empty);
		
		GUILayout.Label("-- Network Scenes --");
		
		if (_loadedNetworkScenes.Count > 0)
		{
			foreach (string scene in _loadedNetworkScenes)
			{
				if (Button(scene, buttonWidth, buttonHeight, ref currentIndex))
				{
					StartCoroutine(LoadLocalScene(scene));
				}
			}
		}
		
		if (_networkScenes != null)
		{
			foreach (string scene in _networkScenes)
			{
				// Downloaded scenes are already listed above; because && short-circuits, a skipped
				// name never calls Button and takes no index.
				if (!_loadedNetworkScenes.Contains(scene) && Button(scene, buttonWidth, buttonHeight, ref currentIndex))
				{
					StartCoroutine(LoadNetworkScene(scene));
				}
			}
		}
		
		if (_loadingList)
		{
			GUILayout.Label("Loading network scenes...");
		}
		else if (Button("Refresh network scenes", buttonWidth, buttonHeight, ref currentIndex))
		{
			StartCoroutine(GetNetworkScenes());
		}
		
		GUILayout.Label(string.Empty);
		
		GUILayout.Label(string.Empty);
		if (Button("Quit", buttonWidth, buttonHeight, ref currentIndex))
		{
			Application.Quit();
		}

		GUILayout.EndArea();
		
		// Moving up from 0 leaves -1, which wraps to the last entry, and moving past the last
		// entry wraps to 0. With 12 entries, for example, currentIndex ends at 12, so -1 becomes
		// 11 and 12 becomes 0.
		if (_currentButtonIndex < 0)
			_currentButtonIndex = Mathf.Max(0, currentIndex - 1);
		
		if (_currentButtonIndex >= currentIndex)
			_currentButtonIndex = 0;
	}

	/// <summary>
	/// Runs once per frame, unlike OnGUI, so one press moves the highlight by one step.
	/// </summary>
	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.DPadUp) || Input.GetKeyDown(KeyCode.UpArrow))
		{
			_currentButtonIndex--;
		}
		if (Gamepad.GetButtonDown(Gamepad.Button.DPadDown) || Input.GetKeyDown(KeyCode.DownArrow))
		{
			_currentButtonIndex++;
		}
	}

	private IEnumerator LoadLocalScene(string sceneName)
	{
		AsyncOperation loadOperation = Application.LoadLevelAsync(sceneName);
		
		_loadingScene = true;
		_loadingText = "Preparing scene...";

		while (!loadOperation.isDone)
		{
			// Update the loading progress.
			_loadingProgress = loadOperation.progress;
			yield return null;
		}
		
		_loadingScene = false;
	}

	private IEnumerator LoadNetworkScene(string scene)
	{
		_loadingScene = true;
		_loadingText = "Downloading scene...";
		_loadingProgress = 0.0f;
		
		// Clears Unity's asset bundle cache before every download.
		Caching.CleanCache();
		
		WWW sceneRequest = new WWW(_getPath + scene + ".unity");

		while (!sceneRequest.isDone)
		{
			// Update the loading progress.
			_loadingProgress = sceneRequest.progress;
			yield return null;
		}
		
		// The error is only logged; the steps below still run.
		if (sceneRequest.error != null)
			Debug.Log(sceneRequest.error);

		AssetBundleCreateRequest bundleRequest = AssetBundle.CreateFromMemory(sceneRequest.bytes);

		_loadingText = "Loading bundle...";
		
		while (!bundleRequest.isDone)
		{
			// Update the loading progress.
			_loadingProgress = bundleRequest.progress;
			yield return null;
		}

		AssetBundle bundle = bundleRequest.assetBundle;
		
		// If the bundle comes back null, the scene is not loaded and not recorded, so it stays in
		// the download list.
		if (bundle != null)
		{
			AsyncOperation loadOperation = Application.LoadLevelAsync(scene);
			
			// Recorded before the load finishes, so the name moves to the downloaded list right
			// away.
			_loadedNetworkScenes.Add(scene);

			_loadingText = "Preparing scene...";

			while (!loadOperation.isDone)
			{
				// Update the loading progress.
				_loadingProgress = loadOperation.progress;
				yield return null;
			}
		}
		
		_loadingScene = false;
	}

	private IEnumerator GetNetworkScenes()
	{
		_loadingList = true;
		
		WWW listRequest = new WWW(_listPath);
		
		// Yielding the WWW suspends the coroutine until the request completes.
		yield return listRequest;
		
		// On an error the previous list is kept. The text is split on semicolons and empty pieces
		// are dropped, so "a.unity;b.unity;" gives "a" and "b" after the loop below.
		if (listRequest.error == null)
			_networkScenes = listRequest.text.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
			
		if (_networkScenes != null)
		{
			for (int i = 0; i < _networkScenes.Length; i++)
				_networkScenes[i] = _networkScenes[i].Replace(".unity", string.Empty);
		}

		_loadingList = false;
	}
}
