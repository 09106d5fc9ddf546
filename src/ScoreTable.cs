/*
 * Shows a kills and deaths table in three text columns, rebuilt from the score controller's sorted
 * scores. Start subscribes to score changes and then hides the table. While it is hidden, changes
 * are ignored, so Show rebuilds the texts before activating. playerIndex picks which local
 * player's rows are highlighted.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScoreTable : MonoBehaviour {
	[SerializeField]
	private SpriteText _playerNames;

	[SerializeField]
	private SpriteText _playerKills;

	[SerializeField]
	private SpriteText _playerDeaths;

	public int playerIndex { get; set; }

	[SerializeField]
	private Color _headingColor = Color.red;

	[SerializeField]
	private Color _localPlayerColor = Color.cyan;

	[SerializeField]
	private Color _otherPlayerColor = Color.white;

	private void Start() {
		ScoreController.instance.onFragScoreChange += OnScoreChange;

		Hide();
	}

	/// <summary>
	/// Unsubscribes only while the score controller still exists.
	/// </summary>
	private void OnDestroy() {
		if(ScoreController.hasInstance) {
			ScoreController.instance.onFragScoreChange -= OnScoreChange;
		}
	}

	private void OnScoreChange() {
		// An inactive table skips the rebuild; Show brings it up to date when it is next
		// displayed.
		if(gameObject.activeInHierarchy) {
			UpdateTexts();
		}
	}

	private void UpdateTexts() {
		List<PlayerScore> scores = ScoreController.instance.GetSortedScores();
		// Each column begins with a heading line in the heading color, and every later line is
		// prefixed with its row's color.
		string playerNames = _headingColor + "Name\n";
		string playerKills = _headingColor + "Kills\n";
		string playerDeaths = _headingColor + "Deaths\n";
		foreach(PlayerScore score in scores) {
			Color playerColor;
			// A row is highlighted only if it is local and its local index matches playerIndex.
			// With two local players, the other player's row gets the other-player color.
			playerColor = score.playerInfo.isLocal && score.playerInfo.localPlayerIndex == playerIndex ? _localPlayerColor : _otherPlayerColor;
			playerNames = playerNames + playerColor + score.playerInfo.name + "\n";
			playerKills = playerKills + playerColor + score.frags + "\n";
			playerDeaths = playerDeaths + playerColor + score.deaths + "\n";
		}

		_playerNames.Text = playerNames;
		_playerKills.Text = playerKills;
		_playerDeaths.Text = playerDeaths;
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void Show() {
		UpdateTexts();

		gameObject.SetActive(true);
	}
}
