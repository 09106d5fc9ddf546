/*
 * Runs one player's character: it binds the actor to its owning PlayerInfo, colours and lays out
 * its model, equips the starting weapon, and attaches that player's camera and HUD. Awake caches
 * sibling components, and OnObjectSpawned then calls Init, which depends on those cached
 * references. Each frame, Update takes one of three paths: dead (death camera drift, a
 * resurrection countdown, then a level restart or a respawn depending on the mode), downed in
 * coop, or alive (screen shake, attack requests and the revive flow with the coop buddy). Health
 * handlers such as OnDeath, OnResurrection and OnDamageInflicted update the view, the HUD and the
 * combo state. Kill tracking feeds damageMultiplier, which SetIsMutant also writes.
 */
using System.Collections;
using System.Collections.Generic;
using Framework;
using UnityEngine;

public class Player : Actor
{
	/// <summary>
	/// Written by OnKilledActor, CalculateDamageMultiplier, SetIsMutant and ResetComboData, so its
	/// value is whichever of these ran last. Combo tiers give 2 to 4, mutant status gives 2, and
	/// the reset value is 1.
	/// </summary>
	public float damageMultiplier = 1;

	/// <summary>
	/// Only SetIsMutant changes it in this class: 1.25 while mutant, 1 otherwise.
	/// </summary>
	public float speedMultiplier = 1;

	/// <summary>
	///  This prevents the sound of the player being damaged
	///  from playing too many times in quick succession.
	/// </summary>
	private GameTimer _hitSoundTimer = new GameTimer(0.5f);

	[SerializeField]
	private GameObject _fireballPrefab;

	[SerializeField]
	private Weapon _startingWeapon;

	[SerializeField]
	private Weapon _instakillWeapon;

	[SerializeField]
	private Transform _eyePosition;

	[SerializeField]
	private GameObject[] _playerModel;

	[SerializeField]
	private AnimationTree _animationTree;

	[SerializeField]
	private Transform _deathEyePosition;

	[SerializeField]
	private Transform _downedCameraPosition;

	/// <summary>
	/// Used as units per second for the death camera's MoveTowards. The rotation rate is 45 times
	/// this in degrees per second, so the default 5 gives 5 units/s and 225 deg/s.
	/// </summary>
	[SerializeField]
	private float _deathCameraSpeed = 5f;

	[SerializeField]
	private AudioClip _hitPlayerFeedbackSound;

	[SerializeField]
	private MultiSoundBank _playerHitSound;

	[SerializeField]
	private AudioClip _doubleDamageSound;

	[SerializeField]
	private Camera _coopDisplayCamera;

	/// <summary>
	/// Length of the countdown that runs while dead. In multiplayer the body dissolves when the
	/// countdown passes half (1.5 s at the default 3), and the respawn or restart happens once it
	/// finishes.
	/// </summary>
	[SerializeField]
	private float _resurrectionDelay = 3f;

	[SerializeField]
	private DissolveEffect _playerDissolveEffect;

	[SerializeField]
	private DissolveEffect _weaponDissolveEffect;

	[SerializeField]
	private MutantEffect _playerMutantEffect;

	[SerializeField]
	private SkinnedMeshRenderer _meshRenderer;

	[SerializeField]
	private TrailRenderer _mutantTrail;

	[SerializeField]
	private AudioClip _playerTeleportSound;

	[SerializeField]
	private GameObject _playerGibEffect;

	[SerializeField]
	private Transform _weaponCameraRoot;

	private ActorHealth _actorHealth;
	private PlayerControls _controls;
	private PlayerWeapon _playerWeapon;
	private PlayerInventory _playerInventory;
	private PlayerAnimation _playerAnimation;
	private MultiplayerView _multiplayerView;
	private ScreenEffects _screenEffects;
	/// <summary>
	/// Reset in OnDeath and advanced by Update while the actor is dead.
	/// </summary>
	private GameTimer _resurrectionTimer;

	/// <summary>
	/// This timer and the intensity below form one shake: ShakeScreen sets them and Update fades
	/// the roll by the timer's progress.
	/// </summary>
	private GameTimer _cameraShakeTimer;
	private float _cameraShakeIntensity;

	/// <summary>
	/// Captured in Awake, before the death drift moves the eye, so that OnResurrection can put the
	/// camera back.
	/// </summary>
	private Vector3 _startingLocalCameraPosition;
	/// <summary>
	/// Random roll about the view axis between -80 and 80 degrees, chosen in OnDeath. The dead eye
	/// rotates toward it.
	/// </summary>
	private Quaternion _deathCameraRotation;
	private PlayerBot _playerBot;

	public Transform eyePosition { get { return _eyePosition; } }
	public Weapon currentWeapon { get { return _playerWeapon.currentWeapon; } }

	public PlayerInventory inventory
	{
		get
		{
			return _playerInventory;
		}
	}

	public PlayerWeapon playerWeapon
	{
		get
		{
			return _playerWeapon;
		}
	}

	public ActorHealth actorHealth
	{
		get
		{
			return _actorHealth;
		}
	}	

	public PlayerInfo playerInfo { get; private set; }


	/// <summary>
	/// False outside coop or when there is no buddy. It is true only while the buddy is neither
	/// dead nor downed, because only a standing buddy can revive this player.
	/// </summary>
	public override bool isRevivable 
	{ 
		get 
		{
			Player buddy = GetCoopBuddy();

			if(buddy == null)
			{
				return false;
			}
			else
			{
				return !buddy.actorHealth.isDead && !buddy.actorHealth.isDowned;
			}
		}
	}

	/// <summary>
	/// True while the buddy is both downed and being revived. In coop this can only be happening at
	/// this player's hands.
	/// </summary>
	public bool isReviving
	{
		get
		{
			Player buddy = GetCoopBuddy();
			
			if(buddy == null)
			{
				return false;
			}
			else
			{
				return (buddy.actorHealth.isBeingRevived && buddy.actorHealth.isDowned);
			}
		}
	}

	/// <summary>
	/// Indexes the bot table by local player index, so playerInfo must already be set.
	/// </summary>
	public BotInfo botInfo
	{
		get
		{
			return PlayerManager.instance.botInfo[playerInfo.localPlayerIndex];
		}
	}

	public bool isBot
	{
		get
		{
			if(_playerBot == null)
			{
				return false;
			}
			else
			{
				return _playerBot.enabled;
			}
		}
	}

	[SerializeField]
	private MultiAudioSource _mutantLoopSource;

