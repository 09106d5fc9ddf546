/*
 * When its pooled object is spawned, spawns each listed prefab through ObjectPool at the same
 * position and rotation.
 */
using UnityEngine;

public class InstantiateOnInstantiate : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _objectsToInstantiate;

    void OnPoolInstantiate()
    {
        for (int i = 0; i < this._objectsToInstantiate.Length; ++i)
        {
            ObjectPool.Instantiate(this._objectsToInstantiate[i], this.transform.position, this.transform.rotation);
        }
    }
}
