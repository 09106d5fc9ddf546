using UnityEngine;
using Xunit;

public class PlayTests : EngineTest
{
	Weapon _pistol, _shotgun, _chaingun, _launcher;
	GameObject _playerPrefab;

	GameObject StartLevel(string level, GameSession.GameMode mode = GameSession.GameMode.SinglePlayer)
	{
		PlayWorld.Framework();
		GameSession.instance.gameMode = mode;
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
}
