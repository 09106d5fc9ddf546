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
		GameSession.instance.numLocalPlayers = 2;
		var mm = rig.Start();
		Assert.Equal(1, MenuManagerFactory.instance.GetMenuManager(1).playerIndex);
		Assert.Null(MenuManagerFactory.instance.GetMenuManager(2));
		var settings = rig.Live<Menu>("Settings");
		settings.menuName = "UI_SETTINGS";

		Assert.True(rig.Show("Pause"));
		Assert.True(mm.logoElement.isLogoActive);
		rig.Tap("SettingsButton");
		Assert.True(rig.Await("Settings"));
		Assert.Same(mm.pauseMenu, settings.linkedFromMenu);
		Assert.True(mm.logoElement.isHeadingActive);
		Assert.False(mm.logoElement.isLogoActive);

		settings.PerformBackAction();
		Assert.True(rig.Await("Pause"));
		Assert.False(settings.gameObject.activeSelf);
		mm.Hide();
		Assert.True(EngineHost.RunUntil(() => !mm.isOpen, 120));
		Assert.False(mm.pauseMenu.gameObject.activeSelf);
	}

	static int quits;

	static void CountQuits(string text, string stack, LogType type)
	{
		if (text == "Application.Quit") quits++;
	}

	public override void Dispose()
	{
		Application.RegisterLogCallback(null);
		base.Dispose();
	}

	[Fact]
	public void TheTitleMainMenuContinuesTheSelectedSaveAtItsLevel()
	{
		MenuRig.WriteSave(1, "Level2", GameSession.Difficulty.Hard);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		Assert.True(rig.Live<MenuElement>("LoadGame").gameObject.activeSelf);
		Assert.False(rig.Live<MenuElement>("BackToTitle").gameObject.activeSelf);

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
		Assert.True(rig.Show("Pause"));
		Input.SetKey(KeyCode.Escape, true);
		EngineHost.Frame();
		Input.SetKey(KeyCode.Escape, false);
		Assert.Equal(1, quits);
		quits = 0;

		rig.Tap("Quit");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_QUIT_TEXT"), rig.Live<SpriteText>("_dialogText").Text);
		rig.Tap("Back");
		Assert.True(rig.Await("Pause"));
		Assert.Equal(0, quits);

		rig.Tap("Quit");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		Assert.Equal(1, quits);
	}

	[Fact]
	public void SlotsShowTheirSavesAndAPickInLoadGameLoadsIt()
	{
		MenuRig.WriteSave(0, "Level1", GameSession.Difficulty.Easy);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		rig.Tap("LoadGame");
		Assert.True(rig.Await("SelectSlot"));
		Assert.Equal("Slot 1 Easy\n1-1", rig.Live<SpriteText>("SlotText0").Text);
		Assert.Equal("Empty slot", rig.Live<SpriteText>("SlotText1").Text);
		Assert.True(rig.Live<HUDFace>("Head0").renderer.enabled);
		Assert.False(rig.Live<HUDFace>("Head1").renderer.enabled);

		rig.Tap("Slot1");
		EngineHost.Frame();
		Assert.True(rig.Await("SelectSlot"));
		rig.Tap("Slot0");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level1", 200));
		Assert.Equal(0, PlayerPrefs.GetInt("CURRENT_SAVE_SLOT", -1));
	}

	[Fact]
	public void ANewGameOnAUsedSlotAsksBeforeGoingToDifficulty()
	{
		MenuRig.WriteSave(0, "Level1", GameSession.Difficulty.Easy);
		rig.Start();
		Assert.True(rig.Show("Pause"));
		rig.Tap("NewGame");
		Assert.True(rig.Await("SelectSlot"));

		rig.Tap("Slot0");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_OVERWRITE"), rig.Live<SpriteText>("_dialogText").Text);
		rig.Tap("Back");
		Assert.True(rig.Await("SelectSlot"));

		rig.Tap("Slot0");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");
		Assert.True(rig.Await("Difficulty"));
		Assert.Same(rig.Live<Menu>("SelectSlot"), rig.manager.currentMenu.linkedFromMenu);

		rig.manager.currentMenu.PerformBackAction();
		Assert.True(rig.Await("SelectSlot"));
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

		rig.Tap("Difficulty3");
		rig.Tap("Start");
		Assert.True(rig.Await("Dialog"));
		Assert.Equal(Language.Get("UI_ARE_YOU_SURE_NIGHTMARE"), rig.Live<SpriteText>("_dialogText").Text);
		rig.Tap("Back");
		Assert.True(rig.Await("Difficulty"));
		rig.Tap("Start");
		Assert.True(rig.Await("Dialog"));
		rig.Tap("OK");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level1", 200));
		Assert.Equal(GameSession.Difficulty.Nightmare, GameSession.instance.difficulty);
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
		rig.Tap("Start");

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level1", 200));
		Assert.Equal(GameSession.GameMode.Coop, GameSession.instance.gameMode);
		Assert.Equal(2, GameSession.instance.numLocalPlayers);
		Assert.Equal(GameSession.Difficulty.Medium, GameSession.instance.difficulty);
	}
}
