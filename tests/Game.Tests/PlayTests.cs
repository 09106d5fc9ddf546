using UnityEngine;
using Xunit;

public class PlayTests : EngineTest
{
	Weapon _pistol, _shotgun, _chaingun, _launcher;
	GameObject _playerPrefab;

	GameObject StartLevel(string level, GameSession.GameMode mode = GameSession.GameMode.SinglePlayer, int players = 1, int bots = 0)
	{
		PlayWorld.Framework();
		GameSession.instance.SetupSessionForMultiplayer(mode, GameSession.MultiplayerMode.Deathmatch, GameSession.Connectivity.Offline, players, bots, 3);
		GameSession.instance.difficulty = GameSession.Difficulty.Medium;
		SaveGameManager.instance.SelectSlot(mode == GameSession.GameMode.Coop, 0);
		Application.LoadLevel(level);
		Frames(1);
		_pistol = PlayWorld.NewWeapon("Pistol", 0, 10f, 50);
		_shotgun = PlayWorld.NewWeapon("Shotgun", 1, 40f, 20);
		_chaingun = PlayWorld.NewWeapon("Chaingun", 2, 10f, 200);
		_launcher = PlayWorld.NewWeapon("Launcher", 3, 100f, 10, Weapon.WeaponType.Projectile);
		_playerPrefab = PlayWorld.PlayerPrefab(_pistol, _shotgun, _chaingun, _launcher);
		GameObject common = PlayWorld.Level(_playerPrefab);
		EngineHost.RunUntil(() => GameController.instance.stateMachine.state == GameController.State.Playing, 30);
		return common;
	}

	static LevelExit NewExit()
	{
		var exit = new GameObject("Exit");
		exit.AddComponent<BoxCollider>().isTrigger = true;
		return exit.AddComponent<LevelExit>();
	}

	static GameController.State State { get { return GameController.instance.stateMachine.state; } }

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
		Assert.Equal(new Vector3(10.001f, 0f, 10.001f), player.transform.position);

		WalkInto(exit, player);
		Assert.Equal(GameController.State.Finishing, State);
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.DisplayScores, 400));
		MenuManager menus = MenuManagerFactory.instance.GetMenuManager(0);
		Assert.True(EngineHost.RunUntil(() => menus.currentMenu == menus.endOfLevelMenu, 100));

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Level2", 100));
		PlayWorld.SpawnPoint(new Vector3(-5f, 0f, 0f));
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.Starting, 10));
		Frames(5);
		Assert.Same(player, PlayerManager.instance.GetLocalPlayer(0));
		Assert.True(Vector3.Distance(new Vector3(5f, 0f, 10f), player.transform.position) < 0.02f);
		Assert.Equal("Level2", SaveGameManager.instance.currentSave.currentLevel);

		menus.endOfLevelController.transform.Find("Continue").GetComponent<UIButton>().Tap();
		Assert.True(EngineHost.RunUntil(() => State == GameController.State.Playing, 30));
	}

	[Fact]
	public void FinishingTheLastLevelOfAnEpisodeGoesBackToTheTitleScreen()
	{
		StartLevel("Ending");
		NewExit().SendMessage("OnTriggerEnter", PlayerManager.instance.GetLocalPlayer(0).collider);

		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MainMenu", 600));
		Assert.False(GameController.hasInstance);
	}

	static Enemy NewEnemy(Vector3 position, float health = 30f)
	{
		var go = new GameObject("Enemy");
		go.SetActive(false);
		go.transform.position = position;
		go.AddComponent<BoxCollider>();
		PlayWorld.Set(go.AddComponent<ActorHealth>(), "_startingHealth", health);
		var enemy = go.AddComponent<Enemy>();
		go.SetActive(true);
		return enemy;
	}

	static Player Local(int index) { return PlayerManager.instance.GetLocalPlayer(index); }

	[Fact]
	public void ABotmatchSpawnsTheLocalPlayerAndTheBotsInTheirColours()
	{
		PlayWorld.SpawnPoint(new Vector3(-20f, 0f, 0f));
		PlayWorld.SpawnPoint(new Vector3(20f, 0f, 0f));
		StartLevel("Arena", GameSession.GameMode.Multiplayer, 1, 2);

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
		StartLevel("Level1");
		Player player = Local(0);
		Vector3 start = player.transform.position;
		Input.SetJoystickNames("Controller (Xbox 360 For Windows)");
		Input.SetAxis("Joy1 Axis 2", -1f);
		Input.SetKey(KeyCode.Joystick1Button5, true);
		Frames(10);

		Assert.True(player.transform.position.z > start.z + 0.5f);
		Assert.True(player.inventory.GetAmmoCount(_pistol) < 50);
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
		Assert.True(healthPickup.canPickup);

		WalkInto(weaponPickup, player);
		Assert.True(player.inventory.IsWeaponAvailable(_shotgun));
		Assert.Equal(20, player.inventory.GetAmmoCount(_shotgun));
		Frames(30);
		Assert.Same(_shotgun.name, player.currentWeapon.name);
		Assert.False(weaponPickup.canPickup);

		player.inventory.SetAmmoCount(_shotgun, 15);
		WalkInto(ammoPickup, player);
		Assert.Equal(20, player.inventory.GetAmmoCount(_shotgun));

		player.actorHealth.InflictDamage(new DamageInfo(10f, Vector3.forward, Vector3.zero, Vector3.zero, null, -1));
		WalkInto(healthPickup, player);
		Assert.Equal(100f, player.actorHealth.health);
		Assert.Equal(3, ScoreController.instance.GetScore(player.playerInfo).itemsFound);
	}

	Pickup NewPickup(Pickup.RewardType type, Weapon weapon)
	{
		var go = new GameObject("Pickup");
		go.SetActive(false);
		var pickup = go.AddComponent<Pickup>();
		PlayWorld.Set(pickup, "_rewardType", type);
		PlayWorld.Set(pickup, "_rewardedWeapon", weapon);
		PlayWorld.Set(pickup, "_model", PlayWorld.Node(go, "Model"));
		go.SetActive(true);
		Frames(1);
		return pickup;
	}
}
