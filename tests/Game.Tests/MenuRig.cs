/*
 * Builds the main menu scene for the menu tests. First comes a Session object holding the session,
 * save, quality and purchase components. Then NewManager and NewDialog add the shared manager
 * pieces. Last come the pause, slot, difficulty, settings, split-screen and buy menus and their
 * controllers, all wired by field name. New Game and Load Game lead to the slot menu and the slot
 * menu leads to the difficulty menu, with every controller there holding the one GameStarter that
 * NewManager returned. WriteSave puts save files where the slot controller looks for them, and the
 * tests call it before Start.
 */
using UnityEngine;
using static PrefabFields;

/// <summary>
/// Builds what the main menu scene holds (session, save, sound and a MenuManagerFactory) and the
/// MenuManager prefab with its menus, their controllers and buttons wired as the prefab wires them.
/// </summary>
public class MenuRig : MenuManagerRig
{
	public MenuRig()
	{
		// Unlike in the lobby rig, these components share one plain object that has no
		// MultiplayerView.
		var scene = new GameObject("Session");
		scene.AddComponent<GameSession>();
		scene.AddComponent<SaveGameManager>();
		// QualityController gets a single default CustomSettings entry; the settings menu's
		// quality row below has its own 0 to 10 range.
		Set(scene.AddComponent<QualityController>(), "_customSettings", new[] { new QualityController.CustomSettings() });
		scene.AddComponent<PurchaseDatabase>();
		var mm = NewManager(out var starter);
		// Only this rig hides the logo and heading on the loading menu, which the first test
		// checks through isLogoOrHeadingActive.
		mm.loadingMenu.hideLogoAndHeading = true;
		// The LoadingIndicator on the spinner is what turns it; the first test checks that its
		// rotation has left identity.
		Element<MeshRenderer>(mm.loadingMenu, "Spinner").gameObject.AddComponent<LoadingIndicator>();
		mm.fadeToBlackMenu = NewMenu("FadeToBlack");
		mm.fadeToBlackOverlay = Element<MenuElement>(mm.fadeToBlackMenu, "Overlay");
		mm.fadeToBlackOverlay.gameObject.AddComponent<UIPanel>();

		var dialog = NewDialog(mm);

		var pauseMenu = mm.pauseMenu = NewMenu("Pause");
		var slotMenu = NewMenu("SelectSlot");
		var difficultyMenu = NewMenu("Difficulty");
		var settingsMenu = NewMenu("Settings");
		var splitScreenMenu = NewMenu("SplitScreen");
		mm.buyNowMenu = NewMenu("Buy");

		// The title main menu is this same pause menu. Tests show which buttons are active in each
		// context, for example Load Game on the title and Back To Title in a level.
		var pause = pauseMenu.gameObject.AddComponent<PauseMenuController>();
		pause.pauseMenu = pauseMenu;
		pause._gameStarter = starter;
		var slots = pause._selectSlotController = slotMenu.gameObject.AddComponent<SelectSlotController>();
		Set(pause, "continueButton", Button(pauseMenu, "Continue", pause, "ContinuePressed"));
		// New Game and Load Game both link to the slot menu; which flow follows depends on the
		// method each button calls.
		Set(pause, "newGameButton", Button(pauseMenu, "NewGame", pause, "NewGameSelected", slotMenu));
		// Kept in a variable because the slot controller also holds this button as its load
		// button.
		var load = Button(pauseMenu, "LoadGame", pause, "LoadGameSelected", slotMenu);
		Set(pause, "loadGameButton", load);
		// Buttons with no controller and no method only follow their menu link.
		Set(pause, "multiplayerButton", Button(pauseMenu, "Multiplayer", null, null, splitScreenMenu));
		Set(pause, "buyFullGameButton", Button(pauseMenu, "BuyFullGame", null, null, mm.buyNowMenu));
		Button(pauseMenu, "SettingsButton", null, null, settingsMenu);
		Set(pause, "quitButton", Button(pauseMenu, "Quit", pause, "OnQuitPressed"));
		Set(pause, "backToTitleButton", Button(pauseMenu, "BackToTitle", pause, "OnBackToTitlePressed"));
		Button(pauseMenu, "Achievements", pause, "ShowAchievements");
		Set(pause, "_googlePlaySignInDialog", dialog);

		Button(splitScreenMenu, "NewCoop", null, null, slotMenu);
		// Kept because the slot controller holds it as its split-screen load button.
		var loadCoop = Button(splitScreenMenu, "LoadCoop", null, null, slotMenu);

		Set(slots, "_gameStarter", starter);
		Set(slots, "_selectSlotMenu", slotMenu);
		Set(slots, "difficultyMenu", difficultyMenu);
		Set(slots, "_loadButton", load);
		Set(slots, "_splitScreenLoadButton", loadCoop);
		slots._splitScreenMenu = splitScreenMenu;
		// Three slots, indexed 0 to 2 to match the slot argument of WriteSave. Each has a button
		// calling Slot0Selected, Slot1Selected or Slot2Selected, an empty-slot sprite, a face and
		// a text.
		var empty = new AutoSpriteBase[3];
		var heads = new HUDFace[3];
		var texts = new SpriteText[3];
		for (int i = 0; i < 3; i++)
		{
			Button(slotMenu, "Slot" + i, slots, "Slot" + i + "Selected");
			empty[i] = Element<PackedSprite>(slotMenu, "Empty" + i);
			empty[i].gameObject.AddComponent<MeshRenderer>();
			heads[i] = Element<HUDFace>(slotMenu, "Head" + i);
			heads[i].gameObject.AddComponent<MeshRenderer>();
			// Each face gets one default face state.
			Set(heads[i], "_faceStates", new[] { new HUDFace.FaceState() });
			texts[i] = Element<SpriteText>(slotMenu, "SlotText" + i);
		}
		Set(slots, "slotEmptyHeadSprites", empty);
		Set(slots, "slotHeadSprites", heads);
		Set(slots, "slotTexts", texts);

		var difficulty = difficultyMenu.gameObject.AddComponent<SelectDifficultyController>();
		Set(difficulty, "_gameStarter", starter);
		Set(difficulty, "_selectDifficultyMenu", difficultyMenu);
		Set(difficulty, "_slotController", slots);
		var face = Element<Sprite>(difficultyMenu, "Face");
		face.gameObject.AddComponent<MeshRenderer>();
		Set(difficulty, "difficultySprite", face);
		// Four face materials, one for each difficulty button below. Like SelectDifficulty0 to
		// SelectDifficulty3, they are indexed 0 to 3.
		Set(difficulty, "difficultyFaces", new[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) });
		var levels = new MenuElement[4];
		for (int i = 0; i < 4; i++)
		{
			levels[i] = Button(difficultyMenu, "Difficulty" + i, difficulty, "SelectDifficulty" + i);
		}
		Set(difficulty, "_difficultyButtons", levels);
		Button(difficultyMenu, "Start", difficulty, "StartGame");