	[SerializeField]
	private AudioClip _startMutantSound;

	[SerializeField]
	private AudioClip _endMutantSound;

	[SerializeField]
	private AudioClip _mutantSoundLoop;

	private bool _isMutant;

	/// <summary>
	/// The combo and multi-kill counters share timeOfLastKill but have separate time windows. A
	/// value of -1 means no kill since the last reset.
	/// </summary>
	private int comboCounter;
	private int multiKillCounter;
	private float timeOfLastKill = -1f;

	public bool isMutant { get { return _isMutant; } }

	/// <summary>
	/// Null for remote players and before an owner is assigned. Callers that may run in those
	/// states check for null first.
	/// </summary>
	public HUD playerHUD
	{
		get
		{
			if(playerInfo != null && playerInfo.isLocal)
			{
				return CameraController.instance.playerHUDs[playerInfo.localPlayerIndex];
			}
			else
			{
				return null;
			}
		}
	}

	public MenuManager playerMenu
	{
		get
		{
			return MenuManagerFactory.instance.GetMenuManager(playerInfo.localPlayerIndex);
		}
	}



	/// <summary>
	/// The instakill swap happens first, so Init and OnResurrection both equip the replaced weapon.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		if(GameSession.isInstakill)
		{
			_startingWeapon = _instakillWeapon;
		}

		_actorHealth     = GetComponent<ActorHealth>();
		_playerWeapon    = GetComponent<PlayerWeapon>();
		_playerInventory = GetComponent<PlayerInventory>();
		_playerAnimation = GetComponent<PlayerAnimation>();
		_playerBot       = GetComponent<PlayerBot>();
		_controls        = GetComponent<PlayerControls>();

		_startingLocalCameraPosition = _eyePosition.transform.localPosition;
		// Built here rather than in a field initializer because C# field initializers cannot read
		// another instance field such as _resurrectionDelay.
		_resurrectionTimer = new GameTimer(_resurrectionDelay);
		// Zero length means there is no shake until ShakeScreen gives the timer a duration.
		_cameraShakeTimer = new GameTimer(0f);

		_multiplayerView = GetComponent<MultiplayerView>();

