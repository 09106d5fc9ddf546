/*
 * Destroys its own game object through ObjectTracker once every collected particle system has
 * stopped playing, checking each frame. Start gathers the systems and Update polls them; OnDisable
 * destroys the object early if it is disabled before they finish.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoDestroyParticles : MonoBehaviour
{
    [SerializeField] private bool _useLightProbes;

    private List<ParticleSystem> _systems;

    /// <summary>
    /// Set before each destroy request so the destroy is asked for at most once, even though
    /// destroying the object also runs OnDisable.
    /// </summary>
    private bool _systemsHaveFinished;

    private void Start()
    {
        if (_useLightProbes && renderer != null)
        {
            renderer.useLightProbes = true;
        }

        _systems = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());
        if (particleSystem != null) { _systems.Add(particleSystem); }
    }

    private void Update()
    {
        foreach (var system in _systems)
        {
            if (system.isPlaying)
            {
                return;
            }
        }

        _systemsHaveFinished = true;
        ObjectTracker.TrackedDestroy(gameObject);
    }

    private void OnDisable()
    {
        if (!_systemsHaveFinished && ObjectTracker.hasInstance && Application.isPlaying)
        {
            _systemsHaveFinished = true;
            ObjectTracker.TrackedDestroy(gameObject);
        }
    }
}
