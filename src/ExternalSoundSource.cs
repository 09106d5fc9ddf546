/*
 * Registers this object's audio source with TastySoundManager on Start, and deregisters it on
 * destroy if the manager still exists.
 */
using UnityEngine;

public class ExternalSoundSource : MonoBehaviour
{
	void Start ()
	{
		TastySoundManager.instance.RegisterExternalSource(audio);
	}
	
	public virtual void OnDestroy()
	{
		if( TastySoundManager.hasInstance )
		{
			TastySoundManager.instance.DeregisterExternalSource(audio);
		}
	}
}
