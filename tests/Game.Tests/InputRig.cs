/*
 * Builds in code the objects a single-player level needs and returns the spawned player. Level
 * adds the framework components that persist across loads, the level's controllers with prefabs
 * made by the helpers here, and a spawn point. It then runs frames until the last local player
 * exists. The helpers wire private fields with Set and create children with Node and Child. Level
 * reads GameSession.instance and PlayerManager.instance, so the framework and level objects are
 * made before the wait.
 */
using UnityEngine;
using static PrefabFields;
using static PlayWorld;

/// <summary>
/// A single-player level as its scene and prefabs hold it, for the input tests: the objects kept
/// from the first scene, the level's controllers, a spawn point and a player with two weapons.
/// </summary>
public static class InputRig
{
	/// <summary>
	/// Builds the level and runs frames until the game has spawned the local player (both, in
	/// co-op).
	/// </summary>
	public static Player Level(bool coop = false)
	{
		var framework = new GameObject("Framework");
		framework.AddComponent<GameSession>();
		// Co-op is set before the level objects exist, so the player count the wait uses already
		// includes both players.
		if (coop)
		{
			GameSession.instance.SetupSessionForCoop(GameSession.Difficulty.Medium);
		}
		framework.AddComponent<SaveGameManager>();
		framework.AddComponent<TastySoundManager>();
		framework.AddComponent<SoundController>();
		framework.AddComponent<MultiAudioManager>();
		framework.AddComponent<MusicManager>();
		framework.AddComponent<Multiplayer>();
		// The framework survives scene loads, like objects carried over from the first scene.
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
		// The spawn point is only a tagged empty object.
		new GameObject("SpawnPoint").tag = "SpawnPoint";

		// Waits up to 10 frames for player index numLocalPlayers - 1: index 0 alone, or index 1 in
		// co-op. The wait's result is not checked, so the caller gets whatever player 0 is at that
		// point.
		EngineHost.RunUntil(() => PlayerManager.instance.GetLocalPlayer(GameSession.instance.numLocalPlayers - 1) != null, 10);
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
		// The heading's two elements are set before it is handed to the manager.
		manager.logoElement = logo;
		manager.pauseMenu = Child<Menu>(go, "Pause");
		manager.scoreMenu = Child<Menu>(go, "Scores");
		return manager;
	}

	/// <summary>
	/// Builds the HUD around the touch prefab, with a revive bar and its fill, a damage indicator
	/// with one segment, an empty gameplay list and a weapon switcher.
	/// </summary>
	static HUD HUDPrefab()
	{
		HUD hud = NewHUD(TouchPrefab());
		GameObject go = hud.gameObject;
		GameObject reviveBar = Node(go, "ReviveBar");
		Set(hud, "_reviveBar", reviveBar);
		Set(hud, "_reviveBarFill", Node(reviveBar, "Fill").transform);
		var damageIndicator = Child<DamageIndicator>(go, "DamageIndicator");
		var segment = Child<MeshRenderer>(go, "Segment");
		segment.sharedMaterial = new Material((Shader)null);
		Set(damageIndicator, "_segments", new Renderer[] { segment });
		Set(hud, "_damageIndicator", damageIndicator);
		Set(hud, "_gameplayElements", new GameObject[0]);
		var switcher = Child<WeaponSwitcher>(go, "WeaponSwitcher");
		// The switcher holds its HUD and its two halves as buttons.
		Set(switcher, "_playerHUD", hud);
		Set(switcher, "_leftButton", Child<UIButton>(switcher.gameObject, "Left"));
		Set(switcher, "_rightButton", Child<UIButton>(switcher.gameObject, "Right"));
		return hud;
	}

	/// <summary>
	/// A button of the touch controls on the UI layer, its box as big as it is drawn.
	/// </summary>
	static GameObject Button(GameObject parent, string name, Vector3 at, float size)
	{
		GameObject go = Node(parent, name);
		go.layer = LayerPresets.UI;
		go.transform.localPosition = at;
		// The box is size by size across and one unit deep.
		go.AddComponent<BoxCollider>().size = new Vector3(size, size, 1f);
		return go;
	}