		var buy = mm.buyNowMenu.gameObject.AddComponent<BuyGameMenuController>();
		Set(buy, "buyGameMenu", mm.buyNowMenu);
		Set(buy, "_buyButton", Button(mm.buyNowMenu, "Buy", buy, "BuyGame"));
		Button(mm.buyNowMenu, "Restore", buy, "RestorePurchases");
		Button(mm.buyNowMenu, "BuyBack", buy, "BackPressed");

		// The settings controller sits on the prefab root rather than on its menu, so the proxy on
		// the settings menu passes that menu's events to it.
		var settings = prefab.AddComponent<SettingsMenuController>();
		settings.pauseMenu = pauseMenu;
		Set(settings, "_settingsMenu", settingsMenu);
		var proxy = settingsMenu.gameObject.AddComponent<MenuControllerProxy>();
		Set(proxy, "_thisMenu", settingsMenu);
		Set(proxy, "_menuController", settings);
		// Boolean rows limited to 0 and 1.
		foreach (string toggle in new[] { "_invertAim", "_lookSpring", "_autoAim", "_useStaticMoveControlToggle" })
		{
			Set(settings, toggle, Value(settingsMenu, toggle, MenuElement.Type.Boolean, 0, 1));
		}
		// Look sensitivity runs from 1 to 100, brightness from 50 to 200 and controller config
		// from 0 to 1.
		Set(settings, "_lookSensitivity", Value(settingsMenu, "_lookSensitivity", MenuElement.Type.Ranged, 1, 100));
		Set(settings, "_brightness", Value(settingsMenu, "_brightness", MenuElement.Type.Ranged, 50, 200));
		Set(settings, "_controllerConfig", Value(settingsMenu, "_controllerConfig", MenuElement.Type.Ranged, 0, 1));
		foreach (string row in new[] { "_musicVolume", "_soundVolume", "_qualityValue" })
		{
			// Volumes and quality run from 0 to 10. The settings test steps the music row from 10
			// down to 5 and expects a music level of 0.5.
			Set(settings, row, Value(settingsMenu, row, MenuElement.Type.Ranged, 0, 10));
		}
		foreach (string row in new[] { "_musicElement", "_soundElement", "_qualityElement", "_brightnessElement", "_controllerConfigElement", "_layoutMenuElementBase" })
		{
			Set(settings, row, Element<MenuElementBase>(settingsMenu, row));
		}
		// Each two-dimensional slider uses a UIButton on its own object as its control and a Knob
		// sprite child as its knob.
		foreach (string slider in new[] { "_fireButtonSlider", "_moveButtonSlider" })
		{
			var control = Element<TwoDimentionalSlider>(settingsMenu, slider);
			Set(control, "_control", control.gameObject.AddComponent<UIButton>());
			Set(control, "_knob", Element<PackedSprite>(control, "Knob"));
			Set(settings, slider, control);
		}
	}

	/// <summary>
	/// A value row: its MenuElement with a SpriteTextValueDisplay showing the value.
	/// </summary>
	static MenuElement Value(Menu menu, string name, MenuElement.Type type, int min, int max)
	{
		// Like LobbyRig's Value, but it takes a type and adds a SpriteTextValueDisplay child named
		// Value, whose text the settings test reads.
		var element = Element<MenuElement>(menu, name);
		Set(element, "_type", type);
		Set(element, "_minValue", min);
		Set(element, "_maxValue", max);
		Element<SpriteTextValueDisplay>(element, "Value");
		return element;
	}

	/// <summary>
	/// Leaves a save on disk, as an earlier run would have: slot files start at 60, co-op after the
	/// three single-player slots.
	/// </summary>
	public static void WriteSave(int slot, string level, GameSession.Difficulty difficulty, bool coop = false)
	{
		// Only players 0 and 1 are filled, each with 80 health and four empty inventory entries.
		var save = new SaveGame { currentLevel = level, difficulty = difficulty };
		for (int i = 0; i < 2; i++)
		{
			save.players[i] = new SaveGame.PlayerSave { playerHealth = 80f, inventoryDetails = new SaveGame.InventorySave[4] };
		}
		// The file number is 60, plus 3 for co-op, plus the slot. For example, single-player slot
		// 1 goes to file 61 and co-op slot 0 goes to file 63.
		Framework.SaveSystem.SaveGameData(60 + (coop ? 3 : 0) + slot, save);
	}
}
