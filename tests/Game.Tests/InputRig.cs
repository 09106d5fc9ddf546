using UnityEngine;
using static PrefabFields;

/// <summary>
/// A single-player level as its scene and prefabs hold it, for the input tests: the objects kept
/// from the first scene, the level's controllers, a spawn point and a player with two weapons.
/// </summary>
public static class InputRig
{
	static GameObject Node(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Node(parent, name).AddComponent<T>();
	}

	/// <summary>
	/// Builds the level and runs frames until the game has spawned the local player.
	/// </summary>
	public static Player Level()
	{
		var framework = new GameObject("Framework");
		framework.AddComponent<GameSession>();
		framework.AddComponent<SaveGameManager>();
		framework.AddComponent<TastySoundManager>();
		framework.AddComponent<SoundController>();
		framework.AddComponent<MultiAudioManager>();
		framework.AddComponent<MusicManager>();
		framework.AddComponent<Multiplayer>();
		Object.DontDestroyOnLoad(framework);

		var common = new GameObject("LevelCommon");
		common.tag = "LevelCommon";
		common.AddComponent<ScoreController>();
		common.AddComponent<LevelManager>();
		var cameras = common.AddComponent<CameraController>();
		GameObject camera = EngineHost.NewPrefab("PlayerCamera");
		Set(cameras, "_playerCameraPrefab", camera.AddComponent<Camera>());
		Set(cameras, "_hudPrefab", HUDPrefab());
		Set(common.AddComponent<PlayerManager>(), "_playerPrefab", PlayerPrefab());
		Set(common.AddComponent<MenuManagerFactory>(), "_menuManagerPrefab", MenuManagerPrefab());
		common.AddComponent<GameController>();
		new GameObject("SpawnPoint").tag = "SpawnPoint";

		EngineHost.RunUntil(() => PlayerManager.instance.GetLocalPlayer(0) != null, 10);
		return PlayerManager.instance.GetLocalPlayer(0);
	}

	static MenuManager MenuManagerPrefab()
	{
		GameObject go = EngineHost.NewPrefab("MenuManager");
		var manager = go.AddComponent<MenuManager>();
		Set(manager, "_menuCamera", go.AddComponent<Camera>());
		Set(manager, "_captureEffect", Child<CaptureBlurredShot>(go, "Capture"));
		var captureSprite = Child<MeshRenderer>(go, "CaptureSprite");
		captureSprite.sharedMaterial = new Material((Shader)null);
		Set(manager, "_captureEffectSprite", captureSprite.gameObject.AddComponent<Sprite>());
		MenuHeading logo = Child<MenuHeading>(go, "Logo");
		Set(logo, "_logoElement", Child<MenuElementBase>(logo.gameObject, "LogoElement"));
		Set(logo, "_headingElement", Child<MenuElement>(logo.gameObject, "Heading"));
		manager.logoElement = logo;
		manager.pauseMenu = Child<Menu>(go, "Pause");
		manager.scoreMenu = Child<Menu>(go, "Scores");
		return manager;
	}

	static HUD HUDPrefab()
	{
		GameObject go = EngineHost.NewPrefab("HUD");
		go.AddComponent<Camera>();
		var hud = go.AddComponent<HUD>();
		Set(hud, "_touchScreenInputPrefab", TouchPrefab());
		Set(hud, "_healthText", Child<SpriteText>(go, "Health"));
		Set(hud, "_ammoText", Child<SpriteText>(go, "Ammo"));
		Set(hud, "_centerMessageText", Child<SpriteText>(go, "Center"));
		Set(hud, "_genericMessageText", Child<SpriteText>(go, "Message"));
		Set(hud, "_reviveBar", Node(go, "ReviveBar"));
		Set(hud, "_gameplayElements", new GameObject[0]);
		var switcher = Child<WeaponSwitcher>(go, "WeaponSwitcher");
		Set(switcher, "_playerHUD", hud);
		Set(switcher, "_leftButton", Child<UIButton>(switcher.gameObject, "Left"));
		Set(switcher, "_rightButton", Child<UIButton>(switcher.gameObject, "Right"));
		return hud;
	}

	/// <summary>
	/// The touch controls, a child of the HUD, with the weapon switcher's halves beside them.
	/// </summary>
	static TouchScreenInput TouchPrefab()
	{
		GameObject go = EngineHost.NewPrefab("TouchScreenInput");
		var touch = go.AddComponent<TouchScreenInput>();
		Set(touch, "_moveButton", Node(go, "Move").transform);
		Set(touch, "_fireButton", Node(go, "Fire").transform);
		Set(touch, "_scoreTabButton", Child<MeshRenderer>(go, "ScoreTab").gameObject);
		Set(touch, "_shootButton", Child<UIButton>(go, "Shoot"));
		Set(touch, "_reviveButton", Child<UIButton>(go, "Revive"));
		Set(touch, "_hudCamera", go.AddComponent<Camera>());
		Set(touch, "_pauseButton", Node(go, "Pause"));
		Set(touch, "_weaponSwitcherButton", Node(go, "Switcher"));
		Set(touch, "_virtualMoveBase", Node(go, "MoveBase"));
		Set(touch, "_virtualMoveStick", Node(go, "MoveStick"));
		Set(touch, "_virtualMoveBaseGraphic", Child<PackedSprite>(go, "MoveBaseGraphic"));
		Set(touch, "_virtualMoveStickGraphic", Child<PackedSprite>(go, "MoveStickGraphic"));
		Set(touch, "_elementsToDisable", new[] { touch.transform.Find("Move").gameObject, touch.transform.Find("Fire").gameObject });
		return touch;
	}

	/// <summary>
	/// The player prefab with a pistol and a shotgun; the shotgun is locked until picked up.
	/// </summary>
	static GameObject PlayerPrefab()
	{
		GameObject go = EngineHost.NewPrefab("Player");
		go.tag = "Player";
		go.layer = LayerPresets.Player;
		go.AddComponent<CharacterController>();
		go.AddComponent<ActorHealth>();
		var inventory = go.AddComponent<PlayerInventory>();
		go.AddComponent<PlayerWeapon>();
		go.AddComponent<PlayerControls>();
		Set(go.AddComponent<PlayerMovement>(), "_lookVector", go.transform);
		var player = go.AddComponent<Player>();
		player.audioSource = go.AddComponent<MultiAudioSource>();
		var model = Node(go, "Model");
		var mesh = model.AddComponent<SkinnedMeshRenderer>();
		mesh.sharedMaterial = new Material((Shader)null);
		var tree = Child<AnimationTree>(go, "AnimationTree");
		tree.gameObject.AddComponent<Animation>();
		Set(player, "_meshRenderer", mesh);
		Set(player, "_animationTree", tree);
		Set(player, "_eyePosition", Child<Transform>(go, "Eye"));
		Set(player, "_playerModel", new[] { model });
		Set(player, "_mutantTrail", Child<TrailRenderer>(go, "Trail"));
		Set(player, "_mutantLoopSource", Child<MultiAudioSource>(go, "MutantLoop"));

		Weapon[] weapons = { Weapon(go, "Pistol", 0), Weapon(go, "Shotgun", 1) };
		Set(inventory, "_selectableWeapons", weapons);
		Set(player, "_startingWeapon", weapons[0]);
		Set(player, "_instakillWeapon", weapons[0]);
		return go;
	}

	static Weapon Weapon(GameObject player, string name, int index)
	{
		var weapon = Child<Weapon>(player, name);
		Set(weapon, "_weaponIndex", index);
		return weapon;
	}
}
