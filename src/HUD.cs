using UnityEngine;

/// <summary>
/// One local player's heads-up display, drawn by the camera on this object: health, ammo and face,
/// messages, combo and multi-kill texts, the revive bar, damage and hit feedback, the dialog line
/// and, in multiplayer, the score tab. It makes the player's touch controls.
/// </summary>
public class HUD : MonoBehaviour
{
	[SerializeField]
	private TouchScreenInput _touchScreenInputPrefab;

	[SerializeField]
	private SpriteText _healthText;

	[SerializeField]
	private SpriteText _ammoText;

	[SerializeField]
	private HUDFace _face;

	[SerializeField]
	private SpriteBase _healthIcon;

	[SerializeField]
	private DamageIndicator _damageIndicator;

	[SerializeField]
	private NSDialogSystem _dialogSystem;

	[SerializeField]
	private SpriteText _centerMessageText;

	[SerializeField]
	private SpriteText _genericMessageText;

	/// <summary>
	/// Where a message's icon is shown, in front of its text.
	/// </summary>
	[SerializeField]
	private Transform _genericMessageIconAnchor;

	[SerializeField]
	private float _genericMessageTime = 2f;

	[SerializeField]
	private PulseText _comboText;

	[SerializeField]
	private PulseText _multiKillText;

	[SerializeField]
	private AudioSource _announcerSource;

	[SerializeField]
	private AudioClip _multiKillSound;

	[SerializeField]
	private GameObject _reviveBar;

	/// <summary>
	/// Scaled along x from 0 to 1 to show the bar's amount.
	/// </summary>
	[SerializeField]
	private Transform _reviveBarFill;

	[SerializeField]
	private Renderer _damageFlash;

	[SerializeField]
	private Renderer _hitMarker;

	[SerializeField]
	private float _flashTime = 0.15f;

	[SerializeField]
	private ScoreTable _scoreTable;

	/// <summary>
	/// The parts hidden during a revival and while the scores show after a death.
	/// </summary>
	[SerializeField]
	private GameObject[] _gameplayElements;

	private float _centerMessageTimer;
	private float _genericMessageTimer;
	private float _damageFlashTimer;
	private float _hitMarkerTimer;
	private GameObject _genericMessageIcon;
	private bool _visibleForRevival = true;
	private bool _visibleForDeathScores = true;

	public int playerIndex { get; private set; }

	public TouchScreenInput touchScreenInput { get; private set; }

	public SpriteBase healthIcon { get { return _healthIcon; } }

	public DamageIndicator damageIndicator { get { return _damageIndicator; } }

	public NSDialogSystem dialogSystem { get { return _dialogSystem; } }

	/// <summary>
	/// Null until the player has spawned.
	/// </summary>
	public Player player
	{
		get
		{
			return PlayerManager.hasInstance ? PlayerManager.instance.GetLocalPlayer(playerIndex) : null;
		}
	}

	/// <summary>
	/// The camera stays off until the player spawns and Player.Init turns it on.
	/// </summary>
	public void Init(int index)
	{
		playerIndex = index;
		if (touchScreenInput == null)
		{
			touchScreenInput = Instantiate(_touchScreenInputPrefab) as TouchScreenInput;
			touchScreenInput.transform.parent = transform;
			touchScreenInput.transform.localPosition = _touchScreenInputPrefab.transform.localPosition;
		}
		touchScreenInput.playerIndex = index;
		if (_scoreTable != null)
		{
			_scoreTable.playerIndex = index;
		}
		_reviveBar.SetActive(false);
		camera.enabled = false;
	}

