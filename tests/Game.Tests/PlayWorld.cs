/*
 * Builds scene objects in code the way the editor would set them up. Each builder creates a
 * GameObject, adds components and fills their private serialized fields by name with
 * PrefabFields.Set, so those strings must match the field names exactly. Framework creates the
 * objects that survive scene loads. Level builds the LevelCommon controllers, which in turn are
 * given the player, camera, HUD and menu prefabs made here. Child object names double as lookup
 * keys that the tests read back with transform.Find.
 */
using UnityEngine;
using static PrefabFields;

/// <summary>
/// Builds what the level scenes and the player prefab hold, as the editor would have set them up:
/// the framework objects that outlive levels, a level's controllers, and a player prefab.
/// </summary>
public static class PlayWorld
{
	/// <summary>
	/// The new object is parented without keeping any other transform settings, so names built here
	/// can be found with transform.Find from the parent.
	/// </summary>
	public static GameObject Node(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>
	/// Every child made this way gets its own object, so two components of one type never share a
	/// GameObject.
	/// </summary>
	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Node(parent, name).AddComponent<T>();
	}

	/// <summary>
	/// The button calls the named method on the controller when tapped. The MenuElement it returns
	/// is what the controller's field expects.
	/// </summary>
	static MenuElement Button(GameObject parent, string name, MonoBehaviour controller, string method)
	{
		var button = Child<UIButton>(parent, name);
		button.scriptWithMethodToInvoke = controller;
		button.methodToInvoke = method;
		return button.gameObject.AddComponent<MenuElement>();
	}

	static Menu NewMenu(GameObject manager, string name)
	{
		return Child<Menu>(manager, name);
	}

