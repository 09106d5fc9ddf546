/*
 * Fills the end-of-level screen with the local player's kill, item, secret, combo and time
 * figures, turns them into a completion ratio and picks one rating icon from it.
 * ShowEndOfLevelScreen comes first and shows a loading element. ShowContinueButton later swaps
 * that element for the continue button, whose press runs the stored callback once and hides the
 * menu.
 */
using UnityEngine;
using System;
using System.Linq;

public class EndOfLevelController : MonoBehaviour
{
	[System.Serializable]
	public class CountAndTotalText
	{
		public SpriteText count;
				
		public SpriteText total;

		/// <summary>
		/// Writes the count bare and the total with a leading slash, so 12 of 20 reads as "12" and
		/// "/20".
		/// </summary>
		public void SetCountAndTotal( int countNumber, int totalNumber	)
		{
			count.Text =  "" + countNumber;
			total.Text = "/" + totalNumber;
		}
	}
	
	[SerializeField]
	Menu _endOfLevelMenu;
	
	[SerializeField]
	MenuElement _continueButton;
	
	[SerializeField]
	MenuElementBase _loadingElement;
	
	
	[SerializeField]
	CountAndTotalText enemiesKilled, itemsPickedUp, secretsFound;

	[SerializeField]
	SpriteText maxComboCount, _levelTime;

	[SerializeField]
	MenuElement[] ratingIcons;

	[SerializeField]
	float _lowestRatio = 0.7f;

	[SerializeField]
	float _debugRatio = 0.71f;

	[SerializeField]
	AudioSource _rankSound;

	public bool dismissEndLevelScreenMark { get; set; }
	System.Action _onContinue { get; set; }

	void ContinuePressed()
	{
		// The callback is cleared after it runs, so a repeated press only hides the dialog.
		if ( _onContinue != null )
		{
			_onContinue();
			_onContinue = null;
		}
		HideDialog();
	}
	
	public void HideDialog()
	{
		if ( !_endOfLevelMenu.isTransitioning )
		{
			_endOfLevelMenu.menuManager.Hide();
		}
	}
	
	public void ShowEndOfLevelScreen( Action onFinish )
	{
		var ratio = UpdateTexts();
		
		var toBringIn = ratingIcons[ratingIcons.Length - 1];
		for ( int i = 0; i < ratingIcons.Length - 1; i++ )
		{
			// Thresholds fall evenly from 1.0 to _lowestRatio over all icons but the last, which
			// is the fallback. With four icons and 0.7 they are 1.0, 0.85 and 0.7, so a ratio of
			// 0.8 picks the third icon.
			var level = 1.0f - (1.0f - _lowestRatio) *  i / (ratingIcons.Length - 2);
			if ( ratio >= level )
			{
				toBringIn = ratingIcons[i];
				break;
			}
		}
		
		for ( int i = 0; i < ratingIcons.Length; i++ )
		{
			ratingIcons[i].DismissImmediate();
		}
		_continueButton.elementEnabled = false;
		_continueButton.DismissImmediate();
		_loadingElement.BringInImmediate();
		_continueButton.gameObject.SetActive( false );
		
		// The chosen icon, its onFinish callback and the rank sound wait until the menu has been
		// brought in.
		_endOfLevelMenu.menuManager.menuBroughtInTempAction = delegate {
			toBringIn.BringIn( onFinish );
			DebugUtils.Log( "bringing in rank sound " , _rankSound );
			_rankSound.PlayDelayed( 0.45f );
		};
		_endOfLevelMenu.menuManager.Show( _endOfLevelMenu );
	}
	
	public void ShowContinueButton( Action onContinue )
	{
		_loadingElement.Dismiss( delegate {
			_onContinue = onContinue;
			_continueButton.elementEnabled = true;
			_continueButton.gameObject.SetActive( true );
			_continueButton.BringIn( null );
			_endOfLevelMenu.selectedItem = _continueButton;
		} );
	}

	public float UpdateTexts()
	{
		if ( ScoreController.hasInstance )
		{
			var playerIndex = _endOfLevelMenu.menuManager.playerIndex;
			var playerScore = ScoreController.instance.GetScore( PlayerManager.instance.GetLocalPlayerInfo(playerIndex) );
			var secretsFoundCount = FindObjectsOfType( typeof(SecretDoor) ).ToList().FindAll( delegate ( UnityEngine.Object door ) { return ( door as SecretDoor ).opened; } ).Count;
			
			enemiesKilled.SetCountAndTotal ( playerScore.enemiesKilled, LevelManager.instance.enemiesInLevel );
			itemsPickedUp.SetCountAndTotal ( playerScore.itemsFound, LevelManager.instance.itemsInLevel );
			secretsFound.SetCountAndTotal( secretsFoundCount, LevelManager.instance.secretsInLevel );

			maxComboCount.Text = "" + playerScore.maxCombo + "x";
			
			var seconds = (int)LevelManager.instance.GameTimeSinceLevelStart;
			// Minutes are unpadded and seconds have two digits, so 125 seconds shows as 2:05.
			_levelTime.Text = (seconds / 60) + ":" + (seconds % 60).ToString( "d2" );
			
			int numPlayers = GameSession.instance.numLocalPlayers;
			// Kills are multiplied by the number of local players. For example, 30 kills, one
			// player, 2 of 3 secrets and 40 enemies give 32/43, about 0.74.
			float num = playerScore.enemiesKilled * numPlayers + secretsFoundCount;
			float den = LevelManager.instance.enemiesInLevel + LevelManager.instance.secretsInLevel;
			var ratio =  num / den;

			return ratio;
		}
		else
		{
			// Without a ScoreController only the time is filled, with a fixed 123 seconds, and the
			// inspector's debug ratio picks the icon.
			var seconds = 123;
			_levelTime.Text = (seconds / 60) + ":" + (seconds % 60).ToString( "d2" );
			return _debugRatio;
		}
	}
}
