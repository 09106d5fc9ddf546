/*
 * Holds the chosen difficulty, which starts as Medium. It shows that difficulty's face material
 * and draws its button pressed. It then starts a new co-op or single-player game in the slot
 * chosen on the slot controller.
 */
using UnityEngine;
using System;

public class SelectDifficultyController : MonoBehaviour
{
	[SerializeField]
	private GameStarter _gameStarter;
	
	[SerializeField]
	private Sprite difficultySprite;
	
	[SerializeField]
	private Material[] difficultyFaces;
	
	[SerializeField]
	private MultiplayMenuController _multiplayerMenuController;
	
	[SerializeField]
	private Menu _selectDifficultyMenu;
	
	[SerializeField]
	private SelectSlotController _slotController;
	
	[SerializeField]
	private MenuElement[] _difficultyButtons;
	
	public GameSession.Difficulty selectedDifficulty { get; private set; }

	void Start()
	{
		SelectDifficulty(GameSession.Difficulty.Medium);
	}
	
	private void StartGame()
	{
		if (_selectDifficultyMenu.VerifyMenuLinkInHistory(_slotController.selectSlotMenu))
		{
			// Nightmare asks for confirmation only when the slot menu is linked in this menu's
			// history.
			if (selectedDifficulty == GameSession.Difficulty.Nightmare)
			{
				Action onOk = StartNewGame;
				
				_selectDifficultyMenu.menuManager.dialogController.
					ShowDialog("UI_ARE_YOU_SURE_NIGHTMARE", DialogController.DialogType.OkBack, onOk);
			}
			else
			{
				StartNewGame();
			}
		}
		else
		{
			StartNewGame();
		}
	}
	
	private void StartNewGame()
	{
		// The game is co-op when the split-screen menu is linked in the history, and single-player
		// otherwise.
		if (_selectDifficultyMenu.VerifyMenuLinkInHistory(_slotController._splitScreenMenu))
		{
			_gameStarter.StartNewCoopGame(_slotController.selectedSlot, selectedDifficulty);
		}
		else
		{
			_gameStarter.StartNewSinglePlayerGame(_slotController.selectedSlot, selectedDifficulty);
		}
	}
	
	private void SelectDifficulty(GameSession.Difficulty difficulty)
	{
		selectedDifficulty = difficulty;
		// The difficulty's integer value indexes both difficultyFaces and _difficultyButtons, so
		// both arrays must follow the enum's order; four buttons are expected.
		difficultySprite.renderer.material = difficultyFaces[(int)difficulty];
		
		for (int i = 0; i < 4; ++i)
		{
			if (i == (int)difficulty)
			{
				_difficultyButtons[i].RenderButtonDown();
			}
			else
			{
				_difficultyButtons[i].RenderButtonUp();
			}
		}
	}
	
	private void SelectDifficulty0()
	{
		SelectDifficulty(GameSession.Difficulty.Easy);
	}
	
	private void SelectDifficulty1()
	{
		SelectDifficulty(GameSession.Difficulty.Medium);
	}
	
	private void SelectDifficulty2()
	{
		SelectDifficulty(GameSession.Difficulty.Hard);
	}
	
	private void SelectDifficulty3()
	{
		SelectDifficulty(GameSession.Difficulty.Nightmare);
	}
}
