/*
 * Holds inspector-editable tilemap settings: tile objects, a prefab palette, grid size in tiles,
 * tile dimensions and a renderer toggle.
 */
using UnityEngine;

[AddComponentMenu("Tasty Tiler/Tilemap")]
public class TilemapBehaviour : MonoBehaviour
{
	public GameObject[] _tiles;
	public GameObject[] _prefabPalette; 
		
	public int _width = 10;
	public int _length = 10;
	public float _tileWidth = 1.0f;
	public float _tileLength = 1.0f;
		
	public bool _renderersEnabled = true;
}
