/*
 * Serialized list that pairs target TilemapBehaviour components with TMXImporterRules assets.
 */
using UnityEngine;

public class TMXImportConfig : MonoBehaviour
{
	[System.Serializable]
	public class ConfigItem {
		public TilemapBehaviour target;
		public TMXImporterRules rules;
	}
	
	public ConfigItem[] configItems;
}
