using System.Collections;
using UnityEngine;

/// <summary>
/// Blast that hurts every damage receiver in its radius and in sight of its centre, less with
/// distance, knocks players back and shakes nearby players' views.
/// </summary>
public class Explosion : MonoBehaviour
{
	[SerializeField]
	private float _radius = 5f;

	[SerializeField]
	private float _knockForce = 10f;

	[SerializeField]
	private float _shakeIntensity = 0.5f;

	[SerializeField]
	private float _shakeDuration = 0.5f;

	/// <summary>
	/// Seconds the object stays for its effects.
	/// </summary>
	[SerializeField]
	private float _lifeTime = 2f;

	[SerializeField]
	private AudioClip _sound;

	public float damage = 50f;

	public Actor owner;

	public int weaponIndex = -1;

	/// <summary>
	/// Runs at Start, not Awake, so the damage, owner and weapon set just after the explosion is made
	/// are the ones used.
	/// </summary>
	private IEnumerator Start()
	{
		if (_sound != null)
		{
			MultiAudioManager.instance.PlayOneShot(_sound, transform.position);
		}

		// The explosion of a network clone is only for show; the owner's machine deals its damage.
		if (owner == null || !owner.isNetworkClone)
		{
			DealDamage();
		}

		foreach (GameObject playerObject in PlayerManager.instance.GetPlayerObjects())
		{
			playerObject.GetComponent<Player>().ShakeFromPosition(transform.position, _shakeIntensity, _shakeDuration);
		}

		yield return new WaitForSeconds(_lifeTime);
		ObjectTracker.TrackedDestroy(gameObject);
	}

	/// <summary>
	/// Damage falls linearly from full at the centre to none at the radius: half way out takes half.
	/// </summary>
	private void DealDamage()
	{
		foreach (DamageReceiver receiver in FindObjectsOfType(typeof(DamageReceiver)))
		{
			Actor actor = receiver.GetComponent<Actor>();
			Vector3 target = (actor != null && actor.autoTargetPosition != null) ? actor.autoTargetPosition.position : receiver.transform.position;
			float distance = Vector3.Distance(transform.position, target);
			if (distance > _radius || !PlayerUtils.IsVisible(transform.position, target))
			{
				continue;
			}

			float falloff = 1f - distance / _radius;
			Vector3 direction = (target - transform.position).normalized;
			receiver.InflictDamage(new DamageInfo(damage * falloff, direction, target, transform.position, owner, weaponIndex));

			PlayerMovement movement = receiver.GetComponent<PlayerMovement>();
			if (movement != null)
			{
				movement.Knock(direction * _knockForce * falloff, 0.25f);
			}
		}
	}
}
