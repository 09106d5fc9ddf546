/*
 * Registers with MultiAudioManager in Start and unregisters on destroy, each only if a manager
 * exists. Awake appends a random integer from -100 to 99 to the object's name.
 */
using UnityEngine;

public class MultiAudioListener : MonoBehaviour
{
	private void Awake()
	{
		base.gameObject.name += Random.Range(-100, 100);
	}
	
	private void Start()
	{
		if (MultiAudioManager.hasInstance)
		{
			MultiAudioManager.instance.RegisterListener(this);
		}
	}
	
	private void OnDestroy()
	{
		if (MultiAudioManager.hasInstance)
		{
			MultiAudioManager.instance.UnregisterListener(this);
		}
	}
}
