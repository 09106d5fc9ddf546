using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps every player's score: frags and deaths in multiplayer, enemies killed, items, secrets and
/// the best combos in the campaign. Online, the host's scores are the true ones and are sent to the
/// other players.
/// </summary>
public class ScoreController : SingletonBehaviour<ScoreController>
{
	/// <summary>
	/// Longest gap in seconds between two kills that keeps a combo going.
	/// </summary>
	[SerializeField]
	private float _comboKillTime = 3f;

	/// <summary>
	/// Longest gap in seconds between two kills that counts them as one multi-kill.
	/// </summary>
	[SerializeField]
	private float _multiKillTime = 1f;

	private List<PlayerScore> _scores = new List<PlayerScore>();
	private MultiplayerView _multiplayerView;

	public event Action onFragScoreChange;

	public float comboKillTime
	{
		get
		{
			return _comboKillTime;
		}
	}

	public float multiKillTime
	{
		get
		{
			return _multiKillTime;
		}
	}

	public override void Awake()
	{
		base.Awake();
		_multiplayerView = GetComponent<MultiplayerView>();
	}

	public void PlayerJoined(PlayerInfo playerInfo)
	{
		if (GetScore(playerInfo) == null)
		{
			_scores.Add(new PlayerScore(playerInfo));
			OnFragScoreChanged();
		}
	}

	public void PlayerLeft(PlayerInfo playerInfo)
	{
		if (_scores.Remove(GetScore(playerInfo)))
		{
			OnFragScoreChanged();
		}
	}

	/// <summary>
	/// Null for a player that never joined.
	/// </summary>
	public PlayerScore GetScore(PlayerInfo playerInfo)
	{
		return _scores.Find(score => score.playerInfo == playerInfo);
	}

	/// <summary>
	/// Most frags first; equal frags put fewer deaths first, then keep the joining order.
	/// </summary>
	public List<PlayerScore> GetSortedScores()
	{
		return _scores.OrderByDescending(score => score.frags).ThenBy(score => score.deaths).ToList();
	}

	public void ResetScores()
	{
		foreach (PlayerScore score in _scores)
		{
			score.Reset();
		}
		OnFragScoreChanged();
	}

	/// <summary>
	/// A null victim is an enemy of the campaign, which counts for the killer's enemies killed. A
	/// player's death counts for the victim, and a frag for the killer, or one frag less for a
	/// suicide. In multiplayer the killer's reaching the frag limit ends the match.
	/// </summary>
	public void ScoreKill(PlayerInfo killerInfo, PlayerInfo victimInfo, Weapon weapon)
	{
		PlayerScore killer = GetScore(killerInfo);
		if (victimInfo == null)
		{
			if (killer != null)
			{
				killer.enemiesKilled++;
			}
			return;
		}

		PlayerScore victim = GetScore(victimInfo);
		if (victim != null)
		{
			victim.deaths++;
		}
		if (killer != null)
		{
			killer.frags += (killer == victim) ? -1 : 1;
		}
		OnFragScoreChanged();

		if (killer != null && killer != victim && GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && killer.frags >= GameSession.instance.fragLimit)
		{
			GameController.instance.GameOver();
		}
	}

	public void ScoreItemFound(PlayerInfo playerInfo)
	{
		PlayerScore score = GetScore(playerInfo);
		if (score != null)
		{
			score.itemsFound++;
		}
	}

	/// <summary>
	/// Secrets are found for the whole team, so every local player's score counts it.
	/// </summary>
	public void ScoreSecretFound()
	{
		foreach (PlayerScore score in _scores)
		{
			if (score.playerInfo.isLocal)
			{
				score.secretsFound++;
			}
		}
	}

	public void ScoreComboAchieved(PlayerInfo playerInfo, int comboCount)
	{
		PlayerScore score = GetScore(playerInfo);
		if (score != null)
		{
			score.maxCombo = Mathf.Max(score.maxCombo, comboCount);
		}
	}

	public void ScoreMultiKillAchieved(PlayerInfo playerInfo, int killCount)
	{
		PlayerScore score = GetScore(playerInfo);
		if (score != null)
		{
			score.maxMultiKill = Mathf.Max(score.maxMultiKill, killCount);
		}
	}

	private void OnFragScoreChanged()
	{
		if (onFragScoreChange != null)
		{
			onFragScoreChange();
		}
	}

	/// <summary>
	/// The host sends each networked player's frags and deaths to everyone else.
	/// </summary>
	public void SendScoresToAllPlayers()
	{
		if (_multiplayerView == null || !Multiplayer.isConnected)
		{
			return;
		}
		foreach (PlayerScore score in _scores)
		{
			if (score.playerInfo.multiplayerPlayer != null)
			{
				_multiplayerView.RPC("OnRemoteScore", RPCMode.Others, score.playerInfo.multiplayerPlayer, score.frags, score.deaths);
			}
		}
	}

	/// <summary>
	/// A client joining a match asks the host for the scores so far.
	/// </summary>
	public void RequestScores()
	{
		if (_multiplayerView != null && Multiplayer.isConnected)
		{
			_multiplayerView.RPC("OnScoresRequested", RPCMode.Server, Multiplayer.player);
		}
	}

	[RPC]
	private void OnScoresRequested(MultiplayerPlayer fromPlayer)
	{
		foreach (PlayerScore score in _scores)
		{
			if (score.playerInfo.multiplayerPlayer != null)
			{
				_multiplayerView.RPC("OnRemoteScore", fromPlayer, score.playerInfo.multiplayerPlayer, score.frags, score.deaths);
			}
		}
	}

	[RPC]
	private void OnRemoteScore(MultiplayerPlayer player, int frags, int deaths)
	{
		PlayerScore score = GetScore(PlayerManager.instance.GetPlayerInfo(player));
		if (score != null)
		{
			score.frags = frags;
			score.deaths = deaths;
			OnFragScoreChanged();
		}
	}
}
