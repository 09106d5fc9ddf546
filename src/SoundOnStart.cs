/*
 * When Start runs, plays clip through TastySoundManager at this object's position with volume.
 */
using UnityEngine;

public class SoundOnStart : MonoBehaviour {

	public AudioClip clip;
	public float volume = 1f;

	// Use this for initialization
	void Start () {
		TastySoundManager.instance.PlaySoundAt(this.clip, this.transform.position, this.volume, 1f, false);
	}
}