	/// <summary>
	/// A menu manager with the menus the level flow shows: pause, loading, scores, end of level,
	/// dialog, buy now and the fade to black.
	/// </summary>
	public static MenuManager MenuManagerPrefab()
	{
		GameObject go = EngineHost.NewPrefab("MenuManager");
		go.AddComponent<Camera>();
		var manager = go.AddComponent<MenuManager>();
		Set(manager, "_menuCamera", go.camera);
		Set(manager, "_captureEffect", Child<CaptureBlurredShot>(go, "Capture"));
		var capture = Child<MeshRenderer>(go, "CaptureSprite");
		capture.sharedMaterial = new Material("Capture");
		var sprite = capture.gameObject.AddComponent<Sprite>();
		Set(manager, "_captureEffectSprite", sprite);
		Set(manager, "_gameStarter", Child<GameStarter>(go, "GameStarter"));

		MenuHeading logo = Child<MenuHeading>(go, "Logo");
		Set(logo, "_logoElement", Child<MenuElementBase>(logo.gameObject, "LogoElement"));
		Set(logo, "_headingElement", Child<MenuElement>(logo.gameObject, "Heading"));
		manager.logoElement = logo;

		manager.pauseMenu = NewMenu(go, "Pause");
		manager.loadingMenu = NewMenu(go, "Loading");
		manager.buyNowMenu = NewMenu(go, "BuyNow");
		manager.fadeToBlackMenu = NewMenu(go, "FadeToBlack");
		manager.fadeToBlackOverlay = Child<MenuElement>(manager.fadeToBlackMenu.gameObject, "Overlay");

		manager.scoreMenu = NewMenu(go, "Scores");
		var scores = manager.scoreMenu.gameObject.AddComponent<ScoreMenuController>();
		Set(scores, "_menuManager", manager);
		Set(scores, "_mapName", Child<SpriteText>(scores.gameObject, "Map"));
		Set(scores, "_mutantAvatar", Child<MeshRenderer>(scores.gameObject, "MutantAvatar").gameObject.AddComponent<PackedSprite>());
		// Four rows, named Name0 to Name3, Frags0 to Frags3 and so on; the frag-limit test reads
		// row 0.
		var names = new SpriteText[4];
		var frags = new SpriteText[4];
		var deaths = new SpriteText[4];
		var avatars = new MeshRenderer[4];
		for (int i = 0; i < 4; i++)
		{
			names[i] = Child<SpriteText>(scores.gameObject, "Name" + i);
			frags[i] = Child<SpriteText>(scores.gameObject, "Frags" + i);
			deaths[i] = Child<SpriteText>(scores.gameObject, "Deaths" + i);
			avatars[i] = Child<MeshRenderer>(scores.gameObject, "Avatar" + i);
			avatars[i].sharedMaterial = new Material("Avatar");
		}
		Set(scores, "_playerNames", names);
		Set(scores, "_fragsText", frags);
		Set(scores, "_deathsText", deaths);
		Set(scores, "_playerAvatars", avatars);
		manager.scoreMenuController = scores;

		manager.endOfLevelMenu = NewMenu(go, "EndOfLevel");
		GameObject endGo = manager.endOfLevelMenu.gameObject;
		var end = endGo.AddComponent<EndOfLevelController>();
		Set(end, "_endOfLevelMenu", manager.endOfLevelMenu);
		// The Continue button calls ContinuePressed on this same controller, which is what the
		// level-flow test taps.
		Set(end, "_continueButton", Button(endGo, "Continue", end, "ContinuePressed"));
		Set(end, "_loadingElement", Child<MenuElementBase>(endGo, "Loading"));
		// Each statistic gets a count text and a total text, such as Secrets and SecretsTotal.
		Set(end, "enemiesKilled", CountAndTotal(endGo, "Enemies"));
		Set(end, "itemsPickedUp", CountAndTotal(endGo, "Items"));
		Set(end, "secretsFound", CountAndTotal(endGo, "Secrets"));
		Set(end, "maxComboCount", Child<SpriteText>(endGo, "Combo"));
		Set(end, "_levelTime", Child<SpriteText>(endGo, "Time"));
		var ranks = new MenuElement[4];
		for (int i = 0; i < ranks.Length; i++)
		{
			ranks[i] = Child<MenuElement>(endGo, "Rank" + i);
		}
		Set(end, "ratingIcons", ranks);
		Set(end, "_rankSound", Child<AudioSource>(endGo, "RankSound"));
		manager.endOfLevelController = end;

		Menu dialogMenu = NewMenu(go, "Dialog");
		var dialog = dialogMenu.gameObject.AddComponent<DialogController>();
		Set(dialog, "_dialogMenu", dialogMenu);
		Set(dialog, "_okButton", Child<MenuElement>(dialogMenu.gameObject, "OK"));
		Set(dialog, "_backButton", Child<MenuElement>(dialogMenu.gameObject, "Back"));
		Set(dialog, "_okText", Child<SpriteText>(dialogMenu.gameObject, "OKText"));
		Set(dialog, "_backText", Child<SpriteText>(dialogMenu.gameObject, "BackText"));
		Set(dialog, "_dialogText", Child<SpriteText>(dialogMenu.gameObject, "Text"));
		manager.dialogController = dialog;
		return manager;
	}

	/// <summary>
	/// The total text is the count's name with Total appended, which is how tests find it.
	/// </summary>
	static EndOfLevelController.CountAndTotalText CountAndTotal(GameObject parent, string name)
	{
		var texts = new EndOfLevelController.CountAndTotalText();
		texts.count = Child<SpriteText>(parent, name);
		texts.total = Child<SpriteText>(parent, name + "Total");
		return texts;
	}

	/// <summary>
	/// The objects the first scene leaves behind for every level: the session, saves, sound and
	/// the menu managers.
	/// </summary>
	public static void Framework()
	{
		var go = new GameObject("Framework");
		go.AddComponent<Multiplayer>();
		go.AddComponent<GameSession>();
		go.AddComponent<SaveGameManager>();
		go.AddComponent<TastySoundManager>();
		go.AddComponent<SoundController>();
		go.AddComponent<MultiAudioManager>();
		go.AddComponent<MusicManager>();
		go.AddComponent<Ads>();
		go.AddComponent<DecalManager>();
		// Marked to survive scene loads, so the session, saves and sound stay in place when tests
		// load Level2 or MainMenu.
		Object.DontDestroyOnLoad(go);
	}

