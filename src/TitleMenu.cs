/*
 * Drives the title screen: the player models' idle and in-between animations, their colours, music
 * and UI sounds, invite handling and the walk into the elevator. Start sets up over a few frames
 * and ends by opening the pause menu on player 0's MenuManager, whose Show skips its own music
 * changes while this instance exists. Update plays a random in-between clip each time the timer
 * runs out. PlayEnterElevatorAnimation stops those clips before its door sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TitleMenu : SingletonBehaviour<TitleMenu>
{
	[SerializeField] private Animation _playerModelAnimation;
	[SerializeField] private Animation _player2ModelAnimation;
	[SerializeField] private AnimationClip _player2WalkInClip;
	[SerializeField] private AnimationClip[] _menuClips;
	[SerializeField] private AnimationClip _menuIdleClip;
	[SerializeField] private AnimationClip _menuStepBackClip;
	[SerializeField] private Animation _doorAnimation;
	[SerializeField] private Door _elevatorDoor;
	[SerializeField] private GameObject player1MaterialHolder;
	[SerializeField] private GameObject player2MaterialHolder;

	[SerializeField] private float _timeBetweenAnimationsMin = 10f;
	[SerializeField] private float _timeBetweenAnimationsMax = 15f;

	[SerializeField] private float _doorWaitTime = 2.8f;
	[SerializeField] private float _shotgunPumpTime = 3.2f;

	[SerializeField] private SoundLibrary _uiSoundLibrary;
	[SerializeField] private string _doorCloseSoundEvent;
	[SerializeField] private string _shotgunPumpSoundEvent;

	private Framework.GameTimer _animationTimer;

	private bool _playInbetweens = true;
	public bool PlayInbetweens { get {return _playInbetweens;} set{_playInbetweens = value;}}

	private IEnumerator Start()
	{
		GameSession.EnableScreenRotation();

		GameSession.instance.votedMap = string.Empty;

		SoundController.instance.AddLibraries(_uiSoundLibrary);

		SetPlayerColour();
		SetAltPlayerColour();

		// Setup animations
		_playerModelAnimation.Play(_menuIdleClip.name);

		_elevatorDoor.Open(true);

		PlayInbetweens = true;

		// The first in-between waits for the minimum interval, and later ones use a random length.
		_animationTimer = new Framework.GameTimer(_timeBetweenAnimationsMin);
		_animationTimer.Reset();
		yield return null;

		// Set sound and music volumes
		if(SaveGameManager.instance.globalSaveData[0] != null)
		{
			TastySoundManager.instance.MusicLevel = SaveGameManager.instance.globalSaveData[0].musicVolume;
			TastySoundManager.instance.SoundLevel = SaveGameManager.instance.globalSaveData[0].soundVolume;
		}

		// Start playing music
		MusicManager.instance.StartMenuMusic();

		MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager(0);

		// Setup all the idle animations
		foreach(var clip in _menuClips)
		{
			_playerModelAnimation.AddClip(clip, clip.name);
		}

		yield return null;

		// Both the open menu's back-links and the pause menu's are cleared, so the title pause
		// menu keeps no back target from earlier navigation.
		menuManager.ClearHistory();
		menuManager.ClearHistory(menuManager.pauseMenu);
		// DoNotFadeInBlur brings the menu in directly when none is open. If one already is,
		// FadeOutBlurOnChange sends the switch through HideRoutine.
		menuManager.Show(menuManager.pauseMenu,
				MenuManager.MenuChangeOption.DoNotFadeInBlur,
				MenuManager.MenuChangeOption.FadeOutBlurOnChange,
				MenuManager.MenuChangeOption.BringInLogo,
				MenuManager.MenuChangeOption.DoNotRecordHistory);

		yield return new WaitForSeconds(0.5f);
	}

	public override void OnDestroy()
	{
		if(SoundController.hasInstance)
		{
			SoundController.instance.RemoveLibrary(_uiSoundLibrary);
		}

		base.OnDestroy();
	}

	private void Update()
	{
		_animationTimer.Update(Time.deltaTime);
		if(_animationTimer.hasFinished)
		{
			// The timer restarts even when in-betweens are off, so clips resume at the next expiry
			// after PlayInbetweens is set again.
			if(PlayInbetweens)
			{
				// The int overload excludes the maximum, so any index from 0 to Length-1 can be
				// picked. The idle clip is queued to follow the chosen clip.
				int index = Random.Range(0, _menuClips.Length);
				DebugUtils.Log("Playing ", _menuClips[index].name);
				_playerModelAnimation.CrossFade(_menuClips[index].name, 0.2f);
				_playerModelAnimation.PlayQueued(_menuIdleClip.name, QueueMode.CompleteOthers);
			}
			_animationTimer.SetTimerLength(Random.Range(_timeBetweenAnimationsMin, _timeBetweenAnimationsMax));
			_animationTimer.Reset();
		}

		// Invite status is acted on only after the first second of the level.
		if(Time.timeSinceLevelLoad > 1f)
		{
			switch(GameSession.instance.inviteStatus)
			{
				case GameSession.InviteStatus.Invited:
					GameSession.instance.ShowInviteDialog();
					break;
				case GameSession.InviteStatus.InviteAccepted:
					MenuManager menuManager = MenuManagerFactory.instance.GetMenuManager(0);
					menuManager.multiplayerMenuController.JoinInvitedGame();
					break;
				default:
					break;
			}
		}
	}

	public void SetAltPlayerColour(int playerIndex = -2)
	{
		Player.SetPlayerMaterial(player2MaterialHolder.renderer.material, GetPlayerColours(-2));
	}

	public void SetPlayerColour(int playerIndex = -1, PlayerColours playerColours = null)
	{
		// Explicit colours take precedence over the index lookup.
		Player.SetPlayerMaterial(player1MaterialHolder.renderer.material, playerColours ?? GetPlayerColours(playerIndex));
	}

	public void FadePlayerColour(int playerIndex = -1)
	{
		StartCoroutine(LerpColourTo(player1MaterialHolder.renderer.material, GetPlayerColours(playerIndex), 1.4f));
	}

	/// <summary>
	/// An index of -1 or -2 selects the level's default first- or second-player colours. Any other
	/// value indexes the save slots.
	/// </summary>
	private PlayerColours GetPlayerColours(int playerIndex)
	{
		if(playerIndex == -1)
		{
			return LevelMetadata.instance.defaultPlayer1Colours;
		}

		if(playerIndex == -2)
		{
			return LevelMetadata.instance.defaultPlayer2Colours;
		}

		GlobalSaveData saveData = SaveGameManager.instance.globalSaveData[playerIndex];
		return PlayerColours.CreateFromHues(saveData.primaryColourHue, saveData.secondaryColourHue, saveData.illuminationColourHue);
	}

	private IEnumerator LerpColourTo(Material playerMaterial, PlayerColours toColours, float time)
	{
		Color fromPrimary = playerMaterial.GetColor("_Color");
		Color fromSecondary = playerMaterial.GetColor("_SecondaryColor");
		Color fromIllumination = playerMaterial.GetColor("_IllumColor");

		PlayerColours intermediateColours = new PlayerColours();
		float t = 0;

		// Color.Lerp clamps t, so with the 1.4 s used by FadePlayerColour the target colours are
		// reached at 1 s and held for the remaining 0.4 s.
		while(t < time)
		{
			intermediateColours.primaryColour = Color.Lerp(fromPrimary, toColours.primaryColour, t);
			intermediateColours.secondaryColour = Color.Lerp(fromSecondary, toColours.secondaryColour, t);
			intermediateColours.illuminationColour = Color.Lerp(fromIllumination, toColours.illuminationColour, t);

			Player.SetPlayerMaterial(playerMaterial, intermediateColours);

			yield return null;

			t += Time.deltaTime;
		}
	}

	public void ForceAnimation()
	{
		// Timer lengths set here never exceed the maximum interval, so advancing by it lets the
		// next Update play an in-between.
		_animationTimer.Update(_timeBetweenAnimationsMax);
	}

	public void DebugReset()
	{
		PlayInbetweens = true;
		_elevatorDoor.Open(false);
		_playerModelAnimation.Play(_menuIdleClip.name);
	}

	public void PlayEnterElevatorAnimation(System.Action onFinish, bool includeSecondPlayer)
	{
		PlayInbetweens = false;

		StartCoroutine(PlayEnterElevatorRoutine(onFinish, includeSecondPlayer));
	}

	private IEnumerator PlayEnterElevatorRoutine(System.Action onFinish, bool includeSecondPlayer)
	{
		if(includeSecondPlayer)
		{
			_player2ModelAnimation.gameObject.SetActive(true);
			_player2ModelAnimation.AddClip(_player2WalkInClip, _player2WalkInClip.name);
			_player2ModelAnimation.Play(_player2WalkInClip.name);
		}
		

		// The step-back clip starts half a second in and cross-fades over 0.5 s.
		_playerModelAnimation[_menuStepBackClip.name].time = 0.5f;
		_playerModelAnimation.CrossFade(_menuStepBackClip.name, 0.5f);

		CoroutineUtils.AfterSecondsCoroutine(_shotgunPumpTime, delegate()
		{
			SoundController.FireEvent(_shotgunPumpSoundEvent, -1);
		});

		// With the default 2.8 s wait, the door sound is timed for 1.8 s, half a second before the
		// door is told to close at 2.3 s.
		CoroutineUtils.AfterSecondsCoroutine(_doorWaitTime - 0.5f - 0.5f, delegate()
		{
			SoundController.FireEvent(_doorCloseSoundEvent, -1);
		});
		

		yield return CoroutineUtils.WaitForRealSeconds(_doorWaitTime - 0.5f);

		_elevatorDoor.Close();

		// onFinish runs once the full length of the door-close clip has passed after Close is
		// called.
		yield return CoroutineUtils.WaitForRealSeconds(_doorAnimation["Door close"].length);

		if(onFinish != null)
		{
			onFinish();
		}
	}
}
