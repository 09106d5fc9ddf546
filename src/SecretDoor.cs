/*
 * A breakable door that opens once its health reaches zero. It also scores a found secret the
 * first time a player enters the TriggerTracker's trigger. Opening waits a frame, marks the linked
 * AI node open, hides the door's renderer and collider, and plays the destroy effect.
 * OnRestartLevel restores health, flags, renderer and collider.
 */
using System.Collections;
using UnityEngine;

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
		if (_customAINode != null && _customAINode.aiNode != null)
		{
			_customAINode.aiNode.closed = true;
		}
		// The tracker's trigger callback is routed to OnTriggerEnter, so entries into the
		// tracker's trigger also run the found-secret check.
		_triggerTracker.onTriggerEnter = OnTriggerEnter;
	}
	
	private IEnumerator OpenRoutine()
	{
		yield return null;
		if (_customAINode != null && _customAINode.aiNode != null)
		{
			_customAINode.aiNode.closed = false;
		}
		ObjectTracker.TrackedDestroy(gameObject);
		gameObject.SetActive(true);
		gameObject.renderer.enabled = false;
		gameObject.collider.enabled = false;
		_destroyEffect.Play();
		_destroyEffect.renderer.useLightProbes = true;
	}
	
	public override void InflictDamage(DamageInfo damageInfo)
	{
		if (!_opened)
		{
			// Example: with the default 20 health, hits of 12 leave 8 and then -4, so the door
			// opens on the second hit. Later damage is ignored because _opened is set.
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
		Player player = collider.GetComponent<Player>();
		// Only the first player counts. The score is given whenever a ScoreController exists, but
		// the HUD message and sound need that player to have a HUD.
		if (player != null && !_doorFoundByAPlayer)
		{
			_doorFoundByAPlayer = true;
			if (ScoreController.hasInstance)
			{
				ScoreController.instance.ScoreSecretFound();
			}
			if (player.playerHUD != null)
			{
				player.playerHUD.ShowGenericMessage(Language.Get("HUD_SECRET_AREA_FOUND"));
				SoundController.FireEvent("Found_Secret");
			}
		}
	}
	
	private void OnRestartLevel()
	{
		_opened = false;
		_destroyEffect.Stop();
		_destroyEffect.Clear(true);
		_health = _startingHealth;
		_doorFoundByAPlayer = false;
		gameObject.renderer.enabled = true;
		gameObject.collider.enabled = true;
	}
	
	/// <summary>
	/// Builds a colour from the 27 interpolated light-probe values, three per term (one per colour
	/// channel). It sums a constant term, terms linear in the normal, four products of normal
	/// components and an x² - y² term, with alpha fixed at 1.
	/// </summary>
	private Color SampleColor(Vector3 position, Renderer sampleRenderer, Vector3 normal)
	{
		float[] probe = new float[27];
		LightmapSettings.lightProbes.GetInterpolatedLightProbe(position, sampleRenderer, probe);
		Vector4 color = default(Vector4);
		color.x = probe[0];
		color.y = probe[1];
		color.z = probe[2];
		color.w = 1f;
		color.x += probe[3] * normal.x + probe[6] * normal.y + probe[9] * normal.z;
		color.y += probe[4] * normal.x + probe[7] * normal.y + probe[10] * normal.z;
		color.z += probe[5] * normal.x + probe[8] * normal.y + probe[11] * normal.z;
		// Example: for normal (0, 0, 1), the linear step adds probe 9, 10 and 11. This step adds
		// only the z·z coefficients, probe 18, 19 and 20, and the x² - y² term below is zero.
		Vector4 quadratic = new Vector4(normal.x * normal.y, normal.y * normal.z, normal.z * normal.z, normal.z * normal.x);
		color.x += probe[12] * quadratic.x + probe[15] * quadratic.y + probe[18] * quadratic.z + probe[21] * quadratic.w;
		color.y += probe[13] * quadratic.x + probe[16] * quadratic.y + probe[19] * quadratic.z + probe[22] * quadratic.w;
		color.z += probe[14] * quadratic.x + probe[17] * quadratic.y + probe[20] * quadratic.z + probe[23] * quadratic.w;
		float xxMinusYy = normal.x * normal.x - normal.y * normal.y;
		color.x += probe[24] * xxMinusYy;
		color.y += probe[25] * xxMinusYy;
		color.z += probe[26] * xxMinusYy;
		return color;
	}
}
