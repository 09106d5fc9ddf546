using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BotTests : EngineTest
{
	[Fact]
	public void ABotSpawnedForABotmatchWalksTheNodeMapToTheEndSwitch()
	{
		BotArena.Level(1, new Vector3(1f, 0f, 0f));
		BotArena.NodeMap(new Vector3(1f, 0f, 0f), new Vector3(7f, 0f, 0f), new Vector3(13f, 0f, 0f), new Vector3(13f, 0f, 6f), new Vector3(13f, 0f, 12f));
		new GameObject("EndSwitch").AddComponent<EndSwitch>().transform.position = new Vector3(13f, 0f, 12f);
		Player bot = BotArena.SpawnBots()[0];

		Assert.True(bot.isBot);
		Assert.True(BotArena.RunUntil(() => Vector3.Distance(bot.transform.position, new Vector3(13f, 0f, 12f)) < 1.5f, 300));
		Assert.Equal(PlayerBot.State.Pathing, bot.GetComponent<PlayerBot>().stateMachine.state);
	}

	[Fact]
	public void WithNoPathABotWandersFromNodeToNode()
	{
		BotArena.Level(1, new Vector3(0f, 0f, 0f));
		BotArena.NodeMap(new Vector3(0f, 0f, 0f), new Vector3(6f, 0f, 0f), new Vector3(6f, 0f, 6f), new Vector3(0f, 0f, 6f));
		Player bot = BotArena.SpawnBots()[0];
		var visited = new HashSet<int>();

		BotArena.RunUntil(() => { AINode node = AINodeMap.instance.GetClosestNode(bot.transform.position); if (Vector3.Distance(node.position, bot.transform.position) < 1.5f) visited.Add(node.index); return visited.Count == 4; }, 600);

		Assert.Equal(4, visited.Count);
		Assert.Equal(PlayerBot.State.Wandering, bot.GetComponent<PlayerBot>().stateMachine.state);
	}
}
