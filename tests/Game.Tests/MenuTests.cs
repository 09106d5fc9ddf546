/*
 * Drives the title menu, pause menu, save slots, dialogs, store, settings, title scene and
 * cutscene through MenuRig. Tests tap live buttons, then run engine frames until a named menu has
 * come in or a level has loaded. The constructor gives each test a fresh rig whose menus exist
 * once rig.Start runs. The exception is InLevel, which loads a level built with the rig's prefab
 * and stores that level's manager in rig.manager. A log callback feeds the static counters;
 * Dispose unregisters it and clears the host's purchase records. Saves are checked by reading back
 * files 59, 60 and 61.
 */
using System;
using UnityEngine;
using Xunit;

public class MenuTests : EngineTest
{
	readonly MenuRig rig;

	public MenuTests()
	{
		rig = new MenuRig();
	}

	[Fact]
	public void EachLocalPlayerGetsAManagerWhoseMenusLinkBackWithTheirHeading()
	{
		// Set before Start, so the factory makes managers for players 0 and 1, and asking for
		// index 2 returns null.
		GameSession.instance.numLocalPlayers = 2;
		var mm = rig.Start();
		Assert.Equal(1, MenuManagerFactory.instance.GetMenuManager(1).playerIndex);
		Assert.Null(MenuManagerFactory.instance.GetMenuManager(2));
		var settings = rig.Live<Menu>("Settings");
		// Gives the settings menu a name, so that the heading text can be checked against it.
		settings.menuName = "UI_SETTINGS";

		Assert.True(rig.Show("Pause"));
		Assert.True(mm.logoElement.isLogoActive);
		rig.Tap("SettingsButton");
		Assert.True(rig.Await("Settings"));
		// Reaching Settings through a button records Pause as the menu it came from.
		Assert.Same(mm.pauseMenu, settings.linkedFromMenu);
		Assert.True(mm.logoElement.isHeadingActive);
		Assert.False(mm.logoElement.isLogoActive);
		Assert.Equal("UI_SETTINGS", mm.logoElement.GetComponentInChildren<SpriteText>().Text);

		settings.PerformBackAction();
		Assert.True(rig.Await("Pause"));
		Assert.False(settings.gameObject.activeSelf);
		// Shown back again without the no-history option, the menu keeps its own back-link.
		rig.Tap("SettingsButton");
		Assert.True(rig.Show("Pause"));
		Assert.Null(mm.pauseMenu.linkedFromMenu);
		mm.Hide();
		// Allows up to 120 frames for the closing transition.
		Assert.True(EngineHost.RunUntil(() => !mm.isOpen, 120));
		Assert.False(mm.pauseMenu.gameObject.activeSelf);

		mm.ShowLoadingScreen(null, false);
		Assert.True(rig.Await("Loading"));
		Assert.False(mm.logoElement.isLogoOrHeadingActive);
		// A rotation that has moved away from identity shows the LoadingIndicator ran while the
		// loading menu was up.
		Assert.NotEqual(Quaternion.identity, rig.Live<LoadingIndicator>("Spinner").transform.rotation);
	}

	[Fact]
	public void TheFirstHeadingSetFinishesOnce()
	{
		var mm = rig.Start();
		int finished = 0;
		// The callback has run by the time SetHeadingText returns, and it has run only once.
		mm.logoElement.SetHeadingText("UI_SETTINGS", () => finished++);
		Assert.Equal(1, finished);
	}

	/// <summary>
	/// These are counted from log text. quits counts lines equal to "Application.Quit", and
	/// pauseHides counts lines starting with "Pause menu hidden". Each test that uses them resets
	/// them.
	/// </summary>
	static int quits, pauseHides;

	static void CountQuits(string text, string stack, LogType type)
	{
		if (text == "Application.Quit") quits++;
		if (text.StartsWith("Pause menu hidden")) pauseHides++;
	}

	public override void Dispose()
	{
		// Unregisters CountQuits, so later tests do not keep counting into the static fields.
		Application.RegisterLogCallback(null);
		OuyaSDK.HostClearPurchases();
		base.Dispose();
	}

