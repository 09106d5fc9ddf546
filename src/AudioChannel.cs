/*
 * Serializable record grouping an AudioSource with a volume and paused flag.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioChannel
{
    public AudioSource m_source;
    public float m_volume;
    public bool m_paused;
}