		_mutantTrail.enabled = false;
	}

	protected override void Start()
	{
		if(PlayerManager.hasInstance)
		{
			// Reparenting happens before base.Start, so the base setup already sees the new
			// parent.
			transform.parent = PlayerManager.instance.transform;
		}

		base.Start();

		// Fades the mutant shader value in on first appearance. OnResurrection does the same after
		// each respawn.
		StartCoroutine(LerpInMutant());
	}

	protected override void OnObjectSpawned(PlayerInfo owner)
	{
		base.OnObjectSpawned(owner);

		// True offline, or when the network owner of this object is the local multiplayer player.
		bool isMyPlayer = !Multiplayer.isConnected || networkPlayerOwner == Multiplayer.player;

		if(owner != null)
		{
			playerInfo = owner;
			playerInfo.playerObject = gameObject;

			Init(isMyPlayer);
		}
		else
		{
			DebugUtils.LogError("Player " + gameObject.name + " was spawned without an owner");
		}
	}

	/// <summary>
	/// Writes three colour properties into the given material and changes it in place. Callers
	/// therefore pass per-instance materials, not shared ones.
	/// </summary>
	public static void SetPlayerMaterial(Material playerMaterial, PlayerColours playerColours)
	{
		playerMaterial.SetColor("_Color", playerColours.primaryColour);
		playerMaterial.SetColor("_SecondaryColor", playerColours.secondaryColour);
		playerMaterial.SetColor("_IllumColor", playerColours.illuminationColour);
	}

	/// <summary>
	/// Initializes the player, being called only when a player is set on this actor,
	/// ensuring that we always know who this actor belongs to.
	/// </summary>
	private void Init(bool isLocal)
	{
		// Instantiating a new material for our own use so that we can have
		// separate colours per-player
		if(_playerModel.Length > 0)
		{
			_playerModel[0].renderer.material = new Material(_playerModel[0].renderer.sharedMaterial);
		}

		// Local players, and every player when offline, get a per-index model layer. Index 0 uses
		// "Player1Model", which SetupPlayerCamera adds to or removes from that player's camera
		// culling mask.
		if(playerInfo.isLocal || GameSession.instance.connectivity == GameSession.Connectivity.Offline)
		{
			int newLayer = LayerMask.NameToLayer("Player" + (playerInfo.localPlayerIndex + 1) + "Model");
			foreach(var modelPart in _playerModel)
			{
				modelPart.layer = newLayer;

				// Coop player colours

				if(GameSession.instance.gameMode == GameSession.GameMode.Coop)
				{
					// Hack to fix bug where culling of mesh renderer by shader is wrong
					MeshFilter meshFilter = modelPart.GetComponent<MeshFilter>();
					if(meshFilter != null)
					{
						// this fix doesn't need to be applied to skinned mesh renderer because the mesh is instantiated(??)
						meshFilter.mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 200);
					}

					// Coop defines colours for indices 0 and 1 only. Any other index keeps the
					// material's own colours.
					if(playerInfo.localPlayerIndex == 0)
					{
						SetPlayerMaterial(modelPart.renderer.material, LevelMetadata.instance.defaultPlayer1Colours);
					}

					if(playerInfo.localPlayerIndex == 1)
					{
						SetPlayerMaterial(modelPart.renderer.material, LevelMetadata.instance.defaultPlayer2Colours);
					}
				}
				else if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && GameSession.instance.connectivity == GameSession.Connectivity.Offline)
				{
					// In an offline botmatch, bots take colours from their BotInfo. Humans take
					// the hues saved for their local index.
					if(GameSession.isBotmatch)
					{
						if(isBot)
						{
							SetPlayerMaterial(modelPart.renderer.material, PlayerManager.instance.botInfo[playerInfo.localPlayerIndex].colours);
						}
						else
						{
							var globalSaveData = SaveGameManager.instance.globalSaveData[playerInfo.localPlayerIndex];
							var colours = PlayerColours.CreateFromHues(globalSaveData.primaryColourHue, globalSaveData.secondaryColourHue, globalSaveData.illuminationColourHue);
							SetPlayerMaterial(_playerModel[0].renderer.material, colours);
						}
					}
					else
					{
						// Indices 0 to 3 map to the four level default colour sets. Higher indices
						// get no colour.
						switch(playerInfo.localPlayerIndex)
						{
							case 0:
								SetPlayerMaterial(modelPart.renderer.material, LevelMetadata.instance.defaultPlayer1Colours);
								break;
							case 1:
								SetPlayerMaterial(modelPart.renderer.material, LevelMetadata.instance.defaultPlayer2Colours);
								break;
							case 2:
								SetPlayerMaterial(modelPart.renderer.material, LevelMetadata.instance.defaultPlayer3Colours);
								break;
							case 3:
								SetPlayerMaterial(modelPart.renderer.material, LevelMetadata.instance.defaultPlayer4Colours);
								break;
						}											
					}
				}
			}

			// Online multiplayer runs after the loop and colours only the first model part, using
			// the hues saved for this local index.
			if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && GameSession.instance.connectivity != GameSession.Connectivity.Offline)
			{
				var globalSaveData = SaveGameManager.instance.globalSaveData[playerInfo.localPlayerIndex];
				var colours = PlayerColours.CreateFromHues(globalSaveData.primaryColourHue, globalSaveData.secondaryColourHue, globalSaveData.illuminationColourHue);
				SetPlayerMaterial(_playerModel[0].renderer.material, colours);
			}
		}

		// A copy owned by another machine asks its owner for colours. The owner replies in
		// OnPlayerColoursRequested, and the answer arrives through OnRemoteSetColours.
		if(Multiplayer.isConnected && networkPlayerOwner != Multiplayer.player)
		{
			DebugUtils.Log("Not my player, requesting colours");
			_multiplayerView.RPC("OnPlayerColoursRequested", networkPlayerOwner, Multiplayer.player);
		}
		
		// The weapon is unlocked and filled to its adjusted maximum ammo before it is equipped, so
		// it is usable at once.
		_playerInventory.UnlockWeapon(_startingWeapon);
		_playerInventory.SetAmmoCount(_startingWeapon, _startingWeapon.adjustedMaxAmmo);

		_playerWeapon.EquipWeapon(_startingWeapon);

		if(playerInfo.isLocal)
		{
			// The player camera is attached to the eye first, so the lookup below finds the camera
			// that now follows this player.
			CameraController.instance.SetPlayerCamera(playerInfo.localPlayerIndex, _eyePosition);

			var cam = CameraController.instance.GetPlayerCamera(playerInfo.localPlayerIndex);
			if(cam != null)
			{
				_screenEffects = cam.GetComponent<ScreenEffects>();
				if(_screenEffects != null)
				{
					_screenEffects.OnBrightnessChanged();
				}
			}

			if(playerHUD != null)
			{
				playerHUD.camera.enabled = true;
			}
			
			// In debug builds with autoEnableBots set, a local player can be handed to its
			// PlayerBot component.
			if(Debug.isDebugBuild && GameSession.instance.autoEnableBots)
			{
				var bot = GetComponent<PlayerBot>();
				if(bot != null)
				{
					bot.enabled = true;
				}
			}
		}

		if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			audioSource.PlayOneShot(_playerTeleportSound);	
			_playerWeapon.DissolveWeaponIn();
			
			if(_playerDissolveEffect != null)
			{
				_playerDissolveEffect.DissolveIn();
			}	
			
			if(_weaponDissolveEffect != null)
			{
				_weaponDissolveEffect.DissolveIn();
			}
		}

		// For example, local player 1 that is not a bot becomes "Local player 1 - " followed by
		// its multiplayer name. A network clone starts with "Network player".
		gameObject.name = 
			(isNetworkClone ? ("Network player") : ("Local player " + playerInfo.localPlayerIndex)) +
			" - " +
			(isBot ? (botInfo.name + " (BOT)") : playerInfo.multiplayerPlayer.name);

		// DontRequireReceiver lets the message go out without an error when no component on this
		// object handles it.
		SendMessage("OnPlayerInitialised", SendMessageOptions.DontRequireReceiver);


		if(networkPlayerOwner == null)
		{
			DebugUtils.Log(name, " has no network player");
		}
		else
		{
			DebugUtils.Log(playerInfo.isLocal, " ", playerInfo.localPlayerIndex);
		}
	}

	/// <summary>
	/// Order matters: the fall check and the debug kill run first, then exactly one of the dead,
	/// downed or alive paths, and the hit sound cooldown runs last on every frame.
	/// </summary>
	private void Update()
	{
		// If we have went under the map, then respawn the player
		if(transform.position.y < -1)
		{
			// Only the position is taken from the spawn point; the rotation is ignored. The
			// request repeats each frame while y stays below -1.
			GameController.instance.RequestSpawnPoint
			(
				playerInfo, 
				(Vector3 position, Quaternion rotation) =>
				{
					transform.position = position;
				}
			);
		}

		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Y))
		{
			health.KillImmediate();
		}

		if(_actorHealth.isDead)
		{
			// Skipped when deltaTime is zero, such as while paused, so the death camera holds
			// still.
			if(Time.deltaTime > 0)
			{
				_eyePosition.transform.position = Vector3.MoveTowards(_eyePosition.transform.position, _deathEyePosition.transform.position, Time.deltaTime * _deathCameraSpeed);
				_eyePosition.transform.localRotation = Quaternion.RotateTowards(_eyePosition.transform.localRotation, _deathCameraRotation, (Time.deltaTime * _deathCameraSpeed * 45f));
			}

			// Progress is sampled before the timer advances, so the 0.5 crossing below is seen on
			// exactly one frame.
			float oldDeathTimerProgress = _resurrectionTimer.percentageDone;

			if(_resurrectionTimer.running && _resurrectionTimer.Update(Time.deltaTime))
			{
				// When the timer's Update returns true, offline single player shows an ad. The
				// restart further down waits until that ad is no longer showing.
				if(GameSession.instance.connectivity == GameSession.Connectivity.Offline && GameSession.instance.gameMode == GameSession.GameMode.SinglePlayer)
				{
					Ads.instance.ShowAd();
				}
			}

			if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
			{
				// Dissolves the body and weapon once, on the frame the countdown crosses halfway.
				if(oldDeathTimerProgress < 0.5f && _resurrectionTimer.percentageDone >= 0.5f)
				{
					if(_playerDissolveEffect != null)
					{
						_playerDissolveEffect.DissolveOut();
					}

					if(_weaponDissolveEffect != null)
					{
						_weaponDissolveEffect.DissolveOut();
					}
				}
			}

			// Only non-networkclones can Resurrect()
			if(!isNetworkClone && _resurrectionTimer.hasFinished)
			{
				// This is checked on every dead frame. Single player restarts only after the ad
				// closes, multiplayer respawns, and coop restarts the level only from player 0, so
				// the pair restarts once.
				if(GameSession.instance.connectivity == GameSession.Connectivity.Offline && GameSession.instance.gameMode == GameSession.GameMode.SinglePlayer)
				{
					if(Ads.instance.isAdShowing == false)
					{
						DebugUtils.Log("Reloading level");
						PerformMelt();
						GameController.instance.RestartLevel();
					}
				}
				else if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
				{
					Resurrect();
				}
				else if(GameSession.instance.gameMode == GameSession.GameMode.Coop)
				{
					if(playerInfo.localPlayerIndex == 0)
					{
						PerformMelt();
						GameController.instance.RestartLevel();
					}
				}
			}
			// The death state is requested on every dead frame, not only once.
			_animationTree.SendRequest("ToDeath");
		}
		else
		{
			Player buddy = GetCoopBuddy();

			if(_actorHealth.isDowned)
			{
				// A downed player dies outright when the buddy is also dead or downed, since
				// nobody is left to revive them. Otherwise the downed camera turns toward the
				// buddy.
				if(buddy.health.isDead || (buddy.health.isDowned))
				{
					health.KillImmediate();
				}
				else
				{
					FindDownedCameraPosition(buddy.autoTargetPosition.position);
				}

				playerHUD.SetReviveBar(_actorHealth.downedHealth);
			}
			else
			{
				float shakeAmount = 0.0f;

				_cameraShakeTimer.Update(Time.deltaTime);
				if(!_cameraShakeTimer.hasFinished)
				{
					// For example, intensity 1 at half progress gives a random roll within ±10
					// degrees, fading to 0 as the timer ends.
					shakeAmount = Random.Range(-20.0f, 20.0f) * _cameraShakeIntensity * (1f - _cameraShakeTimer.percentageDone);
				}

				Vector3 rotation = _eyePosition.localRotation.eulerAngles;
				rotation.z = shakeAmount;
				// Only the z roll is replaced, and the slerp at 10 times deltaTime smooths the
				// jitter instead of snapping to it.
				_eyePosition.localRotation = Quaternion.Slerp(_eyePosition.localRotation, Quaternion.Euler(rotation), Time.deltaTime * 10.0f);

				if(_controls.isTriggerPulled)
				{
					_animationTree.SendRequest("ToAttacking");
				}

				if(!isReviving)
				{
					_animationTree.SendRequest("Resurrect");
				}

				if(buddy != null)
				{
					// While the buddy is being revived this player sees the downed view. Releasing
					// the revive control cancels the revival and restores the first-person camera
					// and HUD.
					if(buddy.health.isBeingRevived)
					{
						FindDownedCameraPosition(buddy.autoTargetPosition.position);
						playerHUD.SetReviveBar(buddy.health.downedHealth);

						if(!_controls.isRevivePressed)
						{
							if (!health.isDead)
							{
								_animationTree.SendRequest("Resurrect");
							}
							SetupPlayerCamera(_eyePosition, false);
							buddy.health.CancelRevival();

							playerHUD.SetVisibilityForRevival(true);
							playerHUD.HideReviveBar();
						}
					}
					else if(CanPerformRevive() && _controls.isRevivePressed)
					{
						// A revive starts only in range and facing the buddy. The camera moves to
						// the downed position with this player's own model made visible.
						_animationTree.SendRequest("ToReviving");

						SetupPlayerCamera(_downedCameraPosition, true);
						buddy.health.BeginRevival();
						playerHUD.SetVisibilityForRevival(false);
						playerHUD.ShowReviveBar();
					}
				}
			}
		}

		// Once the half-second cooldown finishes, the timer is stopped so ShowDamageOnIndicator
		// can play the hit sound again.
		if(_hitSoundTimer.running)
		{
			if(_hitSoundTimer.Update(Time.deltaTime))
			{
				_hitSoundTimer.StopTimer();
			}
		}
	}

	/// <summary>
	/// Called from the buddy's OnRevived to bring this reviver back from the downed view to first
	/// person.
	/// </summary>
	private void OnBuddyRevived()
	{
		SetupPlayerCamera(_eyePosition, false);
		if (!health.isDead)
		{
			_animationTree.SendRequest("Resurrect");
		}
		playerHUD.SetVisibilityForRevival(true);
		playerHUD.HideReviveBar();
	}

	/// <summary>
	/// The spawn point arrives through a callback, and the actor is resurrected there. The force
	/// value is passed on to ActorHealth.Resurrect.
	/// </summary>
	private void Resurrect(bool force = false)
	{
		GameController.instance.RequestSpawnPoint
		(
			playerInfo, 
			(Vector3 position, Quaternion rotation) =>
			{
				_actorHealth.Resurrect(position, rotation, force);
			}
		);
	}

	private void ShowDamageOnIndicator(DamageInfo damageInfo)
	{
		// notify HUD only if the player is still alive
		if(playerHUD != null)
		{
			if(!_actorHealth.isDead)
			{
				// The indicator gets the facing direction and the unit direction from the eye to
				// the damage source.
				playerHUD.damageIndicator.Hit(_eyePosition.forward, (damageInfo.fromPosition - _eyePosition.position).normalized, damageInfo.damageAmount);
				playerHUD.NotifyDamage();
			}
		}

		// The sound plays only when the cooldown is idle, and it restarts the cooldown.
		if(!_hitSoundTimer.running)
		{
			audioSource.PlayOneShot(_playerHitSound);
			_hitSoundTimer.Reset();
		}
	}

	public void ShakeFromPosition(Vector3 position, float intensity, float duration, float maxDistance = 20f)
	{
		var distance = Vector3.Distance(position, transform.position);
		//reduces the intensity of the shake with distance
		intensity = Mathf.Lerp(intensity, 0f, Mathf.Clamp01(distance / maxDistance));
		if(intensity > 0f)
		{
			ShakeScreen(intensity, duration);					
		}
	}

	/// <summary>
	/// A running shake is scored as intensity times remaining seconds. A new shake replaces it only
	/// if its raw intensity is larger. For example, intensity 1 with 0.25 s length at half done
	/// leaves 0.125, so a new 0.2 shake takes over.
	/// </summary>
	public void ShakeScreen(float intensity, float duration)
	{
		float remainingShake = 0.0f;
		if(_cameraShakeTimer.running)
		{
			remainingShake = _cameraShakeIntensity * _cameraShakeTimer.GetTimerLength() * (1.0f - _cameraShakeTimer.percentageDone);
		}

		if(remainingShake < intensity)
		{
			_cameraShakeIntensity = intensity;
			_cameraShakeTimer.SetTimerLength(duration);
			_cameraShakeTimer.Reset();
			_cameraShakeTimer.StartTimer();
		}
	}

	/// <summary>
	/// Called when this actor has killed another actor.
	/// </summary>
	/// <param name="actorKilled">Actor killed.</param>
	private void OnKilledActor(Actor actorKilled)
	{
		// Only enemy kills count toward combos and multi-kills.
		Enemy enemyKilled = actorKilled as Enemy;
		if(enemyKilled == null)
		{
			return;
		}

		// Each counter resets when the gap since the last kill exceeds its own window. The kill
		// then counts as the first of a new run.
		if(comboCounter != 0)
		{
			if((LevelManager.instance.GameTimeSinceLevelStart - timeOfLastKill) > ScoreController.instance.comboKillTime)
			{
				comboCounter = 0;
			}
		}

		if(multiKillCounter != 0)
		{
			if((LevelManager.instance.GameTimeSinceLevelStart - timeOfLastKill) > ScoreController.instance.multiKillTime)
			{
				multiKillCounter = 0;
			}
		}

		comboCounter++;
		multiKillCounter++;

		timeOfLastKill = LevelManager.instance.GameTimeSinceLevelStart;

		// The multiplier returns to 1 on each enemy kill and is raised again only from the second
		// combo kill onward.
		damageMultiplier = 1;

		if(comboCounter > 1)
		{
			if(playerHUD != null)
			{
				// The text scale is combo/4 + 0.5, capped at 4. A 2x combo gives 1.0, and 14x or
				// more gives 4.
				playerHUD.DisplayComboText(comboCounter + "x", Mathf.Min((float)comboCounter / 4f + 0.5f, 4f));
			}

			if(ScoreController.hasInstance)
			{
				ScoreController.instance.ScoreComboAchieved(playerInfo, comboCounter);
			}

			CalculateDamageMultiplier();
		}

		if(multiKillCounter > 1)
		{
			string[] multiKillText = new string[3]
			{
				"HUD_DOUBLE_KILL",
				"HUD_TRIPLE_KILL",
				"HUD_QUAD_KILL"
			};

			string overKillText = "HUD_MULTI_KILL";

			if(playerHUD != null)
			{
				// Two kills choose the first text key and four choose the third. Above four, the
				// generic key is used. The second value is min(n,5)/5.5, so a double kill gives
				// about 0.36.
				playerHUD.DisplayMultiKillText((multiKillCounter > 4) ? overKillText : multiKillText[multiKillCounter - 2], Mathf.Min(5, multiKillCounter) / 5.5f, false);

				// Unlocked for five or more rapid kills, or for any multi-kill in debug builds.
				// Either way it requires a HUD.
				if((multiKillCounter > 4 || Debug.isDebugBuild))
				{
					GameSession.UnlockAchievement("ACHIEVEMENT_ID_MULTI_KILL");
				}
			}

			if(ScoreController.hasInstance)
			{
				ScoreController.instance.ScoreMultiKillAchieved(playerInfo, multiKillCounter);
			}
		}
	}

	/// <summary>
	/// Thresholds are scanned from highest to lowest, and the first one met sets the multiplier. At
	/// normal difficulty a combo of 25 meets 20 and gives 3. On Nightmare the thresholds double, so
	/// 25 gives 2. Below the lowest threshold the multiplier stays 1.
	/// </summary>
	public void CalculateDamageMultiplier()
	{
		float maxPitch = 0.5f;

		var comboRequirement = new int[3] {10, 20, 40};
		if(GameSession.instance.difficulty == GameSession.Difficulty.Nightmare)
		{
			comboRequirement[0] = 20;
			comboRequirement[1] = 40;
			comboRequirement[2] = 80;
		}
		
		Dictionary<int, string> multiplierText = new Dictionary<int, string>()
		{
			{2, "HUD_DOUBLE_DAMAGE"},
			{3, "HUD_TRIPLE_DAMAGE"},
			{4, "HUD_QUAD_DAMAGE"}
		};

		damageMultiplier = 1f;

		for(int i = 2; i >= 0; i--)
		{
			if(comboCounter >= comboRequirement[i])
			{
				// this is intentionally made so that this pings only once
				if(comboCounter == comboRequirement[i])
				{
					// The sound and text fire only when the combo exactly equals a threshold, so
					// they play once per tier. The pitch-like value rises 0.1 per tier from 0.5.
					audioSource.PlayOneShot(_doubleDamageSound, 1.5f);					
					playerHUD.DisplayMultiKillText(multiplierText[i + 2], (maxPitch + (0.1f * i)), true);

					if(i + 2 == 4)
					{
						GameSession.UnlockAchievement("ACHIEVEMENT_ID_QUAD_DAMAGE");
					}
				}
				damageMultiplier = i + 2;
				break;
			}
		}
	}

	private void NotifyHit(Actor hitActor)
	{
		if(playerHUD != null)
		{
			playerHUD.NotifyHit(hitActor);
		}
	}

	private IEnumerator LerpInMutant()
	{
		Duration duration = new Duration(1, true);
		while(!duration.isElapsed)
		{
			// Drives the mutant shader value from 0 toward 1 with the elapsed fraction. After the
			// loop it is set to exactly 1, because the last frame can stop short.
			_meshRenderer.material.SetFloat("_mutantPreyHealth", duration.proportionElapsed);
			yield return null;
		}

		_meshRenderer.material.SetFloat("_mutantPreyHealth", 1);
	}

	private IEnumerator LerpOutMutant()
	{
		Duration duration = new Duration(1, true);
		while(!duration.isElapsed)
		{
			// The same ramp in reverse, ending at exactly 0.
			_meshRenderer.material.SetFloat("_mutantPreyHealth", 1 - duration.proportionElapsed);
			yield return null;
		}

		_meshRenderer.material.SetFloat("_mutantPreyHealth", 0);
	}

	private void OnResurrection(ResurrectionInfo info)
	{
		StartCoroutine(LerpInMutant());

		// The combo state starts fresh on each life.
		ResetComboData();

		_animationTree.SendRequest("Resurrect");

		transform.position = info.position;
		transform.rotation = info.rotation;

		// Reset camera position
		_eyePosition.transform.localPosition = _startingLocalCameraPosition;
		_eyePosition.transform.localRotation = Quaternion.identity;
		
		// The player layer is set again one frame later, on top of any layer change made during
		// the resurrection frame.
		StartCoroutine(CoroutineUtils.OnNextFrame(delegate
		{
			// just in case...
			gameObject.layer = LayerPresets.Player;
		}));

		// Reset weapon inventory
		_playerInventory.Reset();
		_playerInventory.UnlockWeapon(_startingWeapon);
		_playerWeapon.EquipWeapon(_startingWeapon);
		_playerInventory.SetAmmoCount(_startingWeapon, _startingWeapon.adjustedMaxAmmo);

		// A zero length ends any shake left over from the last life.
		_cameraShakeTimer.SetTimerLength(0f);
		_cameraShakeTimer.Reset();

		// Only the first model part is shown again here, while OnDeath hides parts from index 1
		// onward.
		_playerModel[0].renderer.enabled = true;

		if(playerInfo != null && playerInfo.isLocal && playerHUD != null)
		{
			// A score menu opened at death is closed if it is still the current menu during play.
			if(playerMenu.currentMenu == playerMenu.scoreMenu && GameController.instance.stateMachine.state == GameController.State.Playing)
			{
				playerMenu.Hide();
				playerHUD.SetVisibilityForDeathScores(true);
			}

			playerHUD.damageIndicator.Reset();
		}

		if(GameSession.isMutant && playerHUD != null)
		{
			if(GameController.instance.currentMutantInfo == null)
			{
				playerHUD.ShowCenterMessage(Language.Get("HUD_FREE_FOR_ALL"), 3f, Color.yellow);
			}
			else
			{
				playerHUD.ShowCenterMessage(Language.Get("HUD_KILL_THE_MUTANT"), 1.5f, Color.magenta);
			}
		}

		if(_screenEffects != null)
		{
			_screenEffects.saturation = 1f;
		}

		if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer)
		{
			_playerWeapon.DissolveWeaponIn();

			if(_playerDissolveEffect != null)
			{
				_playerDissolveEffect.DissolveIn();
			}	
			
			if(_weaponDissolveEffect != null)
			{
				_weaponDissolveEffect.DissolveIn();
			}

			audioSource.PlayOneShot(_playerTeleportSound);
		}

		_playerAnimation.UpdateWeaponModel();
	}

	private void OnDeath(DeathInfo deathInfo)
	{
		PlayerInfo killingPlayerInfo = null;
		// The mutant shader value fades out over the death.
		StartCoroutine(LerpOutMutant());

		if(deathInfo.killer is Player)
		{
			killingPlayerInfo = (deathInfo.killer as Player).playerInfo;
		}

		if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && playerHUD != null)
		{
			if(deathInfo.killer == this)
			{
				playerHUD.ShowCenterMessage(Language.Get("HUD_YOU_SUICIDED"), 3f, Color.yellow);
			}
			else if(killingPlayerInfo != null)
			{
				playerHUD.ShowCenterMessage(Language.Get("HUD_FRAGGED_BY_PLAYER").Replace("[br]", "\n").Replace("<PLAYER>", killingPlayerInfo.name), 3f, Color.yellow);
			}
		}

		ResetComboData();
		_animationTree.SendRequest("ToDeath");

		// Player will not take damge from anyone during death
		// scene
		gameObject.layer = LayerPresets.Corpse;

		// The random roll gives each death a different final camera tilt.
		_deathCameraRotation = Quaternion.AngleAxis(Random.Range(-80f, 80f), Vector3.forward);

		if(!GameSession.isInstakill)
		{
			DropWeapon();
		}

		if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && deathInfo.killer is Player)
		{
			// The killer's weapon is looked up from the death info's weapon index so the kill can
			// be scored against it.
			Weapon killerWeapon = (deathInfo.killer as Player).inventory.GetWeaponFromIndex(deathInfo.weaponIndex);
			ScoreController.instance.ScoreKill(killingPlayerInfo, playerInfo, killerWeapon);
		}

		// Resets the countdown that Update reads on the dead path.
		_resurrectionTimer.Reset();
		
		// Local multiplayer players see the score menu while dead, unless another menu is open or
		// the game is not in the playing state.
		if(GameSession.instance.gameMode == GameSession.GameMode.Multiplayer && playerInfo != null && playerInfo.isLocal && playerHUD != null)
		{
			if(!playerMenu.isOpen && GameController.instance.stateMachine.state == GameController.State.Playing)
			{
				playerMenu.Show(playerMenu.scoreMenu, MenuManager.MenuChangeOption.DoNotFadeInBlur);
				playerHUD.SetVisibilityForDeathScores(false);
			}
		}

		if(_screenEffects != null)
		{
			_screenEffects.saturation = 0f;
		}

		// Starts at index 1, so the first part, the body, stays visible as a corpse.
		for(int i = 1; i < _playerModel.Length; i++)
		{
			_playerModel[i].renderer.enabled = false;
		}

		// Health at -25 or below counts as gibbing. The gib effect spawns at the auto-target
		// point, and every part, the body included, is hidden.
		if(_actorHealth.health <= -25 && _playerGibEffect != null)
		{
			ObjectTracker.TrackedInstantiate(_playerGibEffect, autoTargetPosition.position, _playerGibEffect.transform.rotation);
			for(int i = 0; i < _playerModel.Length; i++)
			{
				_playerModel[i].renderer.enabled = false;
			}
		}

		// In coop one death also kills the buddy at once.
		if(GameSession.instance.gameMode == GameSession.GameMode.Coop)
		{
			Player buddy = GetCoopBuddy();
			if(buddy != null)
			{
				buddy.health.KillImmediate();
			}
		}

		if(GameSession.isMutant)
		{
			// In mutant mode only the host, or an offline session, decides the next mutant from
			// the killer and the victim.
			if(GameSession.isOffline || Multiplayer.isHost)
			{
				GameController.instance.TrySetMutant(killingPlayerInfo, playerInfo);
			}
		}
	}

	public void OnMutantHasChanged(bool nobodyWasMutant)
	{
		if(playerHUD != null)
		{
			// A player who just became mutant gets their own message. Others who are still alive
			// are told it is free-for-all, or, if there was no mutant before, to kill the new one.
			if(isMutant)
			{
				playerHUD.ShowCenterMessage(Language.Get("HUD_YOU_MUTATED"), 2f, Color.magenta);
			}
			else if(!actorHealth.isDead)
			{
				if(GameController.instance.nobodyIsMutant)
				{
					playerHUD.ShowCenterMessage(Language.Get("HUD_FREE_FOR_ALL"), 3f, Color.yellow);
				}
				else if(nobodyWasMutant)
				{
					playerHUD.ShowCenterMessage(Language.Get("HUD_KILL_THE_MUTANT"), 3f, Color.magenta);
				}
			}
			
		}
	}

	public void SetIsMutant(bool mutant, bool announce = true)
	{
		// Does nothing when the state is unchanged, so effects and sounds do not repeat.
		if(mutant == _isMutant)
		{
			return;
		}

		// Camera effects and looping audio apply only to the human player on this machine. The
		// gameplay changes below apply to every copy.
		if(!isNetworkClone && !isBot)
		{
			CameraController.instance.GetPlayerCamera(playerInfo.localPlayerIndex).GetComponent<ScreenEffects>().SetMutant(mutant);

			var camFOV = CameraController.instance.GetPlayerCamera(playerInfo.localPlayerIndex).GetComponent<CameraFOV>();
			camFOV.weaponCameraTrans = _weaponCameraRoot;
			camFOV.SetMutant(mutant);

			if(mutant)
			{
				audioSource.PlayOneShot(_startMutantSound);

				_mutantLoopSource.clip = _mutantSoundLoop;
				_mutantLoopSource.loop = true;
				_mutantLoopSource.Play();
				_mutantLoopSource.volume = .5f;
			}
			else
			{
				audioSource.PlayOneShot(_endMutantSound);

				_mutantLoopSource.Stop();
			}

		}


		if(mutant)
		{
			// Becoming mutant grants 100 health, double damage and 1.25 speed, and scales the
			// model to 1.2.
			_actorHealth.RewardHealth(100);
			damageMultiplier = 2;
			speedMultiplier = 1.25f;

			_playerDissolveEffect.Reset();
			_playerMutantEffect.DissolveIn();

			// The trail is shown only on network clones and bots, meaning mutants seen by someone
			// else, not on one's own view.
			if(isNetworkClone || isBot)
			{
				_mutantTrail.enabled = true;
			}
			
			if(announce)
			{
				// The announcement goes to every HUD on this machine, coloured magenta.
				CameraController.instance.EachHUD(delegate(HUD hud) 
				{ 
					hud.ShowGenericMessage((Color.magenta) + 
						Language.Get("HUD_PLAYER_MUTATED").Replace("[br]", "\n").Replace("<PLAYER>", playerInfo.name)); 
				});
			}
			
			_playerAnimation.SetTargetModelScale(1.2f);
		}
		else
		{
			damageMultiplier = 1;
			speedMultiplier = 1;

			_playerDissolveEffect.Reset();
			_playerMutantEffect.DissolveOut();

			_mutantTrail.enabled = false;
			
			_playerAnimation.SetTargetModelScale(1f);
		}

		// The flag is stored last, so the early return above compares against the state before
		// this call.
		_isMutant = mutant;
	}

	private void OnDamageInflicted(DamageInfo damageInfo)
	{
		if(!actorHealth.isDead)
		{
			// For example, 20 damage gives a 0.2 s shake at intensity 1 (clamped). 5 damage gives
			// 0.1 s at 0.5.
			var shakeTime = Mathf.Clamp(damageInfo.damageAmount * 0.01f, 0.1f, 0.25f);
			var shakeIntensity = Mathf.Clamp01(damageInfo.damageAmount * 0.1f);

			ShakeScreen(shakeIntensity, shakeTime);
			ShowDamageOnIndicator(damageInfo);
			UpdateScreenSaturation();
		}
	}

	private void OnRestartLevel()
	{
		SetupPlayerCamera(_eyePosition, false);
		// Force is passed as true here, unlike the default respawn path in Update.
		Resurrect(true);
		ResetComboData();
		_screenEffects.saturation = 1f;
	}

	private void ResetComboData()
	{
		// Returns the combo state to "no kills yet" and the damage multiplier to 1.
		timeOfLastKill = -1f;
		comboCounter = 0;
		multiKillCounter = 0;
		damageMultiplier = 1;
	}

	private void OnLevelWasLoaded(int level)
	{
		ResetComboData();
	}

	public void PopulateSaveData(SaveGame.PlayerSave saveData)
	{
		saveData.playerHealth = actorHealth.health;
		// The current weapon is saved as its inventory index, which LoadFromSaveData maps back to
		// a weapon.
		saveData.currentWeaponIndex = _playerInventory.GetWeaponIndex(playerWeapon.currentWeapon);

		_playerInventory.PopulateSaveData(saveData);
	}

	public void LoadFromSaveData(SaveGame.PlayerSave saveData)
	{
		// Health and inventory are loaded before equipping, since the saved index is resolved
		// through the newly loaded inventory.
		actorHealth.LoadFromSaveData(saveData);
		_playerInventory.LoadFromSaveData(saveData);
		playerWeapon.EquipWeapon(_playerInventory.GetWeaponFromIndex(saveData.currentWeaponIndex));
	}

	/// <summary>
	/// Returns a player only in coop. Index 0 pairs with local player 1, and every other index
	/// pairs with local player 0.
	/// </summary>
	public Player GetCoopBuddy()
	{
		if(GameSession.hasInstance)
		{
			if(GameSession.instance.gameMode == GameSession.GameMode.Coop)
			{
				if(playerInfo.localPlayerIndex == 0)
				{
					return PlayerManager.instance.GetLocalPlayer(1);
				}
				else
				{
					return PlayerManager.instance.GetLocalPlayer(0);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Only local players own a camera here. The camera is parented to the target and its local
	/// transform is zeroed, so it sits exactly at that point.
	/// </summary>
	private void SetupPlayerCamera(Transform parentTransform, bool showPlayer)
	{
		if(playerInfo != null && playerInfo.isLocal)
		{
			Camera playerCamera = CameraController.instance.GetPlayerCamera(playerInfo.localPlayerIndex);
			playerCamera.transform.parent = parentTransform;
			playerCamera.transform.localRotation = Quaternion.identity;
			playerCamera.transform.localPosition = Vector3.zero;

			// A single bit for this player's model layer, such as layer "Player1Model" for index
			// 0. OR-ing it in shows the player's own body, and clearing it hides the body.
			int myPlayerModelLayer = (1 << LayerMask.NameToLayer("Player" + (playerInfo.localPlayerIndex + 1) + "Model"));
			if(showPlayer)
			{
				playerCamera.cullingMask = playerCamera.cullingMask | myPlayerModelLayer;
			}
			else
			{
				playerCamera.cullingMask = playerCamera.cullingMask & ~myPlayerModelLayer;
			}
		}
	}

	private void OnDowned()
	{
		// The downed view shows the player's own model, and the revive bar starts full.
		SetupPlayerCamera(_downedCameraPosition, true);
		playerHUD.SetVisibilityForRevival(false);
		playerHUD.ShowReviveBar();
		playerHUD.SetReviveBar(1f);
	}

	private void OnRevived()
	{
		SetupPlayerCamera(_eyePosition, false);
		_screenEffects.saturation = 1f;
		Player buddy = GetCoopBuddy();
		if(buddy != null)
		{
			// The reviving buddy is also told, so both players return to first person together.
			buddy.OnBuddyRevived();
		}
		playerHUD.HideReviveBar();
		playerHUD.SetVisibilityForRevival(true);
	}

	/// <summary>
	/// Turns the downed camera toward the target and pulls it back along the reverse view line from
	/// this player's auto-target, up to 6 units. If world, door, monster or prop geometry is hit
	/// first, it stops 0.5 short. A hit at 3 gives 2.5, and a hit at 0.3 gives 0.
	/// </summary>
	private void FindDownedCameraPosition(Vector3 targetPosition)
	{
		Vector3 newPosForward = (targetPosition - _downedCameraPosition.position).normalized;
		_downedCameraPosition.rotation = Quaternion.Slerp(_downedCameraPosition.rotation, Quaternion.LookRotation(newPosForward), Time.deltaTime * 10f);

		Vector3 targetPos = autoTargetPosition.position;
		Vector3 newPos = targetPos;
		RaycastHit hit;
		int checkMasks = LayerPresets.WorldMask | LayerPresets.DoorMask | LayerPresets.MonsterMask | LayerPresets.PropMask;
		if(Physics.Raycast(targetPos, -newPosForward, out hit, 6f, checkMasks))
		{
			float distance = Mathf.Max(0f, hit.distance - 0.5f);
			newPos = targetPos + newPosForward * (-distance);
		}
		else
		{
			newPos = targetPos + newPosForward * (-6f);
		}
		// Position and rotation both ease at 10 times deltaTime rather than jumping.
		_downedCameraPosition.position = Vector3.Lerp(_downedCameraPosition.position, newPos, Time.deltaTime * 10f);
	}

	public bool CanPerformRevive()
	{
		Player buddy = GetCoopBuddy();

		// Note the low revive distance intentionally
		if(buddy != null && buddy.actorHealth.isDowned && _controls.isFacingBuddy && (!_actorHealth.isDead && !_actorHealth.isDowned))
		{
			return Vector3.Distance(transform.position, buddy.transform.position) < 5f;
		}

		return false;
	}

	private void PerformMelt()
	{
		// Runs the melt on every local player's camera that has the effect, not just this
		// player's.
		for(int i = 0; i < GameSession.instance.numLocalPlayers; i++)
		{
			Camera cam = CameraController.instance.GetPlayerCamera(i);
			if(cam != null)
			{
				ScreenMelt meltEffect = cam.GetComponent<ScreenMelt>();
				if(meltEffect != null)
				{
					meltEffect.PerformMelt();
				}
			}
		}
	}

	private void UpdateScreenSaturation()
	{
		if(_screenEffects != null)
		{
			if(health.health < 25)
			{
				// Saturation fades linearly below 25 health. Health 10 gives 0.4, and zero or
				// negative health gives 0.
				_screenEffects.saturation = Mathf.Max(0f, health.health) / 25f;
			}
			else
			{
				_screenEffects.saturation = 1f;
			}
		}
	}

	private void OnHealthRewarded(int healthAmount)
	{
		UpdateScreenSaturation();
	}

	private void DropWeapon()
	{
		if(!isNetworkClone)
		{
			if(_playerWeapon.currentWeapon != null && _playerWeapon.currentWeapon.droppedPickupPrefab != null)
			{
				Vector3 spawnPos = transform.position;
				// The drop is placed at this player's x and z with y set to 0.
				spawnPos.y = 0f;

				GameObject spawn = null;
				// Online sessions spawn the pickup over the network. Offline sessions use a
				// tracked local instance.
				if(GameSession.instance.connectivity != GameSession.Connectivity.Offline)
				{
					spawn = Multiplayer.NetworkInstantiate(_playerWeapon.currentWeapon.droppedPickupPrefab, spawnPos, Quaternion.identity);
				}
				else
				{
					spawn = ObjectTracker.TrackedInstantiate(_playerWeapon.currentWeapon.droppedPickupPrefab, spawnPos, Quaternion.identity);
				}

				Pickup pickup = spawn.GetComponent<Pickup>();
				if(pickup != null)
				{
					// The pickup carries the current weapon's remaining ammo.
					pickup.SetAmmoReward(_playerWeapon.currentWeapon.ammoCount);
				}
			}
		}
	}

	[RPC]
	private void OnRemoteSetColours(int primary, int secondary, int illumination)
	{
		DebugUtils.Log("Setting player colours for ", gameObject.name, " from remote: ", primary, ", ", secondary, ", ", illumination);
		// Hues sent by the owning machine are rebuilt into colours and applied to the first model
		// part and to every dissolve material.
		var colours = PlayerColours.CreateFromHues(primary, secondary, illumination);
		SetPlayerMaterial(_playerModel[0].renderer.material, colours);
		var mats = _playerDissolveEffect.GetMaterials();
		foreach(var mat in mats)
		{
			SetPlayerMaterial(mat, colours);
		}
	}

	[RPC]
	private void OnPlayerColoursRequested(MultiplayerPlayer player)
	{
		DebugUtils.Log("Player colours request for ", gameObject.name, " from ", player.name);
		// Runs on the owner's machine and answers only the requesting player, with hues from this
		// local player's save data.
		var playerData = SaveGameManager.instance.globalSaveData[playerInfo.localPlayerIndex];
		_multiplayerView.RPC("OnRemoteSetColours", player, playerData.primaryColourHue, playerData.secondaryColourHue, playerData.illuminationColourHue);
	}

}
