using UnityEngine;

/// <summary>
/// Anything that attacks can hurt: actors through ActorHealth, and switches and doors of the level.
/// </summary>
public abstract class DamageReceiver : MonoBehaviour
{
	/// <summary>
	/// Colliders may sit on child objects of the receiver, so the search runs up through the parents.
	/// Null when the hit object belongs to no receiver.
	/// </summary>
	public static DamageReceiver GetDamageReceiver(GameObject hitObject)
	{
		if (hitObject == null)
		{
			return null;
		}
		return hitObject.GetComponentInParent<DamageReceiver>();
	}

	public abstract void InflictDamage(DamageInfo damageInfo);
}