	/// <summary>
	/// A level scene: the controllers under one LevelCommon object, a spawn point and the level's
	/// own pieces, added by the caller; menus is the MenuManager prefab if not the level flow's own.
	/// </summary>
	public static GameObject Level(GameObject playerPrefab, MenuManager menus = null)
	{
		var common = new GameObject("LevelCommon");
		common.tag = "LevelCommon";
		// Kept inactive while the controllers are added and wired, so none of them starts before
		// its prefab fields are set.
		common.SetActive(false);
		var unique = common.AddComponent<EnforceUnique>();
		Set(unique, "_dontDestroyOnLoad", true);
		Set(unique, "_prefabsToLoad", new GameObject[0]);
		common.AddComponent<ScoreController>();
		common.AddComponent<LevelManager>();
		var cameras = common.AddComponent<CameraController>();
		Set(cameras, "_playerCameraPrefab", CameraPrefab());
		Set(cameras, "_hudPrefab", HUDPrefab());
		var players = common.AddComponent<PlayerManager>();
		Set(players, "_playerPrefab", playerPrefab);
		var factory = common.AddComponent<MenuManagerFactory>();
		// A caller's own menu manager replaces the default one built here.
		Set(factory, "_menuManagerPrefab", menus ?? MenuManagerPrefab());
		common.AddComponent<GameController>();
		// Activation comes after every controller is added, so each one can find the others when
		// it starts.
		common.SetActive(true);
		// This default spawn at (10, 0, 10) is where a single player first appears.
		SpawnPoint(new Vector3(10f, 0f, 10f));
		return common;
	}

	/// <summary>
	/// The tag is how the level finds spawn points; tests add extra points before or after the
	/// level starts.
	/// </summary>
	public static GameObject SpawnPoint(Vector3 position)
	{
		var spawn = new GameObject("SpawnPoint");
		spawn.tag = "SpawnPoint";
		spawn.transform.position = position;
		return spawn;
	}

	/// <summary>
	/// The camera prefab carries the screen effects with empty materials and an empty list of extra
	/// cameras.
	/// </summary>
	static Camera CameraPrefab()
	{
		GameObject go = EngineHost.NewPrefab("PlayerCamera");
		var effects = go.AddComponent<ScreenEffects>();
		Set(effects, "_colourBalanceMaterial", new Material("ColourBalance"));
		Set(effects, "_screenEffectMaterial", new Material("ScreenEffect"));
		Set(effects, "_replacementShader", Shader.Find("Distortion"));
		effects.additionalCameras = new System.Collections.Generic.List<Camera>();
		go.AddComponent<CameraFOV>();
		return go.AddComponent<Camera>();
	}

	/// <summary>
	/// A HUD prefab with its camera, the touch controls it makes and its message texts.
	/// </summary>
	public static HUD NewHUD(TouchScreenInput touch)
	{
		GameObject go = EngineHost.NewPrefab("HUD");
		go.AddComponent<Camera>();
		var hud = go.AddComponent<HUD>();
		Set(hud, "_touchScreenInputPrefab", touch);
		Set(hud, "_healthText", Child<SpriteText>(go, "Health"));
		Set(hud, "_ammoText", Child<SpriteText>(go, "Ammo"));
		Set(hud, "_centerMessageText", Child<SpriteText>(go, "Center"));
		Set(hud, "_genericMessageText", Child<SpriteText>(go, "Message"));
		return hud;
	}