	private void Update()
	{
		Player owner = player;
		if (owner != null)
		{
			float health = Mathf.Max(0f, owner.actorHealth.health);
			_healthText.Text = Mathf.CeilToInt(health).ToString();
			_ammoText.Text = owner.inventory.GetAmmoCount(owner.currentWeapon).ToString();
			if (_face != null)
			{
				_face.UpdateHealth(health, owner.isMutant);
			}
		}

		if (_centerMessageTimer > 0f)
		{
			_centerMessageTimer -= Time.deltaTime;
			if (_centerMessageTimer <= 0f)
			{
				_centerMessageText.Text = string.Empty;
			}
		}

		if (_genericMessageTimer > 0f)
		{
			_genericMessageTimer -= Time.deltaTime;
			if (_genericMessageTimer <= 0f)
			{
				ClearGenericMessage();
			}
		}

		_damageFlashTimer -= Time.deltaTime;
		_hitMarkerTimer -= Time.deltaTime;
		if (_damageFlash != null)
		{
			_damageFlash.enabled = _damageFlashTimer > 0f;
		}
		if (_hitMarker != null)
		{
			_hitMarker.enabled = _hitMarkerTimer > 0f;
		}

		// In multiplayer the scores show while the score tab is held.
		if (_scoreTable != null && touchScreenInput != null)
		{
			bool showScores = touchScreenInput.scoreTabPressed && GameSession.instance.gameMode == GameSession.GameMode.Multiplayer;
			if (showScores != _scoreTable.gameObject.activeSelf)
			{
				if (showScores)
				{
					_scoreTable.Show();
				}
				else
				{
					_scoreTable.Hide();
				}
			}
		}
	}

	public void ShowCenterMessage(string message, float duration, Color color)
	{
		_centerMessageText.Text = message;
		_centerMessageText.Color = color;
		_centerMessageTimer = duration;
	}

	/// <summary>
	/// Shows the message for a while, replacing the last one. "[ICON]" in the text stands for the
	/// icon, a copy of which is shown in front of the text.
	/// </summary>
	public void ShowGenericMessage(string message, SpriteBase icon = null)
	{
		ClearGenericMessage();
		if (icon != null)
		{
			_genericMessageIcon = Instantiate(icon.gameObject) as GameObject;
			_genericMessageIcon.transform.parent = _genericMessageIconAnchor;
			_genericMessageIcon.transform.localPosition = Vector3.zero;
			_genericMessageIcon.SetActive(true);
		}
		_genericMessageText.Text = message.Replace("[ICON]", string.Empty).Trim();
		_genericMessageTimer = _genericMessageTime;
	}

	private void ClearGenericMessage()
	{
		_genericMessageText.Text = string.Empty;
		if (_genericMessageIcon != null)
		{
			Destroy(_genericMessageIcon);
			_genericMessageIcon = null;
		}
	}

	public void DisplayComboText(string text, float scale)
	{
		if (_comboText != null)
		{
			_comboText.Pulse(text, scale, 1f);
		}
	}

	/// <summary>
	/// Pulses the text of the language key and plays the announcer at the given pitch. A damage
	/// boost lasts, so its text stays up twice as long.
	/// </summary>
	public void DisplayMultiKillText(string languageKey, float pitch, bool isDamageBoost)
	{
		if (_multiKillText != null)
		{
			_multiKillText.Pulse(languageKey, 1f, isDamageBoost ? 2f : 1f);
		}
		if (_announcerSource != null && _multiKillSound != null)
		{
			_announcerSource.pitch = pitch;
			_announcerSource.PlayOneShot(_multiKillSound);
		}
	}

	public void NotifyDamage()
	{
		_damageFlashTimer = _flashTime;
	}

	/// <summary>
	/// Flashes the hit marker when the player's attack hurts something.
	/// </summary>
	public void NotifyHit(Actor hitActor)
	{
		_hitMarkerTimer = _flashTime;
	}

	public void SetVisibilityForRevival(bool visible)
	{
		_visibleForRevival = visible;
		UpdateVisibility();
	}

	public void SetVisibilityForDeathScores(bool visible)
	{
		_visibleForDeathScores = visible;
		UpdateVisibility();
	}

	private void UpdateVisibility()
	{
		foreach (GameObject element in _gameplayElements)
		{
			element.SetActive(_visibleForRevival && _visibleForDeathScores);
		}
	}

	public void ShowReviveBar()
	{
		_reviveBar.SetActive(true);
	}

	public void HideReviveBar()
	{
		_reviveBar.SetActive(false);
	}

	public void SetReviveBar(float amount)
	{
		_reviveBarFill.localScale = new Vector3(Mathf.Clamp01(amount), 1f, 1f);
	}
}
