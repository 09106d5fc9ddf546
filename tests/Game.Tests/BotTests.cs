/*
 * Tests bot behaviour and AI node paths on levels built by BotArena. Each test sets up a level
 * with a number of bots and a spawn point, adds a node map and sometimes an end switch, spawns the
 * bots, then steps frames with BotArena.RunUntil up to a limit and checks where a bot is or which
 * state its PlayerBot state machine is in. One test builds a secret door and queries AINodePath
 * directly. RunUntil keeps every character controller on the floor, so the bots move only in x and
 * z.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BotTests : EngineTest
{
	[Fact]
	public void ABotSpawnedForABotmatchWalksTheNodeMapToTheEndSwitch()
	{
		BotArena.Level(1, new Vector3(1f, 0f, 0f));
		// Nodes lie 6 units apart in an L shape, and the end switch stands on the last node.
		BotArena.NodeMap(new Vector3(1f, 0f, 0f), new Vector3(7f, 0f, 0f), new Vector3(13f, 0f, 0f), new Vector3(13f, 0f, 6f), new Vector3(13f, 0f, 12f));
		new GameObject("EndSwitch").AddComponent<EndSwitch>().transform.position = new Vector3(13f, 0f, 12f);
		Player bot = BotArena.SpawnBots()[0];

		Assert.True(bot.isBot);
		// The bot must come within 1.5 units of the end switch in 300 frames and still be Pathing
		// when it gets there.
		Assert.True(BotArena.RunUntil(() => Vector3.Distance(bot.transform.position, new Vector3(13f, 0f, 12f)) < 1.5f, 300));
		Assert.Equal(PlayerBot.State.Pathing, bot.GetComponent<PlayerBot>().stateMachine.state);
	}

	[Fact]
	public void WithNoPathABotWandersFromNodeToNode()
	{
		BotArena.Level(1, new Vector3(0f, 0f, 0f));
		// Four nodes form a 6-unit square and there is no end switch, so the bot has no path to
		// follow.
		BotArena.NodeMap(new Vector3(0f, 0f, 0f), new Vector3(6f, 0f, 0f), new Vector3(6f, 0f, 6f), new Vector3(0f, 0f, 6f));
		Player bot = BotArena.SpawnBots()[0];
		var visited = new HashSet<int>();

		// A node counts as visited when it is the closest node to the bot and the bot is within
		// 1.5 units of it; the run stops once all four indexes have been seen.
		BotArena.RunUntil(() => { AINode node = AINodeMap.instance.GetClosestNode(bot.transform.position); if (Vector3.Distance(node.position, bot.transform.position) < 1.5f) visited.Add(node.index); return visited.Count == 4; }, 600);

		Assert.Equal(4, visited.Count);
		Assert.Equal(PlayerBot.State.Wandering, bot.GetComponent<PlayerBot>().stateMachine.state);
	}

	[Fact]
	public void ABotWhosePathLeadsNowhereFallsBackToWandering()
	{
		BotArena.Level(1, new Vector3(0f, 0f, 0f));
		// The end switch's node lies 24 units past the second node, far beyond the 6-unit spacing
		// the other tests walk.
		BotArena.NodeMap(new Vector3(0f, 0f, 0f), new Vector3(6f, 0f, 0f), new Vector3(30f, 0f, 0f));
		new GameObject("EndSwitch").AddComponent<EndSwitch>().transform.position = new Vector3(30f, 0f, 0f);
		PlayerBot bot = BotArena.SpawnBots()[0].GetComponent<PlayerBot>();

		Assert.True(BotArena.RunUntil(() => bot.stateMachine.state == PlayerBot.State.Wandering, 150));
	}

	[Fact]
	public void ABotOnNodesTooFarApartToWalkFallsBackToWandering()
	{
		BotArena.Level(1, new Vector3(0f, 0f, 0f));
		// These nodes are 7 units apart, where the walkable maps in the other tests use 6, and
		// that gap is enough to send the bot back to wandering within 150 frames.
		BotArena.NodeMap(new Vector3(0f, 0f, 0f), new Vector3(7f, 0f, 0f), new Vector3(14f, 0f, 0f), new Vector3(21f, 0f, 0f));
		new GameObject("EndSwitch").AddComponent<EndSwitch>().transform.position = new Vector3(21f, 0f, 0f);
		PlayerBot bot = BotArena.SpawnBots()[0].GetComponent<PlayerBot>();

		Assert.True(BotArena.RunUntil(() => bot.stateMachine.state == PlayerBot.State.Wandering, 150));
	}

	[Fact]
	public void PathsGoAroundTheNodeBehindASecretDoorUntilItIsShotOpen()
	{
		// Five nodes form a U around (6,0,0); the secret node sits there, between node 0 and node
		// 4, with the door at (3,0,0) between node 0 and the secret node.
		AINodeMap map = BotArena.NodeMap(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 6f), new Vector3(6f, 0f, 6f), new Vector3(12f, 0f, 6f), new Vector3(12f, 0f, 0f));
		var behindDoor = new GameObject("Secret node").AddComponent<CustomAINode>();
		behindDoor.transform.position = new Vector3(6f, 0f, 0f);
		var door = new GameObject("Secret door");
		door.layer = LayerPresets.Door;
		door.transform.position = new Vector3(3f, 0f, 0f);
		door.AddComponent<MeshRenderer>();
		door.AddComponent<BoxCollider>();
		var effect = new GameObject("Dust");
		effect.AddComponent<MeshRenderer>();
		var secretDoor = door.AddComponent<SecretDoor>();
		PrefabFields.Set(secretDoor, "_customAINode", behindDoor);
		PrefabFields.Set(secretDoor, "_destroyEffect", effect.AddComponent<ParticleSystem>());
		PrefabFields.Set(secretDoor, "_triggerTracker", door.AddComponent<TriggerTracker>());
		AINode start = map.GetNode(0);
		var path = new AINodePath(map.GetNode(4), false);
		// The path built with true goes through the secret node while the door stands; the one
		// built with false goes around by node 1.
		var entrancePath = new AINodePath(map.GetNode(4), true);
		EngineHost.Frame();

		Assert.Equal(map.GetNode(1), path.GetNextNode(start));
		Assert.Equal(behindDoor.aiNode, entrancePath.GetNextNode(start));

		// After the door takes damage and two frames pass, the false path also runs through the
		// secret node and from there straight to node 4.
		secretDoor.InflictDamage(new DamageInfo(20f, Vector3.forward, Vector3.zero, Vector3.zero, null, -1));
		Frames(2);

		Assert.Equal(behindDoor.aiNode, path.GetNextNode(start));
		Assert.Equal(map.GetNode(4), path.GetNextNode(behindDoor.aiNode));
	}

	[Fact]
	public void ABotThatSeesAnotherPlayerAimsAndShootsIt()
	{
		BotArena.Level(2, new Vector3(0f, 0f, 0f));
		BotArena.NodeMap(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 6f), new Vector3(0f, 0f, 12f));
		Player[] bots = BotArena.SpawnBots();
		bots[1].transform.position = new Vector3(0f, 0f, 12f);
		// The second bot is moved to the far node and its bot turned off, so it stands still as a
		// target in the first bot's line along z.
		bots[1].GetComponent<PlayerBot>().enabled = false;
		float health = bots[1].actorHealth.health;

		// Only a fall in the target's health proves a shot landed within 300 frames, and the
		// shooter must be Attacking at that moment.
		Assert.True(BotArena.RunUntil(() => bots[1].actorHealth.health < health, 300));
		Assert.Equal(PlayerBot.State.Attacking, bots[0].GetComponent<PlayerBot>().stateMachine.state);
	}
}
