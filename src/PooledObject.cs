/*
 * Returns its GameObject to the assigned pool, or destroys it outright when no pool is set.
 */
using UnityEngine;

public class PooledObject : MonoBehaviour
{
    public bool broadcastPoolMessagesToChildren;
    public GameObjectPool pool;
    public int initPoolSize = 10;

    public void Destroy()
    {
        if (this.pool != null)
        {
            this.pool.Destroy(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
