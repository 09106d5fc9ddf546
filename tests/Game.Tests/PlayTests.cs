/*
 * Drives whole play sessions through the engine host and checks game rules from outside, never
 * calling the game's rules directly. StartLevel builds the persistent framework, sets up the
 * session, loads the scene, then has PlayWorld wire up weapons, a player prefab and the level's
 * controllers, and waits for the controller to reach Playing. Each test then adds its own exits,
 * enemies, pickups or level pieces, and acts by sending trigger messages, forcing gamepad input or
 * dealing damage. It then steps frames until a state, score or menu shows the expected result. The
 * four weapon fields are rebuilt by every StartLevel call.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests : EngineTest
{
	/// <summary>
	/// Set in StartLevel and used by the tests to read ammo, unlock the launcher or name the
	/// pickup's reward. Each test must call StartLevel before touching them.
	/// </summary>
	Weapon _pistol, _shotgun, _chaingun, _launcher;
	GameObject _playerPrefab;

	/// <summary>
	/// xUnit builds a new instance per test, so clearing the static backend list here gives every
	/// test the gamepad state of a fresh start, whatever an earlier test connected.
	/// </summary>
	public PlayTests()
	{
		// A fresh run has made no gamepad backend yet.
		typeof(Gamepad).GetField("_gamepadBackends", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// The order matters: the framework must exist before GameSession.instance is used, and the
	/// level scene is loaded before the weapons, player prefab and LevelCommon are built into it.
	/// Bot AI is turned off so bots only move or die as the test makes them. The frag limit is 3,
	/// which the frag-limit test reaches with its third kill. It waits up to 30 frames for Playing
	/// and then one more frame, so each test starts in live play.
	/// </summary>
	GameObject StartLevel(string level, GameSession.GameMode mode = GameSession.GameMode.SinglePlayer, int players = 1, int bots = 0,
		GameSession.MultiplayerMode multiplayerMode = GameSession.MultiplayerMode.Deathmatch)
	{
		PlayWorld.Framework();
		GameSession.instance.SetupSessionForMultiplayer(mode, multiplayerMode, GameSession.Connectivity.Offline, players, bots, 3);
		GameSession.instance.difficulty = GameSession.Difficulty.Medium;
		GameSession.instance.fragLimit = 3;
		GameSession.instance.enableBotAI = false;
		// The coop flag picks which set of save slots is used, so coop runs don't share the
		// single-player save.
		SaveGameManager.instance.SelectSlot(mode == GameSession.GameMode.Coop, 0);
		Application.LoadLevel(level);
		Frames(1);
		_pistol = PlayWorld.NewWeapon("Pistol", 0, 10f, 50);
		_shotgun = PlayWorld.NewWeapon("Shotgun", 1, 40f, 20);
		_chaingun = PlayWorld.NewWeapon("Chaingun", 2, 10f, 200);
		_launcher = PlayWorld.NewWeapon("Launcher", 3, 100f, 10, Weapon.WeaponType.Projectile);
		// Only the launcher fires a projectile; the other three are raycast weapons and need no
		// prefab.
		PrefabFields.Set(_launcher, "_projectilePrefab", PlayWorld.Rocket());
		_playerPrefab = PlayWorld.PlayerPrefab(_pistol, _shotgun, _chaingun, _launcher);
		GameObject common = PlayWorld.Level(_playerPrefab);
		EngineHost.RunUntil(() => GameController.instance.stateMachine.state == GameController.State.Playing, 30);
		Frames(1);
		return common;
	}

	/// <summary>
	/// The exit is a trigger collider, so the tests can drive it with OnTriggerEnter messages
	/// instead of physics.
	/// </summary>
	static LevelExit NewExit()
	{
		var exit = new GameObject("Exit");
		exit.AddComponent<BoxCollider>().isTrigger = true;
		return exit.AddComponent<LevelExit>();
	}

	static GameController.State State { get { return GameController.instance.stateMachine.state; } }

	/// <summary>
	/// Delivers the trigger message by hand with the player's main collider, so a test does not
	/// have to move the player into the volume and wait for physics.
	/// </summary>
	static void WalkInto(Component trigger, Player player)
	{
		trigger.SendMessage("OnTriggerEnter", player.collider);
	}

	[Fact]
	public void WalkingIntoTheExitFinishesTheLevelShowsTheStatsAndLoadsTheNextLevel()
	{
		StartLevel("Level1");
		LevelExit exit = NewExit();
		Player player = PlayerManager.instance.GetLocalPlayer(0);
		// PlayWorld.Level puts the level's spawn point at (10, 0, 10), so the player is expected
		// within half a unit of it.
		Assert.True(Vector3.Distance(new Vector3(10f, 0f, 10f), player.transform.position) < 0.5f);

		WalkInto(exit, player);
		// The state changes on the same call that delivers the trigger, without any frame being
		// stepped.
		Assert.Equal(GameController.State.Finishing, State);
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.DisplayScores, 400));
		MenuManager menus = MenuManagerFactory.instance.GetMenuManager(0);
		Assert.True(EngineHost.RunUntil(() => menus.currentMenu == menus.endOfLevelMenu, 100));

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level2", 100));
		PlayWorld.SpawnPoint(new Vector3(-5f, 0f, 0f));
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.Starting, 10));
		Frames(5);
		// The level load must carry the same player object over instead of spawning a new one.
		Assert.Same(player, PlayerManager.instance.GetLocalPlayer(0));
		Assert.True(Vector3.Distance(new Vector3(5f, 0f, 10f), player.transform.position) < 0.5f);
		Assert.Equal("Level2", SaveGameManager.instance.currentSave.currentLevel);

		// The Continue button was wired to EndOfLevelController.ContinuePressed by PlayWorld, so
		// tapping it is what lets play resume in the new level.
		menus.endOfLevelController.transform.Find("Continue").GetComponent<UIButton>().Tap();
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.Playing, 30));
	}

	[Fact]
	public void ACoopLevelEndsOnceBothPlayersStandInTheExit()
	{
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		StartLevel("Level1", GameSession.GameMode.Coop, 2);
		LevelExit exit = NewExit();
		// A second collider on the same player, so the exit sees two colliders belonging to one
		// player.
		Collider feet = Local(0).gameObject.AddComponent<SphereCollider>();

		// The first player walks in with both its colliders, then half of it steps back out.
		WalkInto(exit, Local(0));
		exit.SendMessage("OnTriggerEnter", feet);
		exit.SendMessage("OnTriggerExit", feet);
		// Only the first player is in the exit, so play goes on, and its remaining collider must
		// still count it as inside.
		Assert.Equal(GameController.State.Playing, State);
		// The second player's arrival finishes the level only because the first is still counted
		// as inside after its extra collider left.
		WalkInto(exit, Local(1));
		Assert.Equal(GameController.State.Finishing, State);
	}

	[Fact]
	public void FinishingTheLastLevelOfAnEpisodeGoesBackToTheTitleScreen()
	{
		StartLevel("Ending");
		NewExit().SendMessage("OnTriggerEnter", PlayerManager.instance.GetLocalPlayer(0).collider);

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 600));
		// The title screen load is expected to leave no game controller behind.
		Assert.False(GameController.hasInstance);
	}

	/// <summary>
	/// The object is built inactive so that ActorHealth and Enemy start only after the starting
	/// health is set. The box stands on the enemy's position: with centre (0, 1, 0) and height 2 it
	/// spans y 0 to 2.
	/// </summary>
	static Enemy NewEnemy(Vector3 position, float health = 30f)
	{
		var go = new GameObject("Enemy");
		go.SetActive(false);
		go.transform.position = position;
		go.layer = LayerPresets.Monster;
		var box = go.AddComponent<BoxCollider>();
		box.center = Vector3.up;
		box.size = new Vector3(1f, 2f, 1f);
		PrefabFields.Set(go.AddComponent<ActorHealth>(), "_startingHealth", health);
		var enemy = go.AddComponent<Enemy>();
		go.SetActive(true);
		return enemy;
	}

	/// <summary>
	/// The index counts every player in the session, so in a botmatch index 1 and 2 are the bots.
	/// </summary>
	static Player Local(int index) { return PlayerManager.instance.GetLocalPlayer(index); }

	[Fact]
	public void ABotmatchSpawnsTheLocalPlayerAndTheBotsInTheirColours()
	{
		PlayWorld.SpawnPoint(new Vector3(-20f, 0f, 0f));
		PlayWorld.SpawnPoint(new Vector3(20f, 0f, 0f));
		StartLevel("Arena", GameSession.GameMode.Multiplayer, 1, 2);

		// One local player and two bots make three player objects and three score entries.
		Assert.Equal(3, PlayerManager.instance.GetPlayerObjects().Count);
		Player bot = Local(2);
		Assert.True(bot.isBot);
		Assert.False(Local(0).isBot);
		Assert.Equal(PlayerManager.instance.botInfo[2].colours.primaryColour, bot.GetComponentInChildren<SkinnedMeshRenderer>().material.GetColor("_Color"));
		Assert.Equal(3, ScoreController.instance.GetSortedScores().Count);
		Assert.Same(bot.transform, bot.playerInfo.playerObject.transform);
	}

	[Fact]
	public void TheGamepadMovesThePlayerAndItsTriggerFiresTheWeapon()
	{
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		StartLevel("Level1");
		Player player = Local(0);
		Vector3 start = player.transform.position;
		// The enemy stands 20 units straight ahead with 1000 health, so pistol hits lower its
		// health without killing it.
		Enemy enemy = NewEnemy(start + new Vector3(0f, 0f, 20f), 1000f);
		// Full negative travel on the second joystick axis moves the player forward, along +z, and
		// button 5 is held as the fire trigger.
		Input.SetAxis("Joy1 Axis 2", -1f);
		Input.SetKey(KeyCode.Joystick1Button5, true);
		Frames(12);

		Assert.True(player.transform.position.z > start.z + 0.5f);
		// The pistol starts with its maximum of 50 rounds, so any shot fired brings the count
		// below 50.
		Assert.True(player.inventory.GetAmmoCount(_pistol) < 50);
		Assert.True(enemy.health.health < 1000f);
	}

	[Fact]
	public void MovementRunsByTheFixedStepSoAPlayerCoversItsVelocityInASecondOfAnyFrameLength()
	{
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		StartLevel("Level1");
		Player player = Local(0);
		// Gravity is switched off so only forward speed moves the player along z.
		PrefabFields.Set(player.GetComponent<PlayerMovement>(), "_gravityMultiplier", 0f);
		Input.SetAxis("Joy1 Axis 2", -1f);
		// Sixty frames of held stick let the player reach a steady speed before it is sampled.
		Frames(60);
		float speed = player.GetComponent<PlayerMovement>().velocity.z;
		float start = player.transform.position.z;
		// Thirty ordinary frames followed by five long frames of 0.1 s; the check below expects
		// one second of travel over both, so speed must not depend on frame length.
		Frames(30);
		for (int i = 0; i < 5; i++)
		{
			EngineHost.Frame(0.1f);
		}

		// With a speed of, say, 6 units per second the z distance must fall between 5.8 and 6.2.
		Assert.InRange(player.transform.position.z - start, speed - 0.2f, speed + 0.2f);
	}

	[Fact]
	public void PickupsGiveWeaponsAmmoAndHealthUpToTheirCaps()
	{
		StartLevel("Level1");
		Player player = Local(0);
		var weaponPickup = NewPickup(Pickup.RewardType.Weapon, _shotgun);
		var ammoPickup = NewPickup(Pickup.RewardType.Ammo, _shotgun);
		var healthPickup = NewPickup(Pickup.RewardType.Health, null);

		WalkInto(healthPickup, player);
		// The player is at full health, so the health pickup is refused and stays available.
		Assert.True(healthPickup.canPickup);

		WalkInto(weaponPickup, player);
		Assert.True(player.inventory.IsWeaponAvailable(_shotgun));
		// The shotgun is built with a maximum of 20 rounds, and the weapon pickup is expected to
		// fill it to that.
		Assert.Equal(20, player.inventory.GetAmmoCount(_shotgun));
		Frames(30);
		// Thirty frames give the player time to switch to the new weapon.
		Assert.Same(_shotgun.name, player.currentWeapon.name);
		Assert.False(weaponPickup.canPickup);

		// From 15 rounds, the ammo pickup is expected to stop at the cap of 20 instead of adding a
		// full load.
		player.inventory.SetAmmoCount(_shotgun, 15);
		WalkInto(ammoPickup, player);
		Assert.Equal(20, player.inventory.GetAmmoCount(_shotgun));

		// Ten damage from 100 leaves 90, and the health pickup is expected to stop at 100.
		player.actorHealth.InflictDamage(new DamageInfo(10f, Vector3.forward, Vector3.zero, Vector3.zero, null, -1));
		WalkInto(healthPickup, player);
		Assert.Equal(100f, player.actorHealth.health);
		// Three items counted: the weapon, the ammo and the health pickup, but not the refused
		// first touch of the health pickup.
		Assert.Equal(3, ScoreController.instance.GetScore(player.playerInfo).itemsFound);
	}

	Pickup NewPickup(Pickup.RewardType type, Weapon weapon)
	{
		var go = new GameObject("Pickup");
		go.SetActive(false);
		var pickup = go.AddComponent<Pickup>();
		PrefabFields.Set(pickup, "_rewardType", type);
		PrefabFields.Set(pickup, "_rewardedWeapon", weapon);
		PrefabFields.Set(pickup, "_model", PlayWorld.Node(go, "Model"));
		go.SetActive(true);
		Frames(1);
		return pickup;
	}

	/// <summary>
	/// Damage is dealt at the victim's own position and credited to the attacker, which the kill,
	/// frag and mutant tests rely on; a null attacker gives damage with no killer.
	/// </summary>
	static void Hit(Actor victim, float damage, Actor attacker)
	{
		victim.health.InflictDamage(new DamageInfo(damage, Vector3.forward, victim.transform.position, Vector3.zero, attacker, 0));
	}

	[Fact]
	public void ARocketsBlastKillsTheEnemiesAroundItAndScoresTheKillsAsACombo()
	{
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		StartLevel("Level1");
		Player player = Local(0);
		// Two enemies about 2.2 units apart sit in the blast, and a third sits 15 units past the
		// first, outside it.
		Enemy near = NewEnemy(player.transform.position + new Vector3(0f, 0f, 30f));
		Enemy farther = NewEnemy(player.transform.position + new Vector3(2f, 0f, 31f));
		Enemy outside = NewEnemy(player.transform.position + new Vector3(0f, 0f, 45f));
		player.inventory.UnlockWeapon(_launcher);
		player.inventory.SetAmmoCount(_launcher, 5);
		// Index 3 is the launcher, as given to NewWeapon in StartLevel.
		player.playerWeapon.EquipWeapon(player.inventory.GetWeaponFromIndex(3));
		// The trigger is held only until the first rocket appears and then released, so exactly
		// one rocket is fired.
		Input.SetKey(KeyCode.Joystick1Button5, true);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<Projectile>() != null, 10));
		Input.SetKey(KeyCode.Joystick1Button5, false);

		Projectile rocket = Object.FindObjectOfType<Projectile>();
		// One rocket fired from the five rounds given leaves four.
		Assert.Equal(4, player.inventory.GetAmmoCount(_launcher));
		Assert.True(EngineHost.RunUntil(() => rocket.transform.position.z > near.transform.position.z - 1f, 200));
		// The hit is delivered by hand once the rocket is within a unit of the near enemy, so the
		// test does not wait for physics contact.
		rocket.SendMessage("OnTriggerEnter", near.collider);
		Frames(2);

		Assert.True(near.health.isDead && farther.health.isDead);
		Assert.False(outside.health.isDead);
		PlayerScore score = ScoreController.instance.GetScore(player.playerInfo);
		Assert.Equal(2, score.enemiesKilled);
		// Both kills come from the same blast, so the combo and the multi-kill both reach 2.
		Assert.Equal(2, score.maxCombo);
		Assert.Equal(2, score.maxMultiKill);
		// The rocket is destroyed by its hit, and Unity's == reports a destroyed object as null.
		Assert.True(rocket == null);
	}

	[Fact]
	public void ADeadPlayerRestartsTheLevelWhichUndoesWhatHappenedInIt()
	{
		StartLevel("Level1");
		Player player = Local(0);
		Vector3 spawn = player.transform.position;
		Enemy enemy = NewEnemy(new Vector3(40f, 0f, 40f));
		// Killing the enemy, destroying a tracked crate and setting off the exploder are the
		// changes the restart must undo.
		Hit(enemy, 100f, player);
		var crate = new GameObject("Crate");
		ObjectTracker.TrackedDestroy(crate);
		var exploder = new GameObject("Exploder");
		exploder.AddComponent<SphereCollider>();
		PrefabFields.Set(exploder.AddComponent<AutoExploder>(), "_explosionPrefab", EngineHost.NewPrefab("Blast"));
		WalkInto(exploder.transform, player);
		player.transform.position = new Vector3(30f, 0f, 30f);

		// A hit of 130 is more than the player's 100 health, so the player dies.
		Hit(player, 130f, enemy);
		Assert.True(player.actorHealth.isDead);
		Assert.Equal(LayerPresets.Corpse, player.gameObject.layer);
		GameObject gibs = GameObject.Find("Gibs(Clone)");
		Assert.NotNull(gibs);

		// Waits up to 400 frames for the automatic restart to bring the player back.
		Assert.True(EngineHost.RunUntil(() => !player.actorHealth.isDead, 400));
		Frames(2);
		Assert.Equal(100f, player.actorHealth.health);
		Assert.True(Vector3.Distance(spawn, player.transform.position) < 0.5f);
		Assert.Equal(LayerPresets.Player, player.gameObject.layer);
		Assert.False(enemy.health.isDead);
		Assert.True(crate.activeSelf);
		Assert.True(gibs == null);
		Assert.Equal(GameController.State.Playing, State);

		// The player inside the exploder at the restart walks out and back in: it explodes again.
		exploder.SendMessage("OnTriggerExit", player.collider);
		int blasts = Object.FindObjectsOfType<Transform>().Count(t => t.name == "Blast(Clone)");
		WalkInto(exploder.transform, player);
		Frames(1);
		Assert.True(Object.FindObjectsOfType<Transform>().Count(t => t.name == "Blast(Clone)") > blasts);
	}

	[Fact]
	public void ADownedCoopPlayerIsRevivedByTheBuddyOrBleedsOut()
	{
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		StartLevel("Level1", GameSession.GameMode.Coop, 2);
		Player downed = Local(1), buddy = Local(0);

		// A hit of 200 is expected to down a coop player instead of killing it, and further damage
		// while downed does not kill it either.
		Hit(downed, 200f, null);
		Assert.True(downed.actorHealth.isDowned);
		Assert.False(downed.actorHealth.isDead);
		Hit(downed, 10f, null);
		Assert.False(downed.actorHealth.isDead);

		// The buddy faces the downed player close by and holds the revive button.
		downed.transform.position = buddy.transform.position + buddy.transform.forward * 3f;
		Input.SetKey(KeyCode.Joystick1Button0, true);
		// Holding button 0 must start the revive within 10 frames; after 150 more the player is up
		// again with 50 health.
		Assert.True(EngineHost.RunUntil(() => downed.actorHealth.isBeingRevived, 10));
		Frames(150);
		Assert.False(downed.actorHealth.isDowned);
		Assert.Equal(50f, downed.actorHealth.health);

		Hit(downed, 200f, null);
		// A second downing with no revive is expected to end in death within 1000 frames; the
		// buddy is expected to be dead by then too.
		Assert.True(EngineHost.RunUntil(() => downed.actorHealth.isDead, 1000));
		Assert.True(buddy.actorHealth.isDead);
	}

	[Fact]
	public void InMutantModeTheFirstKillerMutatesAndTheRoleGoesToWhoeverKillsTheMutant()
	{
		PlayWorld.SpawnPoint(new Vector3(-20f, 0f, 0f));
		StartLevel("Arena", GameSession.GameMode.Multiplayer, 1, 2, GameSession.MultiplayerMode.Mutant);
		Player human = Local(0), bot1 = Local(1), bot2 = Local(2);

		// A suicide and a kill made while nobody is a mutant both leave the mutant role
		// unassigned.
		Hit(human, 300f, human);
		Hit(bot2, 300f, human);
		Assert.True(GameController.instance.nobodyIsMutant);
		Assert.True(EngineHost.RunUntil(() => !human.actorHealth.isDead && !bot2.actorHealth.isDead, 400));

		// Once both have respawned, the human's kill of bot2 makes the human the mutant, with
		// double damage.
		Hit(bot2, 200f, human);
		Assert.True(human.isMutant);
		Assert.Equal(2f, human.damageMultiplier);
		// The test expects bot1 to survive 200 damage from bot2 while the human is the mutant.
		Hit(bot1, 200f, bot2);
		Assert.False(bot1.actorHealth.isDead);

		// Killing the mutant moves the role to the killer, and a mutant killing itself leaves
		// nobody with the role.
		Hit(human, 300f, bot1);
		Assert.False(human.isMutant);
		Assert.True(bot1.isMutant);

		Hit(bot1, 300f, bot1);
		Assert.True(GameController.instance.nobodyIsMutant);
		Assert.False(bot1.isMutant);
	}

	[Fact]
	public void ReachingTheFragLimitEndsTheMatchAndShowsTheScoreboard()
	{
		PlayWorld.SpawnPoint(new Vector3(-20f, 0f, 0f));
		StartLevel("Arena", GameSession.GameMode.Multiplayer, 1, 2);
		Player human = Local(0), bot1 = Local(1), bot2 = Local(2);

		// Two kills and one suicide are expected to leave 1 frag and 1 death, so the suicide costs
		// the frag from one kill.
		Hit(bot1, 200f, human);
		Hit(human, 200f, human);
		Hit(bot2, 200f, human);
		PlayerScore score = ScoreController.instance.GetScore(human.playerInfo);
		Assert.Equal(1, score.frags);
		Assert.Equal(1, score.deaths);
		Assert.Equal(GameController.State.Playing, State);

		HUD hud = CameraController.instance.playerHUDs[0];
		hud.touchScreenInput.scoreTabPressed = true;
		Frames(1);
		ScoreTable table = hud.GetComponentInChildren<ScoreTable>();
		// Row 1 of each column text is read, below the first line.
		Assert.EndsWith(")1", table.transform.Find("_playerKills").GetComponent<SpriteText>().Text.Split('\n')[1]);
		Assert.EndsWith(human.playerInfo.name, table.transform.Find("_playerNames").GetComponent<SpriteText>().Text.Split('\n')[1]);

		Assert.True(EngineHost.RunUntil(() => !bot1.actorHealth.isDead && !bot2.actorHealth.isDead && !human.actorHealth.isDead, 400));
		// With the frag limit of 3 from StartLevel, the next kill makes 2 frags and play goes on,
		// and the one after makes 3 and ends the match.
		Hit(bot1, 200f, human);
		Assert.Equal(GameController.State.Playing, State);
		Hit(bot2, 200f, human);
		Assert.Equal(GameController.State.Finishing, State);
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.DisplayScores, 10));
		MenuManager menus = MenuManagerFactory.instance.GetMenuManager(0);
		Assert.True(EngineHost.RunUntil(() => menus.currentMenu == menus.scoreMenu, 100));
		// The top row of the score menu is expected to show the winner with 3 frags.
		Assert.Equal("3", menus.scoreMenu.transform.Find("Frags0").GetComponent<SpriteText>().Text);
		Assert.Equal(human.playerInfo.name, menus.scoreMenu.transform.Find("Name0").GetComponent<SpriteText>().Text);
	}

	[Fact]
	public void InAMatchPlayersRespawnFarthestFromTheLivingAndFromOthersLastSpawnPoints()
	{
		StartLevel("Arena", GameSession.GameMode.Multiplayer, 1, 2);
		Player human = Local(0);
		Hit(Local(1), 200f, human);
		Hit(Local(2), 200f, human);
		// With the human at x 19, the spawn at x 20 is one unit from a living player, and the one
		// at x −20 is the farthest.
		human.transform.position = new Vector3(19f, 0f, 0f);
		// These spawn points are added after the level has started, so the list of spawn points is
		// read again.
		PlayWorld.SpawnPoint(new Vector3(-20f, 0f, 0f));
		PlayWorld.SpawnPoint(new Vector3(20f, 0f, 0f));
		LevelManager.instance.FindSpawnPoints();

		var spawns = new System.Collections.Generic.List<Vector3>();
		GameController.instance.RequestSpawnPoint(Local(1).playerInfo, (position, rotation) => spawns.Add(position));
		GameController.instance.RequestSpawnPoint(Local(2).playerInfo, (position, rotation) => spawns.Add(position));

		// The first request gets x −20, the point farthest from the human. The second avoids x
		// −20, just handed out, and x 20, next to the human, leaving the level's own spawn at x
		// 10.
		Assert.Equal(-20f, spawns[0].x, 2);
		Assert.Equal(10f, spawns[1].x, 2);
	}

	[Fact]
	public void TheEndSwitchRaisesTheAlarmThatOpensLockedDoorsAndWakesSpawnersSirensAndTurrets()
	{
		StartLevel("Level1");
		Player player = Local(0);
		var level = new GameObject("Level");
		// The level root stays inactive while its pieces are wired, so their scripts start only
		// after every field is set.
		level.SetActive(false);
		var endSwitch = PlayWorld.Child<EndSwitch>(level, "EndSwitch");
		PrefabFields.Set(endSwitch, "_objectsToDisable", new GameObject[0]);
		PrefabFields.Set(endSwitch, "_renderersToRemoveIllum", new MeshRenderer[0]);
		PrefabFields.Set(endSwitch, "_audioSource", PlayWorld.Child<MultiAudioSource>(level, "Sound"));
		PrefabFields.Set(endSwitch, "_explosionSound", AudioClip.Create("Boom", 4410, 1, 44100, false, false));
		PrefabFields.Set(endSwitch, "_powerDownSound", AudioClip.Create("PowerDown", 4410, 1, 44100, false, false));
		var door = PlayWorld.Child<Door>(level, "LockedDoor");
		PrefabFields.Set(door, "_isLocked", true);
		var spawner = PlayWorld.Child<EnemySpawner>(level, "Spawner");
		GameObject enemyPrefab = EngineHost.NewPrefab("Imp");
		enemyPrefab.AddComponent<ActorHealth>();
		enemyPrefab.AddComponent<Enemy>();
		PrefabFields.Set(spawner, "_enemyPrefab", enemyPrefab);
		PrefabFields.Set(spawner, "_spawnCount", 2);
		var siren = PlayWorld.Child<AlarmSiren>(level, "Siren");
		GameObject lights = PlayWorld.Node(level, "Lights");
		PrefabFields.Set(siren, "_objectsToShow", new[] { lights });
		var turret = PlayWorld.Child<Turret>(level, "Turret");
		PrefabFields.Set(turret, "_model", PlayWorld.Node(level, "TurretModel"));
		PrefabFields.Set(turret, "_gun", turret.transform);
		// The turret sits 5 units ahead of the player and 2 up, close enough to fire at the player
		// once woken.
		turret.transform.position = player.transform.position + new Vector3(0f, 2f, 5f);
		level.SetActive(true);
		Frames(1);
		// The alarm lights must be hidden before the switch is used, so showing them later proves
		// the alarm did it.
		Assert.False(lights.activeSelf);

		WalkInto(endSwitch, player);
		Frames(40);
		Assert.True(LevelManager.instance.isAlarmTriggered);
		Assert.True(door.isOpen && !door.isLocked);
		Assert.True(lights.activeSelf);
		Frames(120);
		Assert.True(player.actorHealth.health < 100f);
		// The spawner's count of 2 makes exactly two Enemy objects.
		Assert.Equal(2, Object.FindObjectsOfType<Enemy>().Length);

		// A restart must undo the alarm: the door is locked and closed again, the lights hidden
		// and the spawned enemies removed.
		GameController.instance.RestartLevel();
		Frames(2);
		Assert.False(LevelManager.instance.isAlarmTriggered);
		Assert.True(door.isLocked && !door.isOpen);
		Assert.False(lights.activeSelf);
		Assert.Empty(Object.FindObjectsOfType<Enemy>());
	}

	[Fact]
	public void ASecretDoorShotOpenCountsItsSecretForTheEndOfLevelStats()
	{
		StartLevel("Level1");
		Player player = Local(0);
		var go = new GameObject("SecretDoor");
		go.SetActive(false);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>();
		var door = go.AddComponent<SecretDoor>();
		var dust = PlayWorld.Child<ParticleSystem>(go, "Dust");
		dust.gameObject.AddComponent<MeshRenderer>();
		PrefabFields.Set(door, "_destroyEffect", dust);
		var area = PlayWorld.Child<TriggerTracker>(go, "SecretArea");
		PrefabFields.Set(door, "_triggerTracker", area);
		go.SetActive(true);
		// The level manager is reset after the door exists so that the door's secret is counted in
		// the total of 1.
		LevelManager.instance.Reset();
		Frames(1);

		// One hit of 25 damage is expected to open the secret door and turn off its collider.
		door.InflictDamage(new DamageInfo(25f, Vector3.forward, go.transform.position, Vector3.zero, player, 0));
		Frames(2);
		Assert.True(door.opened);
		Assert.False(go.collider.enabled);
		WalkInto(area, player);
		// Entering the secret area twice must count the secret once.
		WalkInto(area, player);
		Assert.Equal(1, ScoreController.instance.GetScore(player.playerInfo).secretsFound);

		NewExit().SendMessage("OnTriggerEnter", player.collider);
		MenuManager menus = MenuManagerFactory.instance.GetMenuManager(0);
		Assert.True(EngineHost.RunUntil(() => menus.currentMenu == menus.endOfLevelMenu, 600));
		Assert.Equal("1", menus.endOfLevelMenu.transform.Find("Secrets").GetComponent<SpriteText>().Text);
		// The end-of-level menu shows the secrets found and their total in separate texts, Secrets
		// and SecretsTotal, named by PlayWorld.CountAndTotal.
		Assert.Equal("/1", menus.endOfLevelMenu.transform.Find("SecretsTotal").GetComponent<SpriteText>().Text);
	}
}
