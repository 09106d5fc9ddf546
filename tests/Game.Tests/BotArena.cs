using UnityEngine;
using static PrefabFields;

/// <summary>
/// What an offline botmatch level and the player prefab hold for the bot and animation tests: the
/// session, the level's managers, an AI node map and a player prefab with its animation tree.
/// </summary>
static class BotArena
{
	/// <summary>
	/// Runs frames over a flat floor at height 0, doing the engine's collision part for the
	/// players' character controllers. True once the condition holds.
	/// </summary>
	public static bool RunUntil(System.Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			EngineHost.Frame();
			foreach (CharacterController body in Object.FindObjectsOfType(typeof(CharacterController)))
			{
				Vector3 position = body.transform.position;
				body.transform.position = new Vector3(position.x, Mathf.Max(position.y, 0f), position.z);
				body.isGrounded = true;
			}
		}
		return condition();
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		var go = PlayWorld.Node(parent, name);
		go.transform.localPosition = localPosition;
		return go;
	}

	public static AnimationClip Clip(float length)
	{
		var clip = new AnimationClip();
		clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0f, 0f, length, 1f));
		return clip;
	}

	/// <summary>
	/// The character's tree: Locomotion blends Idle and Run by "runSpeed"; "SwitchWeapon" plays
	/// Switch, whose loop returns to Locomotion.
	/// </summary>
	public static void BuildTree(AnimationTree tree)
	{
		var locomotion = new AT_State { m_blendVariable = "runSpeed" };
		locomotion.m_children.Add(new AT_Animation { m_animationName = "Idle", m_blendValue = 0f });
		locomotion.m_children.Add(new AT_Animation { m_animationName = "Run", m_blendValue = 2f });
		var switching = new AT_State();
		switching.m_children.Add(new AT_Animation { m_animationName = "Switch", m_loop = false });
		var toSwitch = new AT_StateTransition(locomotion, switching) { m_transitionTime = 0.1f };
		toSwitch.AddCondition(new AT_RequestCondition("SwitchWeapon"));
		var back = new AT_StateTransition(switching, locomotion) { m_transitionTime = 0.1f };
		back.AddCondition(new AT_AnimLoopCondition { animationName = "Switch" });
		tree.m_states.AddRange(new[] { locomotion, switching });
		tree.m_transitions.AddRange(new[] { toSwitch, back });
	}

	/// <summary>
	/// The player prefab with two weapons, and a model of each in the character's hand; its bot is
	/// off until PlayerManager turns it on.
	/// </summary>
	public static GameObject PlayerPrefab()
	{
		GameObject prefab = EngineHost.NewPrefab("Player");
		prefab.layer = LayerPresets.Player;
		prefab.AddComponent<CharacterController>().center = Vector3.up;
		GameObject eye = Child(prefab, "Eye", new Vector3(0f, 1.6f, 0f));
		GameObject model = Child(prefab, "Model", Vector3.zero);
		GameObject root = Child(model, "Root", Vector3.zero);
		GameObject spine = Child(root, "Spine", Vector3.up);
		var mesh = model.AddComponent<SkinnedMeshRenderer>();
		mesh.sharedMaterial = new Material(Shader.Find("Diffuse"));
		var animation = model.AddComponent<Animation>();
		animation.AddClip(Clip(1f), "Idle");
		animation.AddClip(Clip(0.5f), "Run");
		animation.AddClip(Clip(0.5f), "Switch");
		var events = model.AddComponent<AnimationEventController>();
		var reload = new AnimationEventController.AddedAnimationEvent { eventType = AnimationEventController.AddedAnimationEvent.AddedEventType.FunctionCall, eventTime = 0.15f, functionName = "OnReloadAnimation", targetObject = prefab };
		Set(events, "subject", animation);
		Set(events, "_eventGroups", new[] { new AnimationEventController.AnimationEventGroup { clipName = "Switch", events = new[] { reload } } });
		var tree = model.AddComponent<AnimationTree>();
		BuildTree(tree);

		var weapons = new Weapon[2];
		var weaponRenderers = new Renderer[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject weaponObject = Child(eye, "Weapon" + i, Vector3.forward);
			weapons[i] = weaponObject.AddComponent<Weapon>();
			Set(weapons[i], "_weaponIndex", i);
			weaponObject.AddComponent<MeshRenderer>();
			weaponRenderers[i] = Child(spine, "Hand model" + i, Vector3.zero).AddComponent<MeshRenderer>();
		}
		GameObject trail = Child(prefab, "Trail", Vector3.zero);

		prefab.AddComponent<ActorHealth>();
		Set(prefab.AddComponent<PlayerInventory>(), "_selectableWeapons", weapons);
		prefab.AddComponent<PlayerWeapon>();
		prefab.AddComponent<PlayerControls>();
		Set(prefab.AddComponent<PlayerMovement>(), "_lookVector", eye.transform);
		var animationDriver = prefab.AddComponent<PlayerAnimation>();
		Set(animationDriver, "_modelTransform", model.transform);
		Set(animationDriver, "_rootTransform", root.transform);
		Set(animationDriver, "_spineTransform", spine.transform);
		Set(animationDriver, "_animationTree", tree);
		Set(animationDriver, "_characterAnimation", animation);
		Set(animationDriver, "_characterRenderer", mesh);
		Set(animationDriver, "_eyePosition", eye.transform);
		Set(animationDriver, "_eyeRootTransform", eye.transform);
		Set(animationDriver, "_weaponRenderers", weaponRenderers);
		Set(animationDriver, "_weaponMuzzleFlashRenderers", new Renderer[0]);
		var player = prefab.AddComponent<Player>();
		player.autoTargetPosition = eye.transform;
		player.audioSource = prefab.AddComponent<MultiAudioSource>();
		Set(player, "_startingWeapon", weapons[0]);
		Set(player, "_eyePosition", eye.transform);
		Set(player, "_deathEyePosition", eye.transform);
		Set(player, "_playerModel", new[] { model });
		Set(player, "_animationTree", tree);
		Set(player, "_meshRenderer", mesh);
		Set(player, "_mutantTrail", trail.AddComponent<TrailRenderer>());
		prefab.AddComponent<PlayerBot>().enabled = false;
		return prefab;
	}

	/// <summary>
	/// An offline botmatch in play, with no human player: the session, the level's managers with
	/// the player prefab, and a spawn point at spawnAt. The level flow itself is left out, so the
	/// game controller only reports Playing.
	/// </summary>
	public static void Level(int bots, Vector3 spawnAt)
	{
		new GameObject("Multiplayer").AddComponent<Multiplayer>();
		var audio = new GameObject("Audio");
		audio.AddComponent<TastySoundManager>();
		audio.AddComponent<MultiAudioManager>();
		var session = new GameObject("GameSession").AddComponent<GameSession>();
		session.SetupSessionForMultiplayer(GameSession.GameMode.Multiplayer, GameSession.MultiplayerMode.Deathmatch, GameSession.Connectivity.Offline, 0, bots, 10);
		var level = new GameObject("Level");
		var controller = level.AddComponent<GameController>();
		controller.enabled = false;
		controller.stateMachine.state = GameController.State.Playing;
		level.AddComponent<LevelManager>();
		level.AddComponent<ScoreController>();
		var spawnPoint = new GameObject("SpawnPoint");
		spawnPoint.tag = "SpawnPoint";
		spawnPoint.transform.position = spawnAt;
		var players = new GameObject("PlayerManager").AddComponent<PlayerManager>();
		Set(players, "_playerPrefab", PlayerPrefab());
	}

	/// <summary>
	/// The level's node map, one child a node.
	/// </summary>
	public static AINodeMap NodeMap(params Vector3[] nodes)
	{
		var map = new GameObject("AINodeMap");
		foreach (Vector3 position in nodes)
		{
			Child(map, "Node", position);
		}
		return map.AddComponent<AINodeMap>();
	}

	/// <summary>
	/// What GameController's Starting state does for the bots: find the level's spawn points and
	/// paths, then spawn the players.
	/// </summary>
	public static Player[] SpawnBots()
	{
		EngineHost.Frame();
		LevelManager.instance.Reset();
		PlayerManager.instance.SpawnLocalPlayers();
		return System.Array.ConvertAll(PlayerManager.instance.GetPlayerObjects().ToArray(), go => go.GetComponent<Player>());
	}
}
