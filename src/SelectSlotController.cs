/*
 * Shows three save slots and acts on a choice. The menu history decides whether slots mean
 * split-screen or single-player saves, and whether a choice loads a game or starts a new one.
 * Loading an empty slot does nothing. A new game goes on to the difficulty menu, through an
 * overwrite confirmation if the slot already holds a save. The slots refresh on Start and each
 * time the menu is shown.
 */
using System;
using UnityEngine;

public class SelectSlotController : MonoBehaviour
{
	[SerializeField]
	private GameStarter _gameStarter;
	
	[SerializeField]
	private Menu _selectSlotMenu;
	
	[SerializeField]
	private Menu difficultyMenu;
	
	[SerializeField]
	private MenuElement _loadButton;
	
	[SerializeField]
	private MenuElement _splitScreenLoadButton;
	
	public Menu _splitScreenMenu;
	
	// Slot status controls.
	[SerializeField]
	private AutoSpriteBase[] slotEmptyHeadSprites;
	
	[SerializeField]
	private HUDFace[] slotHeadSprites;
	
	[SerializeField]
	private SpriteText[] slotTexts;

	/// <summary>
	/// Stays -1 until a slot is chosen.
	/// </summary>
	private int _selectedSlot = -1;
	
	public Menu selectSlotMenu
	{
		get
		{
			return _selectSlotMenu;
		}
	}
	
	public bool newGameSelected { get; set; }
	
	public int selectedSlot
	{
		get
		{
			return _selectedSlot;
		}
	}
	
	void Start()
	{
		RefreshSaveSlots();
	}
	
	// Helper functions.
	private SaveGame GetSaveGame(int slot)
	{
		// Split-screen is read from the menu history on each call, so the same slot index can map
		// to either save list.
		var isSplitScreen = selectSlotMenu.VerifyMenuLinkInHistory(_splitScreenMenu);
		
		if (isSplitScreen)
		{
			return SaveGameManager.instance.GetMultiplayerSaveGame(slot);
		}
		else
		{
			return SaveGameManager.instance.GetSingleplayerSaveGame(slot);
		}
	}
	
	// Callbacks.
	private void SelectSlot(int i)
	{
		_selectedSlot = i;
		
		var isSplitScreen = selectSlotMenu.VerifyMenuLinkInHistory(_splitScreenMenu);
		
		// A press of either load button in the history means load; otherwise the choice is treated
		// as a new game.
		if (selectSlotMenu.VerifyButtonPressInHistory(_loadButton) || selectSlotMenu.VerifyButtonPressInHistory(_splitScreenLoadButton))
		{
			if (GetSaveGame(_selectedSlot) != null)
			{
				if (isSplitScreen)
				{
					DebugUtils.Log("Load button pressed!");
					_gameStarter.LoadCoopGame(_selectedSlot);
				}
				else
				{
					// If demo and next level is a full version level then show the demo screen instead
					// of continuing the game.
					if (!GameSession.isGameUnlocked)
					{
						// A locked game shows the buy screen instead of loading a save whose level
						// is a full-version level.
						var saveGame = SaveGameManager.instance.GetSingleplayerSaveGame(_selectedSlot);
						if (saveGame != null)
						{
							LevelMetadata.LevelDetails currentLevel = LevelMetadata.instance.GetCurrentLevel(saveGame.currentLevel);
							if (currentLevel != null && currentLevel.fullversionLevel)
							{
								difficultyMenu.menuManager.ShowBuyNowScreen();
								return;
							}
						}
					}
					
					DebugUtils.Log("Load button pressed!");
					_gameStarter.LoadSinglePlayerGame(_selectedSlot);
				}
			}
		}
		else
		{
			DebugUtils.Log("New game button pressed!");
			if (GetSaveGame(_selectedSlot) == null)
			{
				// Directly move onto difficulty menu.
				difficultyMenu.SetLinkedFromMenu(selectSlotMenu);
				difficultyMenu.menuManager.Show(difficultyMenu);
			}
			else
			{
				// Show overwrite dialog.
				Action onOk = delegate {
					// Linking the difficulty menu back to the slot menu before showing it lets the
					// difficulty controller's history check find the slot menu.
					difficultyMenu.SetLinkedFromMenu(selectSlotMenu);
					difficultyMenu.menuManager.Show(difficultyMenu);
				};
				
				difficultyMenu.menuManager.dialogController.
					ShowDialog("UI_OVERWRITE", DialogController.DialogType.OkBack, onOk);
			}
		}
	}
	
	private void Slot0Selected()
	{
		SelectSlot(0);
	}
	
	private void Slot1Selected()
	{
		SelectSlot(1);
	}
	
	private void Slot2Selected()
	{
		SelectSlot(2);
	}
	
	private void OnMenuShown()
	{
		DebugUtils.Log("SelectSlotConroller::OnMenuShown");
		RefreshSaveSlots();
	}
	
	public void RefreshSaveSlots()
	{
		// The loop length comes from slotHeadSprites, so slotTexts and slotEmptyHeadSprites must
		// be at least as long.
		for (int i = 0; i < slotHeadSprites.Length; ++i)
		{
			SaveGame saveGame = GetSaveGame(i);
			
			if (saveGame == null)
			{
				slotTexts[i].Text = Language.Get("UI_EMPTY_SLOT");
				slotEmptyHeadSprites[i].renderer.enabled = true;
				slotHeadSprites[i].renderer.enabled = false;
			}
			else
			{
				int level;
				int episode;
				// Episode and level come back as 0-based indices; for example, slot 0 with episode
				// 1 and level 4 displays as slot 1 at 2-5.
				LevelMetadata.instance.GetLevelIndex(saveGame.currentLevel, out episode, out level);
				
				string difficultyStr = string.Empty;
				// An unmatched difficulty leaves the key empty.
				switch (saveGame.difficulty)
				{
				case GameSession.Difficulty.Easy: difficultyStr = "UI_DIFFICULTY_EASY_DESC"; break;
				case GameSession.Difficulty.Medium: difficultyStr = "UI_DIFFICULTY_NORM_DESC"; break;
				case GameSession.Difficulty.Hard: difficultyStr = "UI_DIFFICULTY_HARD_DESC"; break;
				case GameSession.Difficulty.Nightmare: difficultyStr = "UI_DIFFICULTY_NIGHTMARE_DESC"; break;
				}
				
				// Slot <NUM> <DIFFICULTY> \n<EPISODE>-<LEVEL>
				slotTexts[i].Text = Language.Get("UI_SLOT").Replace("[br]", "\n")
					.Replace("<NUM>", (i+1).ToString())
					.Replace("<DIFFICULTY>", Language.Get(difficultyStr))
					.Replace("<EPISODE>", (episode + 1).ToString())
					.Replace("<LEVEL>", (level + 1).ToString());
				// The localized UI_SLOT text has placeholders; slots, episodes and levels show 1-based.
				slotEmptyHeadSprites[i].renderer.enabled = false;
				slotHeadSprites[i].renderer.enabled = true;
				// The head sprite shows the first player's health from the save.
				slotHeadSprites[i].UpdateHealth(saveGame.players[0].playerHealth, false);
			}
		}
	}
}
