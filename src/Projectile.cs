using UnityEngine;

/// <summary>
/// A shot that flies straight ahead until it enters a collider or its time runs out. With an
/// explosion prefab it blows up there; without one it hurts what it hit.
/// </summary>
public class Projectile : MonoBehaviour
{
	[SerializeField]
	private float _speed = 20f;

	[SerializeField]
	private float _lifeTime = 5f;

	[SerializeField]
	private GameObject _explosionPrefab;

	public float damage = 10f;

	public Actor owner;

	public int weaponIndex = -1;

	/// <summary>
	/// Size of a charged shot, 1 for a full charge. It scales the object once at Start, so it must
	/// be set straight after the projectile is made.
	/// </summary>
	public float scale = 1f;

	/// <summary>
	/// A network clone's projectile is only for show: it hurts nobody and makes no explosion, which
	/// the owner's machine sends instead.
	/// </summary>
	public bool isVisualOnly;

	private Vector3 _launchPosition;
	private float _age;
	private bool _hasHit;

	private void Start()
	{
		_launchPosition = transform.position;
		transform.localScale *= scale;
	}

	private void Update()
	{
		transform.position += transform.forward * _speed * Time.deltaTime;
		_age += Time.deltaTime;
		if (_age >= _lifeTime)
		{
			ObjectTracker.TrackedDestroy(gameObject);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// Triggers such as pickups, and the owner's own colliders, do not stop it.
		if (_hasHit || other.isTrigger || (owner != null && other.GetComponentInParent<Actor>() == owner))
		{
			return;
		}
		_hasHit = true;

		if (!isVisualOnly)
		{
			if (_explosionPrefab != null)
			{
				Explode();
			}
			else
			{
				DamageReceiver receiver = DamageReceiver.GetDamageReceiver(other.gameObject);
				if (receiver != null)
				{
					receiver.InflictDamage(new DamageInfo(damage, transform.forward, transform.position, _launchPosition, owner, weaponIndex));
				}
			}
		}
		ObjectTracker.TrackedDestroy(gameObject);
	}

	private void Explode()
	{
		GameObject explosionObject = ObjectTracker.TrackedInstantiate(_explosionPrefab, transform.position, _explosionPrefab.transform.rotation);
		Explosion explosion = explosionObject.GetComponent<Explosion>();
		explosion.damage = damage;
		explosion.owner = owner;
		explosion.weaponIndex = weaponIndex;

		if (Multiplayer.isConnected)
		{
			GameController.instance.CreateNetworkedExplosion(_explosionPrefab, owner, transform.position, damage, weaponIndex);
		}
	}
}
