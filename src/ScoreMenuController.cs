/*
 * Fills a four-row scoreboard with the map name, names, frags, deaths, colours and avatars from
 * ScoreController's sorted scores. While the menu is shown it is subscribed to frag score changes,
 * so the rows redraw live; hiding the menu unsubscribes it. OnScoreChange redraws only when the
 * object is active in the hierarchy.
 */
using System;
using UnityEngine;

public class ScoreMenuController : MonoBehaviour
{
	[SerializeField]
	private SpriteText[] _playerNames;
	
	[SerializeField]
	private SpriteText[] _fragsText;
	
	[SerializeField]
	private SpriteText[] _deathsText;
	
	[SerializeField]
	private SpriteText _mapName;
	
	[SerializeField]
	private MeshRenderer[] _playerAvatars;
	
	[SerializeField]
	private PackedSprite _mutantAvatar;
	
	[SerializeField]
	private MenuManager _menuManager;
	
	[SerializeField]
	private Color _mutantPlayer;
	
	[SerializeField]
	private Color _selectedPlayer;
	
	[SerializeField]
	private Color _otherPlayers;
	
	[SerializeField]
	private Texture2D _defaultAvatarTexture;
	
	[SerializeField]
	private Shader _customAvatarShader;
	
	[SerializeField]
	private Shader _defaultAvatarShader;

	private void OnScoreChange()
	{
		if (gameObject.activeInHierarchy)
		{
			UpdateTexts();
		}
	}

	public void UpdateTexts()
	{
		var multiplayerLevel = LevelMetadata.instance.currentLevelDetails as LevelMetadata.MultiplayerLevelDetails;
		// The map name is left empty when the current level is not a multiplayer level.
		_mapName.Text = multiplayerLevel != null ? multiplayerLevel.displayName : string.Empty;
		
		var scores = ScoreController.instance.GetSortedScores();
		// The shared mutant avatar starts hidden and is moved onto a mutant's row; if several rows
		// are mutants, it ends on the last one.
		_mutantAvatar.renderer.enabled = false;
		// Always four rows, so each serialized array needs at least four entries; rows past the
		// score count are blanked.
		for (var i = 0; i < 4; ++i)
		{
			if (i >= scores.Count)
			{
				_playerNames[i].Text = string.Empty;
				_fragsText[i].Text = string.Empty;
				_deathsText[i].Text = string.Empty;
				_playerAvatars[i].enabled = false;
			}
			else
			{
				var score = scores[i];
				// A row counts as a mutant only while the game state is Playing in Mutant mode and
				// the player is flagged as a mutant.
				var mutantPlayer = GameController.State.Playing == GameController.instance.stateMachine.state &&
					GameSession.MultiplayerMode.Mutant == GameSession.instance.multiplayerMode &&
					score.playerInfo.player.isMutant;

				_playerNames[i].Text = score.playerInfo.name;
				_fragsText[i].Text = score.frags.ToString();
				_deathsText[i].Text = score.deaths.ToString();

				// Colour priority is mutant first, then the local player whose index matches this
				// menu's playerIndex, then everyone else.
				var color = mutantPlayer 
					? _mutantPlayer 
					: score.playerInfo.isLocal && score.playerInfo.localPlayerIndex == _menuManager.playerIndex 
						? _selectedPlayer 
						: _otherPlayers;
				_playerNames[i].Color = color;
				_fragsText[i].Color = color;
				_deathsText[i].Color = color;

				if (mutantPlayer)
				{
					// Show mutant avatar.
					_playerAvatars[i].enabled = false;
					_mutantAvatar.renderer.enabled = true;
					_mutantAvatar.transform.position = _playerAvatars[i].transform.position;
				}
				else
				{
					// Show player avatar.
					_playerAvatars[i].enabled = true;
					var material = _playerAvatars[i].material;
					
					// Online, a row with no multiplayer player keeps whatever material settings it
					// already had.
					if (GameSession.Connectivity.Offline != GameSession.instance.connectivity)
					{
						// Multiplayer avatar.
						if (score.playerInfo.multiplayerPlayer != null)
						{
							if (score.playerInfo.multiplayerPlayer.profilePicture != null)
							{
								// Draw the player profile picture.
								material.mainTexture = score.playerInfo.multiplayerPlayer.profilePicture;
								material.shader = _customAvatarShader;
								material.color = new Color(0.5f, 0.5f, 0.5f, 1.0f); // Set the base luminosity to 0.5.
							}
							else
							{
								// Draw the default texture, tinting it with the player colours.
								material.mainTexture = _defaultAvatarTexture;
								material.shader = _defaultAvatarShader;
								
								var colours = GameSession.instance.GetMultiplayerColours(score.playerInfo.multiplayerPlayer);
								material.SetColor("_Color", colours.primaryColour);
								material.SetColor("_SecondaryColor", colours.secondaryColour);
								material.SetColor("_IllumColor", colours.illuminationColour);
							}
						}
					}
					else
					{
						// Local player avatar.
						material.mainTexture = _defaultAvatarTexture;
						material.shader = _defaultAvatarShader;
						
						// Offline, the tint comes from the bot info stored at the player's local
						// index.
						var colours = PlayerManager.instance.botInfo[score.playerInfo.localPlayerIndex].colours;
						material.SetColor("_Color", colours.primaryColour);
						material.SetColor("_SecondaryColor", colours.secondaryColour);
						material.SetColor("_IllumColor", colours.illuminationColour);
					}
				}
			}
		}
	}

	private void OnMenuShown()
	{
		if (ScoreController.hasInstance)
		{
			// Subscribing here and unsubscribing in OnMenuHidden keeps updates limited to the time
			// the menu is visible.
			ScoreController.instance.onFragScoreChange += OnScoreChange;
		}
		
		UpdateTexts();
	}
	
	private void OnMenuHidden()
	{
		if (ScoreController.hasInstance)
		{
			ScoreController.instance.onFragScoreChange -= OnScoreChange;
		}
	}
}
