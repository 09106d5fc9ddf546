using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// A button, toggle or ranged value in a menu. Pressing it (a tap on its UIButton, Cross while it
/// is selected or one of its bound gamepad buttons) flips a toggle, calls its controller's method by
/// name and then follows its link to another menu. Value changes go to its value displays and to
/// onValueChanged.
/// </summary>
public class MenuElement : MenuElementBase
{
	public enum Type
	{
		Button,
		Boolean,
		Ranged
	}

	[SerializeField] private Type _type = Type.Button;
	[SerializeField] private int _intValue;
	[SerializeField] private int _minValue;
	[SerializeField] private int _maxValue = 100;
	[SerializeField] private bool _booleanValue;
	[SerializeField] private MenuElementValueDisplay[] _valueDisplays = new MenuElementValueDisplay[0];

	/// <summary>
	/// The script and parameterless method a press calls. Left empty, they are taken from the
	/// UIButton, whose taps then come here instead.
	/// </summary>
	[SerializeField] private MonoBehaviour _controller;
	[SerializeField] private string _methodToInvoke = string.Empty;
	[SerializeField] private Menu _linkToMenu;
	[SerializeField] private SpriteText _text;
	[SerializeField] private UIButton _button;

	public List<Gamepad.Button> boundButtons = new List<Gamepad.Button>();

	public event Action<MenuElement> onValueChanged;

	/// <summary>
	/// Asked on each press; a menu it returns is shown instead of the usual link, null keeps the link.
	/// </summary>
	public Func<Menu> linkToMenuDelegate;

	public Type type
	{
		get { return _type; }
	}

	/// <summary>
	/// The element that holds the value shown; each element holds its own.
	/// </summary>
	public MenuElement ValueHolder
	{
		get { return this; }
	}

	public int minValue
	{
		get { return _minValue; }
		set { _minValue = value; }
	}

	public int maxValue
	{
		get { return _maxValue; }
		set { _maxValue = value; }
	}

	/// <summary>
	/// Kept between minValue and maxValue. Every set is reported, even of the same value.
	/// </summary>
	public int intValue
	{
		get { return _intValue; }
		set
		{
			_intValue = _maxValue >= _minValue ? Mathf.Clamp(value, _minValue, _maxValue) : value;
			ValueChanged();
		}
	}

	public bool booleanValue
	{
		get { return _booleanValue; }
		set
		{
			_booleanValue = value;
			ValueChanged();
		}
	}

	/// <summary>
	/// Where intValue sits in its range, 0 to 1.
	/// </summary>
	public float percentageValue
	{
		get
		{
			int range = maxValue - minValue;
			return range > 0 ? (float)(intValue - minValue) / range : 0f;
		}
	}

	public void SetIntValueFromPrecentage(float percentage)
	{
		intValue = minValue + Mathf.RoundToInt(Mathf.Clamp01(percentage) * (maxValue - minValue));
	}

	public bool IsSelectable
	{
		get { return elementEnabled; }
	}

	public SpriteText text
	{
		get
		{
			if(_text == null)
			{
				SpriteText[] texts = GetComponentsInChildren<SpriteText>(true);
				_text = texts.Length > 0 ? texts[0] : null;
			}

			return _text;
		}
	}

	public Menu menu
	{
		get { return FindInParents<Menu>(transform); }
	}

	protected override void Awake()
	{
		base.Awake();

		if(_button == null)
		{
			_button = GetComponent<UIButton>();
		}

		if(_button != null && _button.scriptWithMethodToInvoke != this)
		{
			if(_controller == null)
			{
				_controller = _button.scriptWithMethodToInvoke;
				_methodToInvoke = _button.methodToInvoke;
			}

			_button.scriptWithMethodToInvoke = this;
			_button.methodToInvoke = "Press";
		}
	}

	/// <summary>
	/// Shows the value a frame later, once the displays under it have started too.
	/// </summary>
	private IEnumerator Start()
	{
		yield return null;

		if(_type != Type.Button)
		{
			UpdateDisplays();
		}
	}

	/// <summary>
	/// Ignored while out of sight or while its menu is moving.
	/// </summary>
	public void Press()
	{
		Menu owner = menu;

		if(!gameObject.activeInHierarchy || (owner != null && owner.isTransitioning))
		{
			return;
		}

		if(_type == Type.Boolean)
		{
			booleanValue = !booleanValue;
		}

		if(_controller != null && !string.IsNullOrEmpty(_methodToInvoke))
		{
			InvokeController();
		}

		if(owner == null)
		{
			return;
		}

		Menu target = linkToMenuDelegate != null ? linkToMenuDelegate() : null;

		if(target == null)
		{
			target = _linkToMenu;
		}

		if(target != null)
		{
			// Linked as MenuManager would link it, with this button noted for VerifyButtonPressInHistory.
			if(!owner.VerifyMenuLinkInHistory(target))
			{
				target.SetLinkedFromMenu(owner.doNotRecordInLinkHistories ? owner.linkedFromMenu : owner, this);
			}
			owner.menuManager.Show(target);
		}
	}

	private void InvokeController()
	{
		for(System.Type t = _controller.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo method = t.GetMethod(_methodToInvoke,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
				null, System.Type.EmptyTypes, null);

			if(method != null)
			{
				method.Invoke(_controller, null);
				return;
			}
		}

		DebugUtils.LogError("MenuElement ", name, ": ", _controller, " has no method ", _methodToInvoke);
	}

	/// <summary>
	/// Moves a ranged value by step within its range, or flips a toggle.
	/// </summary>
	public void StepValue(int step)
	{
		if(_type == Type.Ranged)
		{
			intValue += step;
		}
		else if(_type == Type.Boolean)
		{
			booleanValue = !booleanValue;
		}
	}

	public void RenderButtonDown()
	{
		BroadcastMessage("RenderButtonPressed", SendMessageOptions.DontRequireReceiver);
	}

	public void RenderButtonUp()
	{
		BroadcastMessage("RenderButtonReleased", SendMessageOptions.DontRequireReceiver);
	}

	private void ValueChanged()
	{
		UpdateDisplays();

		if(onValueChanged != null)
		{
			onValueChanged(this);
		}
	}

	private void UpdateDisplays()
	{
		HashSet<MenuElementValueDisplay> displays = new HashSet<MenuElementValueDisplay>(GetComponentsInChildren<MenuElementValueDisplay>(true));
		displays.UnionWith(_valueDisplays);

		foreach(MenuElementValueDisplay display in displays)
		{
			if(display != null)
			{
				display.OnDisplayValueChanged(this);
			}
		}
	}
}
