using UnityEngine;

public class ExternalSoundSource : MonoBehaviour
{
	void Start ()
	{
		SingletonBehaviour<TastySoundManager>.instance.RegisterExternalSource(audio);
	}
	
	/// <summary>
	/// The sound manager may already be gone during shutdown, hence the hasInstance check.
	/// </summary>
	public virtual void OnDestroy()
	{
		if( SingletonBehaviour<TastySoundManager>.hasInstance )
		{
			SingletonBehaviour<TastySoundManager>.instance.DeregisterExternalSource(audio);
		}
	}
}
