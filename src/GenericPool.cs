using UnityEngine;

public class GenericPool<T> : GenericObjectPool<T> where T : MonoBehaviour
{
    /// <summary>
    /// Private, so pools are only made through CreatePool.
    /// </summary>
    private GenericPool(
        T prefab,
        int numPoolItems = 10)
        : base(prefab, numPoolItems)
    {
    }

    protected override T CreateItem(int index)
    {
        T item = base.CreateItem(index);

        // Newly-created objects can't be pooled without a parent, since we can't specify a position
        item.transform.parent = this._poolRoot;
        // Items start inactive and stay that way while pooled; Instantiate activates them.
        item.gameObject.SetActive(false);

        return item;
    }

    public override T Instantiate(
        Vector3 position,
        Quaternion rotation)
    {
        T item = base.Instantiate(position, rotation);
        // Updating the position and rotation externally is done to alleviate PooledObject's need to manage
        // transform-related functionality.
        item.transform.position = position;
        item.transform.rotation = rotation;
        item.gameObject.SetActive(true);
        // Sent after the object is placed and activated, so handlers see its final pose. Objects
        // without a handler are fine.
        item.SendMessage("OnPoolInstantiate", SendMessageOptions.DontRequireReceiver);
        // Object cannot be a child since we can't specify a position -- this is done after sending the instantiate
        // message so that objects instantiated on instantiate know to parent themselves correctly.
        item.transform.parent = null;

        return item;
    }

    // Put back in pool
    public override void Destroy(T item)
    {
        // Sent while the object is still active and parented where it was used, before it goes
        // back to the pool.
        item.SendMessage("OnPoolDestroy", SendMessageOptions.DontRequireReceiver);
        // Pooled objects by default are disabled and childed
        item.gameObject.SetActive(false);
        if (this._poolRoot != null)
        {
            item.transform.parent = this._poolRoot;
        }
        base.Destroy(item);
    }

    /// <summary>
    /// Allocation of the pool's items is left to the base constructor.
    /// </summary>
    public static GenericPool<T> CreatePool(
        T prefab,
        int numPoolItems = 10)
    {
        var pool = new GenericPool<T>(prefab, numPoolItems);
        return pool;
    }
}