	[Fact]
	public void TheTitleMainMenuContinuesTheSelectedSaveAtItsLevel()
	{
		// Single-player slot 1, which is file 61 and the only save written.
		MenuRig.WriteSave(1, "Level2", GameSession.Difficulty.Hard);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		// On the title the menu offers Load Game but not Back To Title.
		Assert.True(rig.Live<MenuElement>("LoadGame").gameObject.activeSelf);
		Assert.False(rig.Live<MenuElement>("BackToTitle").gameObject.activeSelf);

		// Continue starts slot 1's save at its level and with its difficulty.
		rig.Tap("Continue");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level2", 200));
		Assert.Equal(GameSession.Difficulty.Hard, GameSession.instance.difficulty);
		Assert.Equal(GameSession.GameMode.SinglePlayer, GameSession.instance.gameMode);
	}

	[Fact]
	public void QuitAndTheBackKeyOnTheTitleQuitOnlyOnceConfirmed()
	{
		Application.RegisterLogCallback(CountQuits);
		quits = 0;
		rig.Start();
		PhoneBuild();
		Assert.True(rig.Show("Pause"));
		// Escape held for one frame quits at once on the title, with no dialog.
		Input.SetKey(KeyCode.Escape, true);
		EngineHost.Frame();
		Input.SetKey(KeyCode.Escape, false);
		Assert.Equal(1, quits);
		quits = 0;

		// Quit asks first. Back returns to Pause with no quit, and OK quits exactly once.
		rig.Tap("Quit");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_QUIT_TEXT"), rig.dialogText);
		rig.Tap("Back");
		Assert.True(rig.Await("Pause"));
		Assert.Equal(0, quits);

		rig.Tap("Quit");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		Assert.Equal(1, quits);
	}

	/// <summary>
	/// A running level with one player whose menus come from the rig's MenuManager prefab.
	/// </summary>
	MenuManager InLevel(GameSession.GameMode mode)
	{
		// The session gets a Multiplayer component, and the sound manager is kept across the level
		// load. Then a match is set up in the given mode and slot 0 is selected before Level1
		// loads.
		GameSession.instance.gameObject.AddComponent<Multiplayer>();
		UnityEngine.Object.DontDestroyOnLoad(TastySoundManager.instance.gameObject);
		GameSession.instance.SetupSessionForMultiplayer(mode, GameSession.MultiplayerMode.Deathmatch, GameSession.Connectivity.Offline, 1, 0, 3);
		SaveGameManager.instance.SelectSlot(false, 0);
		Application.LoadLevel("Level1");
		EngineHost.Frame();
		PhoneBuild();
		// The level is built with a player carrying a pistol and with the rig's MenuManager
		// prefab.
		PlayWorld.Level(PlayWorld.PlayerPrefab(PlayWorld.NewWeapon("Pistol", 0, 10f, 50)), rig.prefab.GetComponent<MenuManager>());
		// Allows up to 30 frames for the game controller to reach the Playing state.
		Assert.True(EngineHost.RunUntil(() => GameController.instance.stateMachine.state == GameController.State.Playing, 30));
		// Stored in the rig so that Live, Await and Tap act on the level's manager.
		return rig.manager = MenuManagerFactory.instance.GetMenuManager(0);
	}

	/// <summary>
	/// Escape is held for exactly one frame, so only that frame sees the press.
	/// </summary>
	static void PressBack()
	{
		Input.SetKey(KeyCode.Escape, true);
		EngineHost.Frame();
		Input.SetKey(KeyCode.Escape, false);
	}

