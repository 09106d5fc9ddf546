using System.Collections;
using UnityEngine;

/// <summary>
/// Destructible door that opens after taking _startingHealth damage and awards a secret the first
/// time a player enters its tracked trigger.
/// </summary>
public class SecretDoor : DamageReceiver
{
	[SerializeField]
	private float _startingHealth = 20f;
	
	[SerializeField]
	private ParticleSystem _destroyEffect;
	
	[SerializeField]
	private CustomAINode _customAINode;
	
	private bool _opened;
	
	private float _health;
	
	private bool _doorFoundByAPlayer;
	
	[SerializeField]
	private TriggerTracker _triggerTracker;
	
	public bool opened
	{
		get
		{
			return _opened;
		}
	}
	
	private void Start()
	{
		_health = _startingHealth;
		// The AI node behind the door stays closed to pathing until the door is destroyed.
		if (_customAINode != null && _customAINode.aiNode != null)
		{
			_customAINode.aiNode.closed = true;
		}
		// Trigger events arrive through the separate TriggerTracker rather than this object's own
		// collider.
		_triggerTracker.onTriggerEnter = OnTriggerEnter;
	}
	
	private IEnumerator OpenRoutine()
	{
		// Waits one frame before opening, so the rest of the damage frame runs against the intact
		// door.
		yield return null;
		if (_customAINode != null && _customAINode.aiNode != null)
		{
			_customAINode.aiNode.closed = false;
		}
		ObjectTracker.TrackedDestroy(base.gameObject);
		// The object is kept active and only its renderer and collider are hidden, so the destroy
		// effect can play and OnRestartLevel can bring the door back.
		base.gameObject.SetActive(true);
		base.gameObject.renderer.enabled = false;
		base.gameObject.collider.enabled = false;
		_destroyEffect.Play();
		_destroyEffect.renderer.useLightProbes = true;
	}
	
	public override void InflictDamage(DamageInfo damageInfo)
	{
		if (!_opened)
		{
			_health -= damageInfo.damageAmount;
			if (_health <= 0f)
			{
				_opened = true;
				StartCoroutine(OpenRoutine());
			}
		}
	}
	
	private void OnTriggerEnter(Collider collider)
	{
		Player component = collider.GetComponent<Player>();
		if ((component != null) && !_doorFoundByAPlayer)
		{
			// Awarded once per level run even if several players enter; reset in OnRestartLevel.
			_doorFoundByAPlayer = true;
			if (ScoreController.hasInstance)
			{
				ScoreController.instance.ScoreSecretFound();
			}
			if (component.playerHUD != null)
			{
				component.playerHUD.ShowGenericMessage(Language.Get("HUD_SECRET_AREA_FOUND"));
				SoundController.FireEvent("Found_Secret");
			}
		}
	}
	
	/// <summary>
	/// Does not close the AI node again.
	/// </summary>
	private void OnRestartLevel()
	{
		_opened = false;
		_destroyEffect.Stop();
		_destroyEffect.Clear(true);
		_health = _startingHealth;
		_doorFoundByAPlayer = false;
		base.gameObject.renderer.enabled = true;
		base.gameObject.collider.enabled = true;
	}
	
	/// <summary>
	/// Evaluates a 27-float interpolated light probe (nine coefficients per colour channel) in the
	/// direction of normal, giving an RGB colour with alpha 1.
	/// </summary>
	private Color SampleColor(Vector3 position, Renderer sampleRenderer, Vector3 normal)
	{
		float[] probe = new float[27];
		LightmapSettings.lightProbes.GetInterpolatedLightProbe(position, sampleRenderer, probe);
		Vector4 vector = default(Vector4);
		vector.x = probe[0];
		vector.y = probe[1];
		vector.z = probe[2];
		vector.w = 1f;
		vector.x += probe[3] * normal.x + probe[6] * normal.y + probe[9] * normal.z;
		vector.y += probe[4] * normal.x + probe[7] * normal.y + probe[10] * normal.z;
		vector.z += probe[5] * normal.x + probe[8] * normal.y + probe[11] * normal.z;
		Vector4 vector2 = new Vector4(normal.x * normal.y, normal.y * normal.z, normal.z * normal.z, normal.z * normal.x);
		vector.x += probe[12] * vector2.x + probe[15] * vector2.y + probe[18] * vector2.z + probe[21] * vector2.w;
		vector.y += probe[13] * vector2.x + probe[16] * vector2.y + probe[19] * vector2.z + probe[22] * vector2.w;
		vector.z += probe[14] * vector2.x + probe[17] * vector2.y + probe[20] * vector2.z + probe[23] * vector2.w;
		float num = normal.x * normal.x - normal.y * normal.y;
		vector.x += probe[24] * num;
		vector.y += probe[25] * num;
		vector.z += probe[26] * num;
		return vector;
	}
}
