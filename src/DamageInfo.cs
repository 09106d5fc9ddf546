using UnityEngine;

/// <summary>
/// One hit as a DamageReceiver takes it; also the argument of the OnDamageInflicted message.
/// </summary>
public class DamageInfo
{
	public float damageAmount;

	/// <summary>
	/// The direction the attack travelled, from the attacker towards the target.
	/// </summary>
	public Vector3 attackVector;

	public Vector3 impactPosition;

	/// <summary>
	/// Where the attack came from, for example the attacker's eye or the centre of an explosion.
	/// </summary>
	public Vector3 fromPosition;

	/// <summary>
	/// Null for the level's own hazards.
	/// </summary>
	public Actor attackingActor;

	/// <summary>
	/// The attacker's inventory index of the weapon used, or -1 for none.
	/// </summary>
	public int weaponIndex;

	public DamageInfo(float damageAmount, Vector3 attackVector, Vector3 impactPosition, Vector3 fromPosition, Actor attackingActor, int weaponIndex)
	{
		this.damageAmount = damageAmount;
		this.attackVector = attackVector;
		this.impactPosition = impactPosition;
		this.fromPosition = fromPosition;
		this.attackingActor = attackingActor;
		this.weaponIndex = weaponIndex;
	}
}
