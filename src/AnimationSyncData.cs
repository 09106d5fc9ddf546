using UnityEngine;

// Information stored for an individual animations syncronisation with another node

internal class AnimationSyncData
{
    /// <summary>
    /// Both speed fields default to 1, so playback runs at normal speed until they are set.
    /// </summary>
    public AnimationState m_state;
    public AT_Animation node;
    public float m_desiredSpeedFactor = 1.0f;       // Used for being synced with another animation - the desired speed to play the animation
    public float m_normalisedSpeed = 1.0f;          // The speed to play the animation at purely based on normalisation
}
