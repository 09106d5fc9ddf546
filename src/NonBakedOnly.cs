/*
 * Removes its game object at start whenever the scene has any lightmaps.
 */
using UnityEngine;

public class NonBakedOnly : MonoBehaviour
{
    private void Start()
    {
        if (LightmapSettings.lightmaps.Length > 0)
        {
            Destroy(gameObject);
        }
    }
}