	[Fact]
	public void InALevelBackPausesAndResumesAchievementsAskToSignInAndBackToTitleSaves()
	{
		var mm = InLevel(GameSession.GameMode.SinglePlayer);
		// A Google Play manager and backend, so that Achievements has something to ask to sign in
		// to.
		new GameObject("GooglePlay").AddComponent<GPGManager>().gameObject.AddComponent<GPGSMultiplayerBackend>();
		Application.RegisterLogCallback(CountQuits);
		quits = pauseHides = 0;
		Assert.False(mm.isOpen);
		PressBack();
		Assert.True(rig.Await("Pause"));
		// Pausing in a level sets timeScale to 0. After Continue it is back to 1.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(rig.Live<MenuElement>("Continue").gameObject.activeSelf);
		Assert.True(rig.Live<MenuElement>("BackToTitle").gameObject.activeSelf);
		// In a level Quit is hidden and Back To Title is shown, the reverse of the title.
		Assert.False(rig.Live<MenuElement>("Quit").gameObject.activeSelf);

		// Back unpauses rather than quitting. The stand-in's panels dismiss at once, so the player's
		// controls see the same press with the menu closed and pause again.
		PressBack();
		Assert.Equal(1, pauseHides);
		Assert.Equal(0, quits);
		Assert.True(rig.Await("Pause"));
		rig.Tap("Continue");
		// Allows 60 frames for the menu to close and time to resume.
		Frames(60);
		Assert.False(mm.isOpen);
		Assert.Equal(1f, Time.timeScale);

		PressBack();
		Assert.True(rig.Await("Pause"));
		rig.Tap("Achievements");
		Assert.True(rig.Await("Dialog"));
		// Without sign-in the dialog asks first. OK then tries to sign in, and the failure shows a
		// second dialog.
		Assert.Equal(Language.Get("UI_MULTIPLAYER_NOT_LOGGED_IN_GOOGLE"), rig.dialogText);
		rig.Tap("OK");
		Assert.True(EngineHost.RunUntil(() => rig.dialogText == Language.Get("UI_ERROR_FAILEDTOAUTHENTICATE"), 120));
		rig.Tap("Back");
		Assert.True(rig.Await("Pause"));

		// The save made as the level started is written over with the player's health now.
		Player player = PlayerManager.instance.GetLocalPlayer(0);
		// Damage makes the live health differ from what was saved when the level began. The range
		// 1 to 99 excludes a full-health player and a dead one.
		player.health.InflictDamage(new DamageInfo(30f, Vector3.forward, player.transform.position, Vector3.zero, null, 0));
		float health = player.health.health;
		rig.Tap("BackToTitle");
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 200));
		// File 60 is single-player slot 0, the slot InLevel selected.
		var save = Framework.SaveSystem.LoadGameData<SaveGame>(60);
		Assert.Equal("Level1", save.currentLevel);
		Assert.InRange(save.players[0].playerHealth, 1f, 99f);
		Assert.Equal(health, save.players[0].playerHealth);
	}

	[Fact]
	public void InAMatchBackToTitleLeavesOnlyOnceConfirmedAndSavesNothing()
	{
		var mm = InLevel(GameSession.GameMode.Multiplayer);
		mm.Show(mm.pauseMenu);
		Assert.True(rig.Await("Pause"));
		// In a match New Game and Load Game are hidden.
		Assert.False(rig.Live<MenuElement>("NewGame").gameObject.activeSelf);
		Assert.False(rig.Live<MenuElement>("LoadGame").gameObject.activeSelf);

		rig.Tap("BackToTitle");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_BACK_TO_TITLE_TEXT"), rig.dialogText);
		rig.Tap("Back");
		Assert.True(rig.Await("Pause"));
		Assert.Equal("Level1", Application.loadedLevelName);

		rig.Tap("BackToTitle");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 200));
		// Leaving a match writes no save and resets the game mode to single-player.
		Assert.False(Framework.SaveSystem.SaveSlotUsed(60));
		Assert.Equal(GameSession.GameMode.SinglePlayer, GameSession.instance.gameMode);
	}

	[Fact]
	public void SlotsShowTheirSavesAndAPickInLoadGameLoadsItAndStaysPickedAfterARestart()
	{
		MenuRig.WriteSave(0, "Level1", GameSession.Difficulty.Easy);
		MenuRig.WriteSave(2, "Level2", GameSession.Difficulty.Hard);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		rig.Tap("LoadGame");
		Assert.True(rig.Await("SelectSlot"));
		// Slot 0 is labelled "Slot 1", since labels count from one, followed by its difficulty and
		// then "1-1" for its save at Level1.
		Assert.Equal("Slot 1 Easy\n1-1", rig.Live<SpriteText>("SlotText0").Text);
		Assert.Equal("Empty slot", rig.Live<SpriteText>("SlotText1").Text);
		Assert.True(rig.Live<HUDFace>("Head0").renderer.enabled);
		Assert.False(rig.Live<HUDFace>("Head1").renderer.enabled);

		// Slot 1 is empty, so tapping it in Load Game stays on SelectSlot. After one more frame,
		// Slot2 loads its save.
		rig.Tap("Slot1");
		EngineHost.Frame();
		Assert.True(rig.Await("SelectSlot"));
		rig.Tap("Slot2");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level2", 200));
		Assert.Equal(GameSession.Difficulty.Hard, GameSession.instance.difficulty);

		// A restart keeps the slot picked.
		EngineHost.Reset();
		// A new rig after Reset reads the picked slot back.
		new MenuRig().Start();
		Assert.Equal("Level2", SaveGameManager.instance.currentSingleplayerSave.currentLevel);
	}

	[Fact]
	public void ANewGameOnAUsedSlotAsksBeforeGoingToDifficulty()
	{
		MenuRig.WriteSave(0, "Level1", GameSession.Difficulty.Easy);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		rig.Tap("NewGame");
		Assert.True(rig.Await("SelectSlot"));

		// Slot 0 already holds a save, so New Game asks before overwriting it. Back returns to the
		// slot list.
		rig.Tap("Slot0");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_OVERWRITE"), rig.dialogText);
		rig.Tap("Back");
		Assert.True(rig.Await("SelectSlot"));

		rig.Tap("Slot0");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		Assert.True(rig.Await("Difficulty"));
		// Difficulty records SelectSlot as the menu it came from, so its back action returns
		// there.
		Assert.Same(rig.Live<Menu>("SelectSlot"), rig.manager.currentMenu.linkedFromMenu);

		rig.manager.currentMenu.PerformBackAction();
		Assert.True(rig.Await("SelectSlot"));
		// Slot 2 is empty, so it goes straight to Difficulty without a dialog.
		rig.Tap("Slot2");
		Assert.True(rig.Await("Difficulty"));
	}

	[Fact]
	public void NightmareAsksFirstThenANewGameStartsInTheSlotAtTheFirstLevel()
	{
		MenuRig.WriteSave(1, "Level3", GameSession.Difficulty.Easy);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		rig.Tap("NewGame");
		Assert.True(rig.Await("SelectSlot"));
		rig.Tap("Slot1");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		Assert.True(rig.Await("Difficulty"));

		// Difficulty3 is Nightmare, and Start asks before beginning. Back returns to Difficulty
		// and OK starts the game.
		rig.Tap("Difficulty3");
		rig.Tap("Start");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_ARE_YOU_SURE_NIGHTMARE"), rig.dialogText);
		rig.Tap("Back");
		Assert.True(rig.Await("Difficulty"));
		rig.Tap("Start");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level1", 200));
		Assert.Equal(GameSession.Difficulty.Nightmare, GameSession.instance.difficulty);
		// Slot 1 is recorded as the current slot. Its old save is no longer held by
		// SaveGameManager, and file 61 is no longer used.
		Assert.Equal(1, PlayerPrefs.GetInt("CURRENT_SAVE_SLOT", -1));
		Assert.Null(SaveGameManager.instance.GetSingleplayerSaveGame(1));
		Assert.False(Framework.SaveSystem.SaveSlotUsed(61));
	}

	[Fact]
	public void ANewCoopGameFromTheSplitScreenMenuStartsWithoutAsking()
	{
		rig.Start();
		Assert.True(rig.Show("SplitScreen"));
		rig.Tap("NewCoop");
		Assert.True(rig.Await("SelectSlot"));
		rig.Tap("Slot2");
		Assert.True(rig.Await("Difficulty"));
		// No difficulty was tapped, so the game starts at Medium; co-op brings two local players.
		rig.Tap("Start");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level1", 200));
		Assert.Equal(GameSession.GameMode.Coop, GameSession.instance.gameMode);
		Assert.Equal(2, GameSession.instance.numLocalPlayers);
		Assert.Equal(GameSession.Difficulty.Medium, GameSession.instance.difficulty);
	}

	[Fact]
	public void OnOuyaTheStoreAnswersUnpaidSoTheGameStaysLockedBeforeFullVersionLevels()
	{
		MenuRig.WriteSave(0, "Level3", GameSession.Difficulty.Easy);
		rig.Start();
		// With this purchase system the store answers that the game is unpaid, so the Buy Full
		// Game button shows.
		Assert.IsType<OUYAPurchaseSystem>(PurchaseSystem.instance);
		Assert.True(rig.Show("Pause"));
		Assert.True(rig.Live<MenuElement>("BuyFullGame").gameObject.activeSelf);

		rig.Tap("Continue");
		Assert.True(rig.Await("Buy"));
		rig.Tap("Buy");
		Assert.True(EngineHost.RunUntil(() => rig.dialogText == Language.Get("UI_PURCHASE_FAILED"), 120));
		rig.Tap("OK");
		Assert.True(rig.Await("Buy"));
		Assert.False(GameSession.isGameUnlocked);

		rig.Tap("BuyBack");
		Assert.True(rig.Await("Pause"));
		rig.Tap("LoadGame");
		Assert.True(rig.Await("SelectSlot"));
		// Slot 0's save is at Level3 and the game is still locked, so loading it goes to the Buy
		// menu. 60 frames later Level3 has still not loaded.
		rig.Tap("Slot0");
		Assert.True(rig.Await("Buy"));
		Frames(60);
		Assert.NotEqual("Level3", Application.loadedLevelName);
	}

	[Fact]
	public void ARestoreUnlocksTheGameOnlyWhenTheStoreHoldsAReceipt()
	{
		rig.Start();
		Assert.True(rig.Show("Pause"));
		rig.Tap("BuyFullGame");
		Assert.True(rig.Await("Buy"));

		rig.Tap("Restore");
		Assert.True(EngineHost.RunUntil(() => rig.dialogText == Language.Get("UI_RESTORE_PURCHASE_FAILED"), 120));
		rig.Tap("OK");
		Assert.True(rig.Await("Buy"));
		Assert.False(GameSession.isGameUnlocked);

		// Records a receipt, so the second restore finds it and unlocks the game.
		OuyaSDK.HostMarkPurchased("IAP_FULL_GAME_UNLOCK");
		rig.Tap("Restore");
		Assert.True(EngineHost.RunUntil(() => rig.dialogText == Language.Get("UI_PURCHASE_RESTORED"), 120));
		rig.Tap("OK");
		Assert.True(rig.Await("Pause"));
		Assert.True(GameSession.isGameUnlocked);
		// File 59 holds the global data, including the flag that the full game was bought.
		Assert.True(Framework.SaveSystem.LoadGameData<GlobalSaveData>(59).boughtFullGameOnOUYA);
	}

	[Fact]
	public void TheTitleScreenSetsTheSavedVolumesShowsTheMainMenuAndWalksIntoTheLiftToContinue()
	{
		MenuRig.WriteSave(0, "Level2", GameSession.Difficulty.Easy);
		// Global volumes of 0.3 and 0.6, which the title scene is expected to apply.
		Framework.SaveSystem.SaveGameData(59, new GlobalSaveData { musicVolume = 0.3f, soundVolume = 0.6f });
		var scene = new GameObject("Title");
		// Kept inactive until every field is set, so TitleMenu wakes with its clips, door and
		// sounds in place.
		scene.SetActive(false);
		var title = scene.AddComponent<TitleMenu>();
		var player = MenuRig.Element<Animation>(title, "Player");
		foreach (string clip in new[] { "_menuIdleClip", "_menuStepBackClip", "_player2WalkInClip" })
		{
			var c = new AnimationClip { name = clip };
			player.AddClip(c, clip);
			PrefabFields.Set(title, clip, c);
		}
		PrefabFields.Set(title, "_menuClips", new AnimationClip[0]);
		PrefabFields.Set(title, "_playerModelAnimation", player);
		PrefabFields.Set(title, "_player2ModelAnimation", MenuRig.Element<Animation>(title, "Player2"));
		var lift = MenuRig.Element<Animation>(title, "Lift");
		lift.AddClip(new AnimationClip { name = "Door close" }, "Door close");
		var door = lift.gameObject.AddComponent<Door>();
		PrefabFields.Set(door, "_animation", lift);
		PrefabFields.Set(title, "_doorAnimation", lift);
		PrefabFields.Set(title, "_elevatorDoor", door);
		foreach (string body in new[] { "player1MaterialHolder", "player2MaterialHolder" })
		{
			var skin = MenuRig.Element<MeshRenderer>(title, body);
			skin.material = new Material((Shader)null);
			PrefabFields.Set(title, body, skin.gameObject);
		}
		PrefabFields.Set(title, "_doorCloseSoundEvent", "Lift_Door_Close");
		PrefabFields.Set(title, "_shotgunPumpSoundEvent", "Shotgun_Pump");
		PrefabFields.Set(title, "_uiSoundLibrary", MenuRig.Element<SoundLibrary>(title, "UISounds"));
		scene.SetActive(true);

		rig.Start();
		// On the title the manager opens on Pause without any call to Show.
		Assert.True(rig.Await("Pause"));
		Assert.Equal(0.3f, TastySoundManager.instance.MusicLevel);
		Assert.Equal(0.6f, TastySoundManager.instance.SoundLevel);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip.name == "Music_MainMenu");
		Assert.True(door.isOpen);

		rig.Tap("Continue");
		// The lift door starts open and is closed by the time Level2 loads; 600 frames allows for
		// the animations.
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level2", 600));
		Assert.False(door.isOpen);
	}

	[Fact]
	public void SettingsShowTheSavedValuesAndWriteChangesOnLeaving()
	{
		rig.Start();
		// Written to global data index 0 before Settings opens, so the look row shows 40.
		SaveGameManager.instance.globalSaveData[0].lookSensitivity = 40;
		Assert.True(rig.Show("Pause"));
		rig.Tap("SettingsButton");
		Assert.True(rig.Await("Settings"));
		EngineHost.Frame();
		var look = rig.Live<MenuElement>("_lookSensitivity");
		Assert.Equal(40, look.intValue);
		Assert.Equal("40", look.GetComponentInChildren<SpriteText>().Text);
		// With no saved values, brightness reads 140 and music reads 10.
		Assert.Equal(140, rig.Live<MenuElement>("_brightness").intValue);
		Assert.Equal(10, rig.Live<MenuElement>("_musicVolume").intValue);

		// Stepping music by -5 from 10 gives 5, which applies at once as a music level of 0.5. The
		// invert toggle is not yet written to file 59.
		rig.Live<MenuElement>("_musicVolume").StepValue(-5);
		rig.Live<MenuElement>("_invertAim").Press();
		Assert.Equal(0.5f, TastySoundManager.instance.MusicLevel);
		Assert.False(Framework.SaveSystem.LoadGameData<GlobalSaveData>(59).invertAim);

		// Leaving Settings writes the invert toggle, the music volume and the look sensitivity to
		// file 59.
		rig.manager.currentMenu.PerformBackAction();
		Assert.True(rig.Await("Pause"));
		var saved = Framework.SaveSystem.LoadGameData<GlobalSaveData>(59);
		Assert.True(saved.invertAim);
		Assert.Equal(0.5f, saved.musicVolume);
		Assert.Equal(40, saved.lookSensitivity);
	}

	[Fact]
	public void ADialogRunsItsCallbackOnceAndShownOverItselfStillGoesBackToTheMenuUnder()
	{
		var mm = rig.Start();
		// Lets the dialog record a back-link, so that a dialog shown over a dialog can be tested.
		rig.Live<Menu>("Dialog").doNotRecordInLinkHistories = false;
		Assert.True(rig.Show("Pause"));
		int oks = 0;
		mm.dialogController.ShowDialog("UI_OVERWRITE", DialogController.DialogType.OkBack, () => oks++);
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		// A second OK must not run the callback again.
		rig.Tap("OK");
		Assert.Equal(1, oks);
		Assert.True(rig.Await("Pause"));

		// A None dialog hides OK. An Ok dialog shown over it brings OK back and hides Back, and
		// its OK returns to Pause rather than to the first dialog.
		mm.dialogController.ShowDialog("UI_CONNECTING_TO_STORE", DialogController.DialogType.None);
		Assert.True(rig.Await("Dialog"));
		Assert.False(rig.Live<MenuElement>("OK").gameObject.activeSelf);
		mm.dialogController.ShowDialog("UI_PURCHASE_FAILED", DialogController.DialogType.Ok);
		Assert.True(rig.Live<MenuElement>("OK").gameObject.activeSelf);
		Assert.False(rig.Live<MenuElement>("Back").gameObject.activeSelf);
		rig.Tap("OK");
		Assert.True(rig.Await("Pause"));
	}

	[Fact]
	public void TheCutsceneRollsTheCreditsAndTheirEndLeadsToTheTitleScreen()
	{
		rig.Start();
		var scene = new GameObject("Cutscene");
		scene.SetActive(false);
		var cutscene = scene.AddComponent<CutsceneController>();
		var credits = MenuRig.Element<CreditsScroller>(cutscene, "Credits");
		var list = MenuRig.Element<UIScrollList>(credits, "List");
		PrefabFields.Set(credits, "_scrollList", list);
		PrefabFields.Set(credits, "_messageTarget", cutscene);
		PrefabFields.Set(credits, "_creditsScrollSpeed", 1f);
		PrefabFields.Set(cutscene, "_credits", credits);
		PrefabFields.Set(cutscene, "_cutsceneLength", 1f);
		scene.SetActive(true);

		Frames(30);
		// At 30 frames the list is still at position 1. By 90 frames it has scrolled to between
		// 0.01 and 0.5.
		Assert.Equal(1f, list.ScrollPosition);
		Frames(60);
		Assert.InRange(list.ScrollPosition, 0.01f, 0.5f);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 300));
		Assert.Equal(0.9222f, list.ScrollPosition);
	}

	[Fact]
	public void ValueDisplaysFollowTheirElementAndASlideSetsIt()
	{
		new GameObject("Session").AddComponent<GameSession>();
		var menu = new GameObject("Values").AddComponent<Menu>();
		var volume = MenuRig.Element<MenuElement>(menu, "Volume");
		PrefabFields.Set(volume, "_type", MenuElement.Type.Ranged);
		var slider = MenuRig.Element<SliderValueDisplayAndDelegate>(volume, "Slider");
		PrefabFields.Set(slider, "_slider", slider.gameObject.AddComponent<UISlider>());
		PrefabFields.Set(slider, "_element", volume);
		var toggle = MenuRig.Element<MenuElement>(menu, "Toggle");
		PrefabFields.Set(toggle, "_type", MenuElement.Type.Boolean);
		var onOff = MenuRig.Element<ToggleValueDisplay>(toggle, "OnOff");
		var on = MenuRig.Element<PackedSprite>(onOff, "On");
		PrefabFields.Set(onOff, "onSprite", on);
		PrefabFields.Set(onOff, "offSprite", MenuRig.Element<PackedSprite>(onOff, "Off"));
		var choice = MenuRig.Element<MenuElement>(menu, "Choice");
		PrefabFields.Set(choice, "_type", MenuElement.Type.Ranged);
		PrefabFields.Set(choice, "_minValue", 2);
		var names = MenuRig.Element<StringValueDisplay>(choice, "Names");
		PrefabFields.Set(names, "_text", names.gameObject.AddComponent<SpriteText>());
		PrefabFields.Set(names, "_valueTextsFromMinValue", new[] { "A", "B", "C" });
		var map = MenuRig.Element<MenuElement>(menu, "Map");
		PrefabFields.Set(map, "_type", MenuElement.Type.Ranged);
		var mapName = MenuRig.Element<MapStringValueControl>(map, "MapName");
		PrefabFields.Set(mapName, "mapSelectElement", map);
		PrefabFields.Set(mapName, "_text", mapName.gameObject.AddComponent<SpriteText>());
		PrefabFields.Set(mapName, "_mapImageRenderer", mapName.gameObject.AddComponent<MeshRenderer>());
		PrefabFields.Set(mapName, "_startButton", MenuRig.Element<MenuElement>(menu, "Start"));
		PrefabFields.Set(mapName, "_lockIconRenderer", MenuRig.Element<MeshRenderer>(menu, "Lock"));
		EngineHost.Frame();

		// Going by the asserts, 25 shows as 0.25 on the slider and sliding to 0.8 sets 80, so the
		// row spans 0 to 100.
		volume.intValue = 25;
		Assert.Equal(0.25f, slider.GetComponent<UISlider>().Value);
		slider.GetComponent<UISlider>().Slide(0.8f);
		Assert.Equal(80, volume.intValue);
		toggle.Press();
		Assert.False(on.IsHidden());
		Assert.True(onOff.transform.Find("Off").GetComponent<PackedSprite>().IsHidden());
		// The minimum value is 2, so value 4 is entry 2 of the texts counted from the minimum,
		// which is "C".
		choice.intValue = 4;
		Assert.Equal("C", names.GetComponent<SpriteText>().Text);
		menu.BringIn();
		Assert.Equal(Language.Get("MAP_ARENA_1"), mapName.GetComponent<SpriteText>().Text);
		map.StepValue(1);
		Assert.Equal(Language.Get("MAP_ARENA_2"), mapName.GetComponent<SpriteText>().Text);
		// Stepping 5 from value 1 ends at 2, the third and last map.
		map.StepValue(5);
		Assert.Equal(2, map.intValue);
		// With only the first map left, bringing the menu in again shows that map.
		LevelMetadata.instance.multiplayerMaps = new[] { LevelMetadata.instance.multiplayerMaps[0] };
		menu.BringIn();
		Assert.Equal(Language.Get("MAP_ARENA_1"), mapName.GetComponent<SpriteText>().Text);
	}

	[Fact]
	public void ALayoutWithNoDefaultSelectsItsFirstEnabledElement()
	{
		var layout = new GameObject("List").AddComponent<MenuListLayout>();
		GameObject heading = MenuRig.Child(layout.gameObject, "Heading"), button = MenuRig.Child(layout.gameObject, "Button");
		// The button is placed below the heading. The heading is disabled, so the button is the
		// first enabled element.
		button.transform.position = Vector3.down;
		heading.AddComponent<MenuElement>().elementEnabled = false;
		Assert.Same(button.AddComponent<MenuElement>(), layout.GetDefaultSelectedElement());
	}

	[Fact]
	public void ANewMultiplayerGameSetsTheMatchUpAndLoadsItsMap()
	{
		var mm = rig.Start();
		Assert.True(rig.Show("Pause"));

		// An offline Mutant match with 2 local players, 1 bot, a frag limit of 10 and map index 1,
		// which loads Arena2.
		mm.gameStarter.StartNewMultiplayerGame(GameSession.Connectivity.Offline, GameSession.GameMode.Multiplayer, GameSession.MultiplayerMode.Mutant,
			2, 1, 10, LevelMetadata.instance.multiplayerMaps[1]);

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Arena2", 200));
		Assert.True(GameSession.isMutant);
		Assert.Equal(10, GameSession.instance.fragLimit);
		Assert.Equal(1, GameSession.instance.numBots);
		Assert.Equal(2, GameSession.instance.numLocalPlayers);
		Assert.Equal("Arena2", GameSession.instance.votedMap);
	}
}
