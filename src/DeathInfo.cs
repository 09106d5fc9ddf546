/// <summary>
/// The argument of the OnDeath message.
/// </summary>
public class DeathInfo
{
	/// <summary>
	/// The actor whose attack killed, itself for a suicide, or null when nobody did.
	/// </summary>
	public Actor killer;

	/// <summary>
	/// The killer's inventory index of the weapon used, or -1 for none.
	/// </summary>
	public int weaponIndex;

	public DeathInfo(Actor killer, int weaponIndex)
	{
		this.killer = killer;
		this.weaponIndex = weaponIndex;
	}
}