	/// <summary>
	/// The touch controls, a child of the HUD, with the weapon switcher's halves beside them. Their
	/// orthographic camera maps the 1280x720 screen's pixels to units, and the buttons lie 10 units
	/// in front of it: fire at (1140, 110) of the screen, pause at (1240, 690).
	/// </summary>
	static TouchScreenInput TouchPrefab()
	{
		GameObject go = EngineHost.NewPrefab("TouchScreenInput");
		var touch = go.AddComponent<TouchScreenInput>();
		var camera = go.AddComponent<Camera>();
		// With half-height 360 on a 720-pixel screen, one unit is one pixel and the origin is
		// screen (640, 360). Worked example: ScoreTab at (-600, 330) lands at (40, 690), and
		// Switcher at (0, 320) at (640, 680).
		camera.orthographic = true;
		camera.orthographicSize = 360f;
		Set(touch, "_hudCamera", camera);
		GameObject fire = Node(go, "Fire");
		fire.transform.localPosition = new Vector3(500f, -250f, 10f);
		Set(touch, "_moveButton", Node(go, "Move").transform);
		Set(touch, "_fireButton", fire.transform);
		// Shoot sits at Fire's origin, so it lands on the fire point.
		Set(touch, "_shootButton", Button(fire, "Shoot", Vector3.zero, 120f).AddComponent<UIButton>());
		// Revive sits at the touch object's origin, the centre of the screen.
		Set(touch, "_reviveButton", Button(go, "Revive", Vector3.zero, 120f).AddComponent<UIButton>());
		Set(touch, "_scoreTabButton", Button(go, "ScoreTab", new Vector3(-600f, 330f, 10f), 60f).AddComponent<MeshRenderer>().gameObject);
		Set(touch, "_pauseButton", Button(go, "Pause", new Vector3(600f, 330f, 10f), 60f));
		Set(touch, "_weaponSwitcherButton", Button(go, "Switcher", new Vector3(0f, 320f, 10f), 200f));
		Set(touch, "_virtualMoveBase", Node(go, "MoveBase"));
		Set(touch, "_virtualMoveStick", Node(go, "MoveStick"));
		Set(touch, "_virtualMoveBaseGraphic", Child<PackedSprite>(go, "MoveBaseGraphic"));
		Set(touch, "_virtualMoveStickGraphic", Child<PackedSprite>(go, "MoveStickGraphic"));
		// Move and Fire are found by name; Node created them above.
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
		// The player aims against the player layer-mask preset.
		Set(go.AddComponent<PlayerControls>(), "_targetMask", (LayerMask)LayerPresets.PlayerMask);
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
		Transform eye = Child<Transform>(go, "Eye");
		Set(player, "_eyePosition", eye);
		Set(player, "_downedCameraPosition", Child<Transform>(go, "DownedCamera"));
		// The eye also serves as the auto-target position.
		player.autoTargetPosition = eye;
		var hitSound = Child<MultiSoundBank>(go, "HitSound");
		// Worked example: 4410 mono samples at 44100 Hz make a clip of 0.1 seconds.
		Set(hitSound, "_clips", new System.Collections.Generic.List<AudioClip> { AudioClip.Create("Hit", 4410, 1, 44100, false, false) });
		Set(player, "_playerHitSound", hitSound);
		Set(player, "_playerModel", new[] { model });
		Set(player, "_mutantTrail", Child<TrailRenderer>(go, "Trail"));
		Set(player, "_mutantLoopSource", Child<MultiAudioSource>(go, "MutantLoop"));

		// The indexes 0 and 1 match the list order, so GetWeaponFromIndex(1) in the tests gives
		// the shotgun.
		Weapon[] weapons = { Weapon(go, "Pistol", 0), Weapon(go, "Shotgun", 1) };
		Set(inventory, "_selectableWeapons", weapons);
		WireAnimation(go.AddComponent<PlayerAnimation>(), model, tree, mesh, eye, new Renderer[] { Child<MeshRenderer>(model, "Hand0"), Child<MeshRenderer>(model, "Hand1") });
		// The pistol is both the starting weapon and the instakill weapon.
		Set(player, "_startingWeapon", weapons[0]);
		Set(player, "_instakillWeapon", weapons[0]);
		return go;
	}

	static Weapon Weapon(GameObject player, string name, int index)
	{
		var weapon = Child<Weapon>(player, name);
		// Each weapon carries its own index in _weaponIndex.
		Set(weapon, "_weaponIndex", index);
		return weapon;
	}
}
