using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD's dialog box: a character's portrait and a line typed out letter by letter, held for a
/// while, then hidden. Lines said while another shows wait their turn unless they interrupt it.
/// </summary>
public class NSDialogSystem : MonoBehaviour
{
	public enum Character
	{
		AI
	}

	private class Line
	{
		public string text;
		public Character character;
		public bool useTail;
	}

	[SerializeField]
	private GameObject _dialogBox;

	[SerializeField]
	private SpriteText _text;

	/// <summary>
	/// One portrait per character, in the order of Character.
	/// </summary>
	[SerializeField]
	private GameObject[] _portraits;

	/// <summary>
	/// The speech bubble's tail pointing at the portrait.
	/// </summary>
	[SerializeField]
	private GameObject _tail;

	[SerializeField]
	private float _charactersPerSecond = 30f;

	/// <summary>
	/// Seconds a line stays after it is fully shown.
	/// </summary>
	[SerializeField]
	private float _holdTime = 3f;

	private Queue<Line> _queue = new Queue<Line>();
	private Line _current;
	private float _lineTime;

	private void Awake()
	{
		_dialogBox.SetActive(false);
	}

	public void SayOneOff(string text, Character character, bool interrupt = false, bool useTail = true)
	{
		Line line = new Line();
		line.text = text;
		line.character = character;
		line.useTail = useTail;
		if (interrupt)
		{
			_queue.Clear();
			Show(line);
		}
		else if (_current == null)
		{
			Show(line);
		}
		else
		{
			_queue.Enqueue(line);
		}
	}

	private void Show(Line line)
	{
		_current = line;
		_lineTime = 0f;
		_text.Text = string.Empty;
		for (int i = 0; i < _portraits.Length; i++)
		{
			_portraits[i].SetActive(i == (int)line.character);
		}
		if (_tail != null)
		{
			_tail.SetActive(line.useTail);
		}
		_dialogBox.SetActive(true);
	}

	private void Update()
	{
		if (_current == null)
		{
			return;
		}

		_lineTime += Time.deltaTime;
		int shownLength = Mathf.Min(_current.text.Length, (int)(_lineTime * _charactersPerSecond));
		_text.Text = _current.text.Substring(0, shownLength);

		if (_lineTime >= _current.text.Length / _charactersPerSecond + _holdTime)
		{
			if (_queue.Count > 0)
			{
				Show(_queue.Dequeue());
			}
			else
			{
				_current = null;
				_dialogBox.SetActive(false);
			}
		}
	}
}
