/*
 * Fills a scroll list with credits text and, after ShowCredits is called, scrolls it forward in
 * LateUpdate until it reaches _maxScroll. At that point it sends CreditsFinished to _messageTarget
 * and stops. Touching the list pauses the automatic scrolling. A press sets a 0.5 s delay and a
 * drag sets a 3 s delay, and scrolling resumes only once _dragTimer has finished. Each frame the
 * position is kept within 0 to _maxScroll.
 */
using UnityEngine;
using System.Collections;
using Framework;


public class CreditsScroller : MonoBehaviour
{
	[SerializeField]
	private UIScrollList _scrollList;

	[SerializeField]
	private GameObject _menuButton;

	[SerializeField]
	private SpriteText _text;
	[SerializeField]
	private TextAsset _creditsAsset;

	[SerializeField]
	private UIListItemContainer _lorriTecItem;

	[SerializeField]
	private float _creditsScrollSpeed = 0.1f;

	[SerializeField]
	private SpriteText _versionText;
	[SerializeField]
	private MonoBehaviour _messageTarget;

	[SerializeField]
	private float _maxScroll = 0.9222f;
	private GameTimer _dragTimer = null;
	private bool _isActive = false;
	// Use this for initialization
	private IEnumerator Start ()
	{
		_dragTimer = new GameTimer(0.0f);
		_dragTimer.Reset();

		if (_text != null && _creditsAsset != null)
		{
			_text.Text = _creditsAsset.text;
		}

		// Any active pointer on the list restarts the pause timer, so automatic scrolling waits
		// 0.5 s after a touch.
		_scrollList.AddInputDelegate(delegate(ref POINTER_INFO ptr){
			if (ptr.active)
			{
				_dragTimer.SetTimerLength(0.5f);
				_dragTimer.Reset();
			}
		});

		// Waits one frame before editing the list and setting its scroll position.
		yield return null;
		string publisher = BuildPrefs.GetString("publisher", string.Empty);
		// The _lorriTecItem entry is removed unless the build's publisher preference equals this
		// exact string.
		if (publisher != "LorriTec Games")
		{
			DebugUtils.Log("Removing lorritec references!");
			_scrollList.RemoveItem(_lorriTecItem, true);
		}

		_scrollList.ScrollPosition = 1.0f;
	}

	void LateUpdate()
	{
		if (_isActive)
		{
			_dragTimer.Update(Time.deltaTime);
			// While dragging, the 3 s timer restarts every frame, so automatic scrolling resumes 3
			// s after the drag ends.
			if (_scrollList.IsDragging)
			{
				_dragTimer.SetTimerLength(3.0f);
				_dragTimer.Reset();
			}
			else if (_dragTimer.hasFinished)
			{
				// Advances by speed times frame time. At 0.1 per second, going from 0 to 0.9222
				// takes about 9.2 seconds.
				_scrollList.ScrollListTo(_scrollList.ScrollPosition + (_creditsScrollSpeed * Time.deltaTime));
			}

			if (_menuButton != null && _scrollList.ScrollPosition >= _maxScroll)
			{
				_menuButton.SetActive(true);
			}

			float clamped = Mathf.Clamp(_scrollList.ScrollPosition, 0.0f, _maxScroll);
			if (_scrollList.ScrollPosition != clamped)
			{
				_scrollList.ScrollListTo(clamped);
			}

			// The clamp above has already pulled any overshoot back to _maxScroll, so reaching the
			// end is detected by exact equality.
			if (_scrollList.ScrollPosition == _maxScroll)
			{
				if (_messageTarget != null)
				{
					_messageTarget.SendMessage("CreditsFinished");
				}

				HideCredits();
			}
		}
		
	}

	public void ShowCredits()
	{
		// Start leaves the list at 1.0, so showing the credits rewinds to 0 before scrolling
		// forward.
		_scrollList.ScrollListTo(0.0f);
		_isActive = true;
		if (_menuButton != null)
		{
			// The button stays hidden until the scroll reaches _maxScroll. The panel is brought in
			// only when a menu button is set.
			_menuButton.SetActive(false);
			UIPanel panel = GetComponent<UIPanel>();
			if (panel != null)
			{
				panel.BringIn();
			}
		}
	}

	public void HideCredits()
	{
		_isActive = false;
	}

	private void BackToMenu()
	{
		_isActive = false;
	}
}
