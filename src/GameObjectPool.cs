using UnityEngine;

/// <summary>
/// A pool of a prefab that carries PooledObject. Pooled copies wait inactive under the pool's
/// root; they hear OnPoolInstantiate when handed out and OnPoolDestroy when given back (their
/// children too when the prefab's PooledObject asks for it).
/// </summary>
public class GameObjectPool : GenericObjectPool<GameObject>
{
	public GameObjectPool(GameObject prefab, int numPoolItems)
		: base(prefab, numPoolItems)
	{
	}

	protected override GameObject CreateItem(int index)
	{
		GameObject item = base.CreateItem(index);
		item.GetComponent<PooledObject>().pool = this;
		item.transform.parent = _poolRoot;
		item.SetActive(false);
		return item;
	}

	public override GameObject Instantiate(Vector3 position, Quaternion rotation)
	{
		GameObject item = base.Instantiate(position, rotation);
		item.transform.parent = null;
		item.transform.position = position;
		item.transform.rotation = rotation;
		item.SetActive(true);
		Send(item, "OnPoolInstantiate");
		return item;
	}

	public override void Destroy(GameObject item)
	{
		Send(item, "OnPoolDestroy");
		item.SetActive(false);
		if (_poolRoot != null)
		{
			item.transform.parent = _poolRoot;
		}
		base.Destroy(item);
	}

	private static void Send(GameObject item, string message)
	{
		if (item.GetComponent<PooledObject>().broadcastPoolMessagesToChildren)
		{
			item.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			item.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}
