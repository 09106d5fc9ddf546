using UnityEngine;

/// <summary>
/// MonoBehaviour that handles certain systems that are always supposed
/// to be running (thus, not initialized per game/scene).
/// Make sure to have this be the first scene that loads at all times.
/// </summary>
public class FrameworkObject : SingletonBehaviour<FrameworkObject>
{
    private const int maxQueueCounter = 5;
    private int queueCounter = 0;

    protected static bool purgeQueued = false;

    /// <summary>
    /// A second copy, for example from loading the first scene again, removes itself at once and
    /// returns before base.Awake, so the existing instance stays.
    /// </summary>
    public override void Awake()
    {
        if(hasInstance)
        {
            DestroyImmediate(gameObject);
            return;
        }

        base.Awake();

        // don't destroy this framework object on scene loads.
        // It contains methods for dealing with certain events in the SDK
        // that may occur, likely when there is no scene to 'catch'
        // those events (such as a timeout).
        DontDestroyOnLoad(gameObject);

        // force framerate, (some stupid android devices have broken vsync)
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Marks a purge for the next PurgeIfQueued. Every fifth queued request (maxQueueCounter)
    /// purges right away instead; without an instance no count is kept, so it only waits.
    /// </summary>
    public static void QueueMemoryPurge()
    {
        DebugUtils.LogWarning("Memory Purge Queued");
        purgeQueued = true;

        if(hasInstance)
        {
            _instance.queueCounter++;

            if(_instance.queueCounter >= maxQueueCounter)
            {
                FrameworkObject.PurgeUnusedAssets();
            }
        }
    }

    public static void PurgeIfQueued()
    {
        if(purgeQueued)
        {
            PurgeUnusedAssets();
        }
    }

    /// <summary>
    /// Clears the queued flag and resets the counter, so a direct call also cancels a pending
    /// purge.
    /// </summary>
    public static void PurgeUnusedAssets()
    {
        DebugUtils.Log("Unloading unused assets...");
        Resources.UnloadUnusedAssets();

        System.GC.Collect();

        purgeQueued = false;
        if(hasInstance)
        {
            _instance.queueCounter = 0;
        }
    }

    /// <summary>
    /// The message is ignored; this behaves like the static overload.
    /// </summary>
    public void PurgeUnusedAssets(string message)
    {
        PurgeUnusedAssets();
    }

    public void QueueMemoryPurge(string message)
    {
        QueueMemoryPurge();
    }
}
