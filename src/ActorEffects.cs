/*
 * Reacts to an OnDamageInflicted message by placing a random splat decal on world geometry along
 * the attack direction and spawning a particle effect at the hit. When limiting is on, this
 * happens at most once per frame.
 */
using UnityEngine;

public class ActorEffects : MonoBehaviour
{
	[SerializeField] private GameObject[] _hitSplatDecals;
	[SerializeField] private GameObject _hitSplatEffect;
	[SerializeField] private Transform _hitEffectPosition;
	[SerializeField] private bool _attachSplatEffectToActor = true;
	[SerializeField] private bool _limitEffectsPerFrame = true;
	private int _lastEffectFrame;
	
	private void OnDamageInflicted(DamageInfo info)
	{
		// With limiting on, a second hit in the same frame returns here. For example, when two
		// pellets land on frame 500, only the first spawns effects.
		if (_limitEffectsPerFrame && Time.frameCount == _lastEffectFrame)
		{
			return;
		}
		_lastEffectFrame = Time.frameCount;
		
		// Find the point of attack using a raycast along the attack vector.
		if (_hitSplatDecals != null && _hitSplatDecals.Length > 0)
		{
			Vector3 source = info.impactPosition;
			Vector3 direction = info.attackVector;
			int layerMask = LayerPresets.WorldMask;
			RaycastHit hitInfo;

			// The ray starts at the impact point and follows the attack vector for up to 10 units,
			// testing world layers only; nothing is placed if it hits nothing.
			if (Physics.Raycast(source, direction, out hitInfo, 10f, layerMask))
			{
				DecalManager.instance.CreateDecal(_hitSplatDecals[Random.Range(0, _hitSplatDecals.Length)], hitInfo);
			}
		}
		
		if (_hitSplatEffect != null)
		{
			Vector3 hitPosition = info.impactPosition;
			
			if (_hitEffectPosition != null)
			{
				hitPosition = _hitEffectPosition.position;
			}
			
			GameObject newParticle = ObjectTracker.TrackedInstantiate(_hitSplatEffect, hitPosition, _hitSplatEffect.transform.rotation) as GameObject;
			if (_attachSplatEffectToActor)
			{
				newParticle.transform.parent = transform;
			}
		}
	}
}
