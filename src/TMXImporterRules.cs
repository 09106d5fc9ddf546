/*
 * Chooses tile prefabs for a map cell from neighbour-pattern rules. GetMatchingTiles calls
 * GetMatchingRule, which orders rules by descending priority and tries each one in up to four
 * quarter-turn orientations. Rule.IsMatching turns each requirement's offset and reads tile names
 * at that neighbour through the MapFunction callback, and each requirement must find one of its
 * required names there. The first matching rule supplies its prefabs and a rotation in degrees;
 * with no match, the result is an empty array and a rotation of 0.
 */
using UnityEngine;

public class TMXImporterRules : ScriptableObject
{
	[System.Serializable()]
	public class Rule{
		
		const string DEF_RULE_NAME = "Rule";
		public enum RotationType{
			NoRotation,		// 1
			RotateAll,		// 4
			RotateTwice,	// 2
			RotateAndFlip,  // 4
			RotateRuleOnly, // 4, But does not rotate the object it spawns
		}
		
		public string ruleName = DEF_RULE_NAME;
		public RotationType rotationRule;
		public int priority = 0;
		public Requirement[] requirements;
		public GameObject[] tilePrefabs;
		
		/// <summary>
		/// Rotates an offset by direction quarter turns: with direction 1, offset (1,0) becomes
		/// (0,-1). Any value outside 0 to 3 leaves the offset unchanged.
		/// </summary>
		private void TransformOffset(int x, int y, out int outX, out int outY, int direction){
			switch(direction){
			case 0:
				outX = x;
				outY = y;
				break;
			case 1:
				outX = y;
				outY = -x;
				break;
			case 2:
				outX = -x;
				outY = -y;
				break;
			case 3:
				outX = -y;
				outY = x;
				break;
			// Bad entry
			default:
				outX = x;
				outY = y;
				break;
			}
		}
		
		// Returns true if the rule is matching at the coord given
		public bool IsMatching(MapFunction fn, int x, int y, int rotation, bool placeOnEdges, bool flip){
			for(int i = 0; i < requirements.Length; ++i){
				Requirement currReq = requirements[i];
				int outX, outY;
				TransformOffset(currReq.offsetX, currReq.offsetY, out outX, out outY, rotation);
				// For whatever reason, flipping does not treat x differently as y
				// Therefore we invert whichever one is currently selected, making an assumption
				// that the rotation rule is in fact implemented correctly
				if(flip){
					if(rotation == 2)
						outX = -outX;
					else
						outY = -outY;
				}
				
				bool found = false;
				Vector2 checkCoord;
				// With placeOnEdges, offsets count in half cells. For x=2 and outX=1 the check is
				// 2+0.5+0.5=3, while a zero offset gives 2.5, which Mathf.RoundToInt rounds to the
				// even value 2.
				if(placeOnEdges)
					checkCoord = new Vector2(x + (0.5f * outX) + 0.5f,
					                y + (0.5f * outY) + 0.5f);
				else
					checkCoord = new Vector2(x + outX,
					                y + outY);
				
				string[] res = fn(Mathf.RoundToInt(checkCoord.x), Mathf.RoundToInt(checkCoord.y));
				// A requirement holds if any required name appears among the returned names, so an
				// empty requiredTiles list always fails that requirement.
				foreach(string reqTile in currReq.requiredTiles){
					foreach(string currTile in res){
						if(reqTile == currTile){
							found = true;
							break;
						}
					}
				}
				
				if(!found)
					return false;
			}
			
			return true;
		}
	}
	
	[System.Serializable]
	public class Requirement
	{
		public int offsetX;
		public int offsetY;
		
		public int[] requiredTileValues;
		public string[] requiredTiles;
	}
	
	public delegate string[] MapFunction(int x, int y);
	
	public Rule[] rules;
	
	public int scaleMultiplier = 1;
	public bool placeOnEdges = true;
	
	
	// Returns the highest-priority rule matching at the coord given
	private Rule GetMatchingRule(MapFunction fn, int x, int y, out float rotation){
		rotation = 0.0f;
		// Sort the rules based on priority
		System.Array.Sort(rules, delegate(Rule i, Rule j) { return j.priority.CompareTo(i.priority); });
		
		// Rules are now highest priority first. Array.Sort reorders the rules array itself on
		// every call and is unstable, so rules of equal priority have no fixed order.
		for(int i = 0; i < rules.Length; ++i){
			Rule currRule = rules[i];
			
			int directionCount = 1;
			switch(currRule.rotationRule){
			case Rule.RotationType.NoRotation:
				directionCount = 1;
				break;
			case Rule.RotationType.RotateAll:
			case Rule.RotationType.RotateAndFlip:
			case Rule.RotationType.RotateRuleOnly:
				directionCount = 4;
				break;
			case Rule.RotationType.RotateTwice:
				directionCount = 2;
				break;
			default:
				break;
			}
			
			for(int j = 0; j < directionCount; ++j){
				bool flip = false;
				// RotateAndFlip tries directions 0 and 1 unflipped, then directions 2 and 3
				// flipped.
				if(currRule.rotationRule == Rule.RotationType.RotateAndFlip && j >= 2)
					flip = true;
				
				if(currRule.IsMatching(fn, x, y, j, placeOnEdges, flip)){
					// Example: a match at j=3 reports 270 degrees, except for RotateRuleOnly,
					// which reports 0.
					if(currRule.rotationRule != Rule.RotationType.RotateRuleOnly)
						rotation = j * 90.0f;
					else
						rotation = 0.0f;
					return currRule;
				}
			}
		}
		
		return null;
	}
	
	public GameObject[] GetMatchingTiles(MapFunction fn, int x, int y, out float rotation){
		Rule rule = GetMatchingRule(fn, x, y, out rotation);
		
		if(rule != null)
			return rule.tilePrefabs;
		return new GameObject[]{};
	}
	

}
