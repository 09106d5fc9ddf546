using UnityEngine;
using Xunit;

public class TileRuleTests : EngineTest
{
	static TMXImporterRules.Rule Rule(int priority, TMXImporterRules.Rule.RotationType rotation, int offsetX, string tile, GameObject prefab)
	{
		return new TMXImporterRules.Rule
		{
			priority = priority,
			rotationRule = rotation,
			requirements = new[] { new TMXImporterRules.Requirement { offsetX = offsetX, requiredTiles = new[] { tile } } },
			tilePrefabs = new[] { prefab }
		};
	}

	[Fact]
	public void TheHighestPriorityMatchingRuleGivesItsPrefabsAndRotation()
	{
		var floor = EngineHost.NewPrefab("Floor");
		var wall = EngineHost.NewPrefab("Wall");
		var rules = ScriptableObject.CreateInstance<TMXImporterRules>();
		rules.placeOnEdges = false;
		rules.rules = new[]
		{
			Rule(0, TMXImporterRules.Rule.RotationType.NoRotation, 0, "floor", floor),
			Rule(5, TMXImporterRules.Rule.RotationType.RotateAll, 1, "wall", wall),
		};
		// A wall lies below (3,4): the wall rule matches only once turned a quarter.
		TMXImporterRules.MapFunction map = (x, y) => x == 3 && y == 3 ? new[] { "wall" } : new[] { "floor" };

		float rotation;
		Assert.Equal(new[] { wall }, rules.GetMatchingTiles(map, 3, 4, out rotation));
		// The match came from the rule turned a quarter, so the rotation is 90 degrees.
		Assert.Equal(90f, rotation);

		// Here no wall is near, so the priority 0 floor rule matches unrotated.
		Assert.Equal(new[] { floor }, rules.GetMatchingTiles(map, 7, 7, out rotation));
		Assert.Equal(0f, rotation);
		// A map with no tiles matches no rule and gives an empty list.
		Assert.Empty(rules.GetMatchingTiles((x, y) => new string[0], 0, 0, out rotation));
	}
}