	static HUD HUDPrefab()
	{
		HUD hud = NewHUD(TouchPrefab());
		GameObject go = hud.gameObject;
		Set(hud, "_genericMessageIconAnchor", Node(go, "Icon").transform);
		var indicator = Child<DamageIndicator>(go, "DamageIndicator");
		var segments = new Renderer[4];
		for (int i = 0; i < segments.Length; i++)
		{
			segments[i] = Child<MeshRenderer>(indicator.gameObject, "Segment" + i);
			segments[i].sharedMaterial = new Material("Segment");
		}
		Set(indicator, "_segments", segments);
		Set(hud, "_damageIndicator", indicator);
		var dialog = Child<NSDialogSystem>(go, "Dialog");
		Set(dialog, "_dialogBox", Node(dialog.gameObject, "Box"));
		Set(dialog, "_text", Child<SpriteText>(dialog.gameObject, "Text"));
		Set(dialog, "_portraits", new GameObject[0]);
		Set(hud, "_dialogSystem", dialog);
		var revive = Node(go, "ReviveBar");
		Set(hud, "_reviveBar", revive);
		// The revive bar's fill is the bar's own transform, so the bar is both shown and sized
		// through one object.
		Set(hud, "_reviveBarFill", revive.transform);
		Set(hud, "_gameplayElements", new GameObject[0]);
		var table = Child<ScoreTable>(go, "ScoreTable");
		// Each column's child takes the field's own name, which is how the frag-limit test finds
		// _playerKills and _playerNames.
		foreach (string column in new[] { "_playerNames", "_playerKills", "_playerDeaths" })
		{
			Set(table, column, Child<SpriteText>(table.gameObject, column));
		}
		Set(hud, "_scoreTable", table);
		return hud;
	}

