/*
 * A one-shot switch that the player sets off by walking into its trigger or by damaging it.
 * Pressing plays the explosion effect and sounds, disables the listed objects and clears the
 * _Illum texture on the listed renderers. Half a second later it raises the level alarm.
 * OnRestartLevel re-enables the objects and stops the effect.
 */
using System.Collections;
using UnityEngine;

public class EndSwitch : DamageReceiver
{
	[SerializeField]
	private GameObject[] _objectsToDisable;
	
	[SerializeField]
	private MeshRenderer[] _renderersToRemoveIllum;
	
	[SerializeField]
	private ParticleSystem _explosionEffect;
	
	[SerializeField]
	private AudioClip _powerDownSound;
	
	[SerializeField]
	private AudioClip _powerLoopSound;
	
	[SerializeField]
	private AudioClip _explosionSound;
	
	[SerializeField]
	private MultiAudioSource _audioSource;
	
	private bool _pressed;
	
	public bool isPressed
	{
		get
		{
			return _pressed;
		}
	}
	
	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerPresets.Player)
		{
			Press();
		}
	}
	
	public void Press()
	{
		// _pressed makes any further hits or trigger entries do nothing, so the routine runs once.
		if (!_pressed)
		{
			// The routine is started by name so OnRestartLevel can stop it with
			// StopCoroutine("PressRoutine"). A restart inside the half-second wait therefore also
			// cancels the alarm.
			StartCoroutine("PressRoutine");
			_pressed = true;
		}
	}
	
	private IEnumerator PressRoutine()
	{
		if (_explosionEffect != null)
		{
			_explosionEffect.Play();
		}
		foreach (GameObject go in _objectsToDisable)
		{
			go.SetActive(false);
		}
		foreach (MeshRenderer renderer in _renderersToRemoveIllum)
		{
			renderer.material.SetTexture("_Illum", null);
		}
		_audioSource.Stop();
		_audioSource.PlayOneShot(_explosionSound);
		_audioSource.PlayOneShot(_powerDownSound);
		yield return new WaitForSeconds(0.5f);
		LevelManager.instance.TriggerAlarm();
	}
	
	public override void InflictDamage(DamageInfo damageInfo)
	{
		if (damageInfo.attackingActor is Player)
		{
			Press();
		}
	}
	
	private void OnRestartLevel()
	{
		if (_pressed)
		{
			_pressed = false;
			StopCoroutine("PressRoutine");
			foreach (GameObject go in _objectsToDisable)
			{
				go.SetActive(true);
			}
			if (_explosionEffect != null)
			{
				_explosionEffect.Stop();
				_explosionEffect.Clear();
			}
		}
	}
}
