using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instantiate through pools: a prefab carrying PooledObject gets one pool of initPoolSize
/// copies, made on first use; any other prefab is instantiated as usual.
/// </summary>
public static class ObjectPool
{
	private static readonly Dictionary<GameObject, GameObjectPool> _pools = new Dictionary<GameObject, GameObjectPool>();

	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		PooledObject pooled = prefab.GetComponent<PooledObject>();
		if (pooled == null)
		{
			return (GameObject)Object.Instantiate(prefab, position, rotation);
		}
		GameObjectPool pool;
		if (!_pools.TryGetValue(prefab, out pool))
		{
			pool = new GameObjectPool(prefab, pooled.initPoolSize);
			_pools.Add(prefab, pool);
		}
		return pool.Instantiate(position, rotation);
	}
}