	/// <summary>
	/// The touch controls the HUD makes.
	/// </summary>
	public static TouchScreenInput TouchPrefab()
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
		// Looks up the Move and Fire nodes by name, so it must stay after the lines that create
		// them.
		Set(touch, "_elementsToDisable", new[] { touch.transform.Find("Move").gameObject, touch.transform.Find("Fire").gameObject });
		return touch;
	}

	/// <summary>
	/// The player prefab: the player's scripts on one object, its eye, model and weapons below.
	/// </summary>
	public static GameObject PlayerPrefab(params Weapon[] weapons)
	{
		// Tagged and layered as a player, which the corpse and restart test checks against after
		// death and respawn.
		GameObject go = EngineHost.NewPrefab("Player");
		go.tag = "Player";
		go.layer = LayerPresets.Player;
		go.AddComponent<CharacterController>();
		var health = go.AddComponent<ActorHealth>();
		var inventory = go.AddComponent<PlayerInventory>();
		go.AddComponent<PlayerWeapon>();
		Set(go.AddComponent<PlayerControls>(), "_targetMask", (LayerMask)(LayerPresets.MonsterMask | LayerPresets.PlayerMask));
		var movement = go.AddComponent<PlayerMovement>();
		var animation = go.AddComponent<PlayerAnimation>();
		var player = go.AddComponent<Player>();
		// The bot driver ships disabled; left on, it would steer every player, human ones
		// included.
		go.AddComponent<PlayerBot>().enabled = false;
		player.audioSource = go.AddComponent<MultiAudioSource>();

		// The eye sits 1.6 units up and the chest target 1 unit up from the player's feet.
		Transform eye = Child<Transform>(go, "Eye");
		eye.localPosition = new Vector3(0f, 1.6f, 0f);
		player.autoTargetPosition = Child<Transform>(go, "Chest");
		player.autoTargetPosition.localPosition = new Vector3(0f, 1f, 0f);
		var model = Node(go, "Model");
		var mesh = model.AddComponent<SkinnedMeshRenderer>();
		mesh.sharedMaterial = new Material("Player");
		var tree = Child<AnimationTree>(go, "AnimationTree");
		tree.gameObject.AddComponent<Animation>();

		Set(player, "_eyePosition", eye);
		Set(player, "_deathEyePosition", Child<Transform>(go, "DeathEye"));
		Set(player, "_downedCameraPosition", Child<Transform>(go, "DownedCamera"));
		Set(player, "_playerModel", new[] { model });
		Set(player, "_meshRenderer", mesh);
		Set(player, "_animationTree", tree);
		Set(player, "_mutantTrail", Child<TrailRenderer>(go, "Trail"));
		var dissolve = Child<DissolveEffect>(model, "Dissolve");
		Set(dissolve, "_targetRenderers", new Renderer[] { mesh });
		Set(dissolve, "_dissolveEffectShader", Shader.Find("Dissolve"));
		Set(player, "_playerDissolveEffect", dissolve);
		var mutant = Child<MutantEffect>(model, "Mutant");
		Set(mutant, "_targetRenderers", new Renderer[] { mesh });
		Set(player, "_playerMutantEffect", mutant);
		Set(player, "_mutantLoopSource", Child<MultiAudioSource>(go, "MutantLoop"));
		Set(player, "_playerGibEffect", EngineHost.NewPrefab("Gibs"));
		Set(player, "_weaponCameraRoot", Child<Transform>(go, "WeaponCamera"));
		var hitSound = Child<MultiSoundBank>(go, "HitSound");
		Set(hitSound, "_clips", new System.Collections.Generic.List<AudioClip> { null });
		Set(player, "_playerHitSound", hitSound);
		// Each named sound field gets its own short silent clip named after the field.
		foreach (string sound in new[] { "_playerTeleportSound", "_startMutantSound", "_endMutantSound", "_mutantSoundLoop", "_doubleDamageSound" })
		{
			Set(player, sound, AudioClip.Create(sound, 4410, 1, 44100, false, false));
		}

		Set(movement, "_lookVector", eye);
		WireAnimation(animation, model, tree, mesh, eye, new Renderer[0]);
		Set(animation, "_footAudioSource", player.audioSource);

		// Weapons hang under the eye, so they move and aim with the view.
		foreach (Weapon weapon in weapons)
		{
			weapon.transform.parent = eye;
		}
		Set(inventory, "_selectableWeapons", weapons);
		// weapons must hold at least one weapon; with none, weapons[0] throws. The first weapon is
		// both the starting and the instakill weapon, the pistol in StartLevel.
		Set(player, "_startingWeapon", weapons[0]);
		Set(player, "_instakillWeapon", weapons[0]);
		return go;
	}

	/// <summary>
	/// A launcher's rocket and the explosion it makes.
	/// </summary>
	/// <summary>
	/// A player prefab's PlayerAnimation over one model transform (its root and spine alike), the
	/// tree with its Animation, and the eye.
	/// </summary>
	public static void WireAnimation(PlayerAnimation animation, GameObject model, AnimationTree tree, SkinnedMeshRenderer mesh, Transform eye, Renderer[] weaponRenderers)
	{
		// One model transform stands in for model, root and spine, and the eye for both eye and
		// its root.
		Set(animation, "_modelTransform", model.transform);
		Set(animation, "_rootTransform", model.transform);
		Set(animation, "_spineTransform", model.transform);
		Set(animation, "_animationTree", tree);
		Set(animation, "_characterAnimation", tree.animation);
		Set(animation, "_characterRenderer", mesh);
		Set(animation, "_eyePosition", eye);
		Set(animation, "_eyeRootTransform", eye);
		Set(animation, "_weaponRenderers", weaponRenderers);
		Set(animation, "_weaponMuzzleFlashRenderers", new Renderer[0]);
	}

	/// <summary>
	/// The rocket's collider is a trigger, so a hit arrives as OnTriggerEnter, the message the
	/// rocket test sends by hand.
	/// </summary>
	public static GameObject Rocket()
	{
		GameObject explosion = EngineHost.NewPrefab("Explosion");
		explosion.AddComponent<Explosion>();
		GameObject rocket = EngineHost.NewPrefab("Rocket");
		rocket.AddComponent<SphereCollider>().isTrigger = true;
		Set(rocket.AddComponent<Projectile>(), "_explosionPrefab", explosion);
		return rocket;
	}

	public static Weapon NewWeapon(string name, int index, float damage, int maxAmmo, Weapon.WeaponType type = Weapon.WeaponType.Raycast)
	{
		var weapon = EngineHost.NewPrefab(name).AddComponent<Weapon>();
		// The index places the weapon in the inventory, so GetWeaponFromIndex(3) finds the
		// launcher built with index 3.
		Set(weapon, "_weaponIndex", index);
		Set(weapon, "_damage", damage);
		Set(weapon, "_maxAmmo", maxAmmo);
		Set(weapon, "_type", type);
		// Icon and ammo prefabs are named from the weapon, such as ShotgunIcon and ShotgunAmmo.
		Set(weapon, "_weaponIconPrefab", EngineHost.NewPrefab(name + "Icon").AddComponent<PackedSprite>().gameObject);
		Set(weapon, "_ammoIconPrefab", EngineHost.NewPrefab(name + "Ammo").AddComponent<PackedSprite>().gameObject);
		return weapon;
	}
}
