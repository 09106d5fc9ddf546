/*
 * Runs one player's menus on their own camera, moving between them with optional blurred
 * screenshot backdrops, logo animation, music fades and a back-link history. Show is the single
 * entry point. It records the target in beingBroughtInMenu, then either hides everything, brings a
 * menu in from nothing, or dismisses the current menu and brings the next one in. Blur transitions
 * go through ShowRoutine and ShowBlurredShot, which capture, fade in and switch off the player
 * cameras, and through HideRoutine, which restores the cameras, fades out and resets the time
 * scale. Completion work passes through four one-shot Action fields; each is run once by the next
 * matching callback and then cleared.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class MenuManager : MonoBehaviour
{
	[SerializeField] private Camera _menuCamera;

	public bool isOpen { get { return currentMenu != null; } }
	public Menu currentMenu { get; private set; }
	/// <summary>
	/// This is the target of the transition in progress. Dismiss callbacks and HideRoutine copy it
	/// into currentMenu, which is how a hide leaves currentMenu null.
	/// </summary>
	public Menu beingBroughtInMenu { get; private set; }
	public int playerIndex { get; private set; }
	public static bool logMenuTransitionsForDebug = false;

	[SerializeField] private CaptureBlurredShot _captureEffect;
	[SerializeField] private Sprite _captureEffectSprite;
	[SerializeField] private float _fadeEffectSpeed = 0.5f;

	public Menu pauseMenu;
	public DialogController dialogController;
	public Menu loadingMenu;
	public Menu scoreMenu;
	public ScoreMenuController scoreMenuController;
	public Menu votingMenu;
	public Menu endOfLevelMenu;
	public Menu buyNowMenu;
	public Menu splitScreenDeathmatchMenu;
	public Menu botmatchMapMenu;
	public MultiplayMenuController multiplayerMenuController;
	public VotingMenuController votingMenuController;
	public MenuElement fadeToBlackOverlay;
	public Menu fadeToBlackMenu;
	public EndOfLevelController endOfLevelController;
	public MenuHeading logoElement;
	[SerializeField] private GameStarter _gameStarter;
	public GameObject selector;

	public GameStarter gameStarter { get { return _gameStarter; } }

	public enum MenuChangeOption
	{
		None,
		FadeInBlurredOnChange,
		FadeOutBlurOnChange,
		DoNotFadeInBlur,
		DoNotFadeOutBlur,
		DismissLogo,
		DismissLogoImmediate,
		DoNotBringInLogo,
		BringInLogo,
		DoNotRecordHistory,
	}

	private void Awake()
	{
		playerIndex = -1;
		_menuCamera.transparencySortMode = TransparencySortMode.Orthographic;
	}

	public void Init(int index)
	{
		playerIndex = index;

		CameraController.ApplyCameraSplitScreen(_menuCamera, playerIndex);
	}

	private void Start()
	{
		bool setInitialMenus = false;

		// Awake leaves the index at -1, so only a manager whose Init was not called before Start
		// takes slot 0 and opens the pause menu itself. Managers built by MenuManagerFactory are
		// initialised first and start closed.
		if(playerIndex == -1)
		{
			Init(0);
			setInitialMenus = true;
		}

		_menuCamera.enabled = true;
		_captureEffect.gameObject.SetActive(false);
		UIManager.instance.AddCamera(camera, LayerPresets.UIMask, float.PositiveInfinity, UIManager.instance.uiCameras.Length);

		// Init all child menus
		foreach(Menu menu in GetComponentsInChildren<Menu>(true))
		{
			// Inactive children are included because of the true argument, so menus that start
			// disabled still receive Init with this manager before any Show.
			menu.Init(this);
		}

		if(setInitialMenus)
		{
			Show(pauseMenu);
		}
	}

	private void OnDestroy()
	{
		if(UIManager.Exists())
		{
			for(int i = 0; i < UIManager.instance.uiCameras.Length; i++)
			{
				if(UIManager.instance.uiCameras[i].camera == this.camera)
				{
					UIManager.instance.RemoveCamera(i);
					break;
				}
			}
		}
	}

	public void Show(Menu toMenu, params MenuChangeOption[] menuChangeOptions)
	{
		HashSet<MenuChangeOption> menuChangeOptionsSet = new HashSet<MenuChangeOption>(menuChangeOptions);

		DebugUtils.Log("Show menu: ", currentMenu, " -> ", toMenu,
			"(", String.Join(",", new List<MenuChangeOption>(menuChangeOptionsSet).ConvertAll(x => String.Empty + x).ToArray()) + ")");

		// Don't bother if it's already the current menu being displayed
		if(currentMenu == toMenu)
		{
			// This also makes Hide do nothing when no menu is open, so the hide branch below
			// always has a current menu to dismiss.
			return;
		}

		// Save meta description of change for later use
		beingBroughtInMenu = toMenu;

		// Hide and back out of the menu system
		if(toMenu == null)
		{
			// Hide menu title stuff
			if(!TitleMenu.hasInstance)
			{
				// This is skipped on the title screen, where TitleMenu drives the music. Elsewhere
				// game audio returns to full volume as the menu music fades.
				MusicManager.instance.FadeMusicOutOfMenu();
				MultiAudioManager.instance.gameVolume = 1f;
			}

			// Dismiss logo if it's visible
			Action dismissAction = delegate
			{
				// DoNotFadeOutBlur dismisses without HideRoutine, so the player cameras stay
				// disabled, the backdrop stays up and Time.timeScale is not restored.
				if(menuChangeOptionsSet.Contains(MenuChangeOption.DoNotFadeOutBlur))
				{
					DismissCurrentMenuDirect();
				}
				else
				{
					DismissCurrentMenu();
				}
			};

			DebugUtils.LogWarning("logoElement.isLogoOrHeadingActive ", logoElement.isLogoOrHeadingActive);
			if(logoElement.isLogoOrHeadingActive)
			{
				logoElement.DismissAll(() => { dismissAction(); });
			}
			else
			{
				dismissAction();
			}

			return;
		}
		// Show a menu from nothing
		else if(currentMenu == null)
		{
			// Play title screen music, could also set pausemusic parameter here
			if(!TitleMenu.hasInstance && !toMenu.dontFadeOutMusic)
			{
				MusicManager.instance.FadeMusicIntoMenu();
				MultiAudioManager.instance.gameVolume = 0f;
			}

			// Spawn logo
			if(!menuChangeOptionsSet.Contains(MenuChangeOption.DoNotBringInLogo))
			{
				logoElement.BringIn();
			}

			// If we're not doing a fade in blur, immediately active it for a proper pause effect
			if(menuChangeOptionsSet.Contains(MenuChangeOption.DoNotFadeInBlur))
			{
				// The capture object is switched off here, so a later HideRoutine fade finds it
				// inactive and skips the alpha animation.
				_captureEffect.gameObject.SetActive(false);
				BringInMenuDirect(toMenu);
			}
			else
			{
				StartCoroutine(ShowRoutine(toMenu));
			}
		}
		// Change between two menus
		else
		{
			// Record history for new menu by adding in the menu we're transitioning to for history
			if(!menuChangeOptionsSet.Contains(MenuChangeOption.DoNotRecordHistory))
			{
				// History is only rewritten when the link differs and the new menu is not one the
				// current menu links back to, so returning to a menu keeps its original back-link
				// and no loop forms.
				if((toMenu.linkedFromMenu == null || toMenu.linkedFromMenu != currentMenu) && !currentMenu.VerifyMenuLinkInHistory(toMenu))
				{
					// Skip current menu in the link history if it doesn't record history links
					if(currentMenu.doNotRecordInLinkHistories)
					{
						toMenu.SetLinkedFromMenu(currentMenu.linkedFromMenu);
					}
					else
					{
						toMenu.SetLinkedFromMenu(currentMenu);
					}
				}
			}

			// Update music
			if(!TitleMenu.hasInstance && currentMenu.dontFadeOutMusic)
			{
				MusicManager.instance.FadeMusicIntoMenu();
				MultiAudioManager.instance.gameVolume = 0f;
			}

			// Deal with the logo sttuff
			if(!menuChangeOptionsSet.Contains(MenuChangeOption.DoNotBringInLogo) || toMenu.menuName != string.Empty)
			{
				logoElement.SetHeadingTextForMenu(null);
			}

			// The current menu leaves first. Then ShowRoutine captures and fades in a fresh
			// backdrop, and the end of that fade runs the pending action that brings toMenu in.
			// Until then currentMenu still points at the old menu.
			if(menuChangeOptionsSet.Contains(MenuChangeOption.FadeInBlurredOnChange))
			{
				blurEffectTransisionCompleteTempAction = new Action(() => { BringInMenuDirect(toMenu); });
				currentMenu.Dismiss(delegate()
				{
					StartCoroutine(ShowRoutine());
				});
			}
			else if(menuChangeOptionsSet.Contains(MenuChangeOption.FadeOutBlurOnChange))
			{
				// The order is reversed here. DismissCurrentMenu sets currentMenu to toMenu,
				// HideRoutine restores the player cameras and fades the backdrop out, and only
				// then does the pending action re-enable the menu camera and bring toMenu in.
				hideRoutineTransisionCompleteTempAction = new Action(() =>
				{
					_menuCamera.enabled = true;
					BringInMenuDirect(toMenu);
				});
				DismissCurrentMenu();
			}
			else
			{
				currentMenu.Dismiss(delegate()
				{
					BringInMenuDirect(toMenu);
				});
			}
		}

		if(menuChangeOptionsSet.Contains(MenuChangeOption.BringInLogo))
		{
			logoElement.gameObject.SetActive(true);
		}

		if(logoElement.isLogoOrHeadingActive)
		{
			if(menuChangeOptionsSet.Contains(MenuChangeOption.DismissLogoImmediate))
			{
				logoElement.DismissImmediate();
			}
			else if(menuChangeOptionsSet.Contains(MenuChangeOption.DismissLogo))
			{
				logoElement.DismissAll();
			}
		}
		else if(menuChangeOptionsSet.Contains(MenuChangeOption.BringInLogo))
		{
			logoElement.BringIn();
		}
	}

	/// <summary>
	/// This one-shot callback runs after the next menu finishes bringing in and is then cleared.
	/// ShowLoadingScreen uses it to report that the loading menu is up.
	/// </summary>
	public System.Action menuBroughtInTempAction;

	private void BringInMenuDirect(Menu menu)
	{
		DebugUtils.LogWarning("Menu change: ", currentMenu, " -> ", menu);

		currentMenu = menu;
		_menuCamera.enabled = true;
		menu.BringIn(delegate
		{
			if(menuBroughtInTempAction != null)
			{
				menuBroughtInTempAction();
				menuBroughtInTempAction = null;
			}
		});
	}

	public System.Action menuDismissedTempAction;

	private void DismissCurrentMenuDirect()
	{
		DebugUtils.Log("DismissCurrentMenuDirect");

		currentMenu.Dismiss(delegate
		{
			currentMenu = beingBroughtInMenu;

			if(menuDismissedTempAction != null)
			{
				menuDismissedTempAction();
				menuDismissedTempAction = null;
			}
		});
	}

	private void DismissCurrentMenu()
	{
		DebugUtils.Log("DismissCurrentMenu ", currentMenu);

		currentMenu.Dismiss(delegate
		{
			currentMenu = beingBroughtInMenu;
			StartCoroutine(HideRoutine());
		});
	}

	public void ShowBuyNowScreen()
	{
		Show(buyNowMenu);
	}

	public void ShowLoadingScreen(System.Action onFinish = null, bool showBlurredShot = true)
	{
		// A null onFinish leaves any callback already pending in place rather than clearing it.
		if(onFinish != null)
		{
			menuBroughtInTempAction = onFinish;
		}

		if(showBlurredShot)
		{
			// With a player present, no cutscene and no score display, the option is None, so
			// switching from another menu is a plain swap. Otherwise the old menu gives way to a
			// fresh blurred capture. When no menu is open, the blur-from-nothing path runs either
			// way.
			Show(loadingMenu, MenuChangeOption.DismissLogo,

				(PlayerManager.hasInstance && !CutsceneController.hasInstance && GameController.instance.stateMachine.state != GameController.State.DisplayScores)
				? MenuChangeOption.None
				: MenuChangeOption.FadeInBlurredOnChange,

				MenuChangeOption.DoNotBringInLogo);
		}
		else
		{
			Show(loadingMenu, MenuChangeOption.DismissLogo,
				MenuChangeOption.None,
				MenuChangeOption.DoNotFadeInBlur,
				MenuChangeOption.DoNotBringInLogo);
		}
	}

	private IEnumerator ShowRoutine(Menu menuToShow)
	{
		yield return StartCoroutine(ShowRoutine());

		BringInMenuDirect(menuToShow);
	}

	private IEnumerator ShowRoutine()
	{
		_menuCamera.enabled = true;

		Screen.lockCursor = false;

		if(PlayerManager.hasInstance)
		{
			Player player = PlayerManager.instance.GetLocalPlayer(playerIndex);

			if(player != null)
			{
				// Only single player freezes game time. The fade counts real time, so it still
				// runs at a time scale of 0.
				if(GameSession.instance.gameMode == GameSession.GameMode.SinglePlayer)
				{
					Time.timeScale = 0f;
				}

				Camera playerHUDCamera = player.playerHUD.camera;
				Camera playerCamera = CameraController.instance.GetPlayerCamera(playerIndex);
				Camera playerWeaponCamera = player.playerWeapon.weaponCamera;

				yield return ShowBlurredShot(playerCamera, playerWeaponCamera);

				if(playerCamera != null)
				{
					playerCamera.enabled = false;
				}

				if(playerWeaponCamera != null)
				{
					playerWeaponCamera.gameObject.SetActive(false);
				}

				if(playerHUDCamera != null)
				{
					playerHUDCamera.enabled = false;
				}
			}
			else
			{
				yield return ShowBlurredShot(Camera.main);
			}
		}
		else
		{
			yield return ShowBlurredShot(Camera.main);
		}
	}

	private Action blurEffectTransisionCompleteTempAction;

	private IEnumerator FadeBlurEffectSprite(float fromAlpha, float toAlpha)
	{
		// When the capture object is inactive the whole fade is skipped, and the pending
		// completion action is not run.
		if(!_captureEffect.gameObject.activeSelf)
		{
			yield break;
		}

		_captureEffectSprite.renderer.enabled = true;
		_captureEffectSprite.Color = new Color(1f, 1f, 1f, fromAlpha);

		float t = 0f;
		// Progress follows real time. With _fadeEffectSpeed at 0.5 and frames of about 0.0167 s, t
		// grows by about 0.033 per frame and reaches 1 after roughly 30 frames.
		while(t < 1f)
		{
			float time = Time.realtimeSinceStartup;
			_captureEffectSprite.Color = new Color(1f, 1f, 1f, Mathf.Lerp(fromAlpha, toAlpha, t));

			yield return null;

			float timeDelta = Time.realtimeSinceStartup - time;
			t += timeDelta / _fadeEffectSpeed;
		}

		// The loop last drew a value below the target, so the exact target alpha is set here.
		_captureEffectSprite.Color = new Color(1f, 1f, 1f, toAlpha);

		if(Mathf.Approximately(toAlpha, 0f))
		{
			_captureEffectSprite.renderer.enabled = false;
		}

		if(blurEffectTransisionCompleteTempAction != null)
		{
			DebugUtils.Log("Executing blurEffectTransisionCompleteTempAction");
			blurEffectTransisionCompleteTempAction();
			blurEffectTransisionCompleteTempAction = null;
		}
	}

	public void Hide(params MenuChangeOption[] menuChangeOptions)
	{
		Show(null, menuChangeOptions);
	}

	private Action hideRoutineTransisionCompleteTempAction;

	// For fade out black section
	private IEnumerator HideRoutine()
	{
		DebugUtils.Log("HideRoutine ", currentMenu);

		// This undoes what ShowRoutine switched off for this player before the backdrop fades out,
		// so the game view shows through the fading blur.
		if(PlayerManager.hasInstance)
		{
			Player player = PlayerManager.instance.GetLocalPlayer(playerIndex);

			if(player != null)
			{
				Camera playerHUDCamera = player.playerHUD.camera;
				Camera playerCamera = CameraController.instance.GetPlayerCamera(playerIndex);
				Camera playerWeaponCamera = player.playerWeapon.weaponCamera;

				if(playerCamera != null)
				{
					playerCamera.enabled = true;
				}

				if(playerWeaponCamera != null)
				{
					playerWeaponCamera.gameObject.SetActive(true);
				}

				if(playerHUDCamera != null)
				{
					playerHUDCamera.enabled = true;
				}
			}
		}

		yield return StartCoroutine(FadeBlurEffectSprite(1f, 0f));

		// The time scale is restored only after the fade, so a single-player game stays frozen
		// until the backdrop is gone.
		currentMenu = beingBroughtInMenu;
		Time.timeScale = 1f;
		fadeToBlackMenu.Dismiss();

		if(hideRoutineTransisionCompleteTempAction != null)
		{
			DebugUtils.Log("executing hideroutine action");
			hideRoutineTransisionCompleteTempAction();
			hideRoutineTransisionCompleteTempAction = null;
		}
	}

	public void FadeInBlack(float duration)
	{
		// Quite dirty, a proper algorithm will compare total elapsed time against transitin duration if the scale is different.
		fadeToBlackOverlay.panelBase.GetTransition(UIPanelManager.SHOW_MODE.BringInForward).animParams[0].duration = duration;
		fadeToBlackMenu.BringIn();
	}

	public void FadeOutBlack(float duration)
	{
		// Quite dirty, a proper algorithm will compare total elapsed time against transition time taken and transitin duration if the scale is different.
		fadeToBlackOverlay.panelBase.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).animParams[0].duration = duration;
		fadeToBlackMenu.Dismiss();
	}

	private void Update()
	{		
	}

	private Coroutine ShowBlurredShot(params Camera[] cameras)
	{
		// Capture scene texture to render into capture camera
		int numCamerasToCapture = 0;

		for(int i = 0; i < cameras.Length; ++ i)
		{
			if(cameras[i] != null)
			{
				numCamerasToCapture ++;
			}
		}

		// With no non-null camera nothing is captured, and the sprite keeps its previous texture.
		if(numCamerasToCapture >= 1)
		{
			Texture captureTexture = _captureEffect.Capture(cameras);
			_captureEffectSprite.renderer.material.mainTexture = captureTexture;
		}

		float captureWidth = Screen.width;
		float captureHeight = Screen.height;

		// In split screen the width is scaled by the first camera's viewport aspect ratio. Tablet
		// split screen uses the inverse ratio.
		if(GameSession.instance.numLocalPlayers > 1 && cameras.Length > 0 && cameras[0] != null)
		{
			if(GameSession.instance.isTabletSplitScreen)
			{
				captureWidth *= cameras[0].rect.height / cameras[0].rect.width;
			}
			else
			{
				captureWidth *= cameras[0].rect.width / cameras[0].rect.height;
			}
		}

		_captureEffectSprite.SetUVs(new Rect(0, 0, 1, 1));
		// The height is fixed at 768 and the width keeps the aspect ratio. For example, 1920x1080
		// gives ceil(1920*768/1080) = ceil(1365.33) = 1366. A split viewport 1 wide and 0.5 high
		// doubles captureWidth to 3840, which gives 2731.
		_captureEffectSprite.SetSize(Mathf.CeilToInt(captureWidth * 768 / captureHeight), 768);
		_captureEffect.gameObject.SetActive(true);

		return StartCoroutine(FadeBlurEffectSprite(0f, 1f));
	}

	/// <summary>
	/// Walks the back-links from the given menu (the current one by default) and nulls each one.
	/// With no menu given and none open, it does nothing.
	/// </summary>
	public void ClearHistory(Menu menu = null)
	{
		if(menu == null)
		{
			menu = currentMenu;
		}

		while(menu != null)
		{
			Menu toMenu = menu.linkedFromMenu;

			menu.SetLinkedFromMenu(null);

			menu = toMenu;
		}
	}
}
