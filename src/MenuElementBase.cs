using UnityEngine;
using System;

/// <summary>
/// Anything a menu brings in and dismisses. Its own part moves through the EZ panel on the same
/// object (none means it snaps), and it registers with the nearest MenuListLayout above it, which
/// lays out and sequences its children. A disabled element is switched off and stays out of
/// whatever brings it in.
/// </summary>
public class MenuElementBase : MonoBehaviour
{
	[SerializeField] private bool _elementEnabled = true;

	private bool _initialised;
	private UIPanelBase _panelBase;
	private Vector3 _originalPosition;
	private MenuListLayout _container;

	// One pending callback per direction, so a dismiss that cuts a bring-in short never runs the
	// bring-in's callback in its place.
	private Action _onBroughtIn;
	private Action _onDismissed;

	public UIPanelBase panelBase
	{
		get
		{
			Initialise();
			return _panelBase;
		}
	}

	/// <summary>
	/// World position when the element woke, before any layout moved it; layouts sort by it.
	/// </summary>
	public Vector3 originalPosition
	{
		get
		{
			Initialise();
			return _originalPosition;
		}
	}

	/// <summary>
	/// Switches the element on or off with it.
	/// </summary>
	public bool elementEnabled
	{
		get { return _elementEnabled; }
		set
		{
			_elementEnabled = value;
			gameObject.SetActive(value);
		}
	}

	protected virtual void Awake()
	{
		Initialise();
		RefindMenuContainer();
	}

	protected virtual void OnDestroy()
	{
		if(_container != null)
		{
			_container.UnregisterChild(this);
			_container = null;
		}
	}

	private void Initialise()
	{
		if(_initialised)
		{
			return;
		}

		_initialised = true;
		_originalPosition = transform.position;
		_panelBase = GetComponent<UIPanelBase>();

		if(_panelBase != null)
		{
			// Added once: EZ transitions keep their end delegates, so these run after every transition.
			AddTransitionEnd(UIPanelManager.SHOW_MODE.BringInForward, () => RunAndClear(ref _onBroughtIn));
			AddTransitionEnd(UIPanelManager.SHOW_MODE.DismissForward, () => RunAndClear(ref _onDismissed));
		}
	}

	private void AddTransitionEnd(UIPanelManager.SHOW_MODE mode, Action onEnd)
	{
		EZTransition transition = _panelBase.GetTransition(mode);

		if(transition != null)
		{
			transition.AddTransitionEndDelegate(delegate(EZTransition t) { onEnd(); });
		}
	}

	private static void RunAndClear(ref Action action)
	{
		Action toRun = action;
		action = null;

		if(toRun != null)
		{
			toRun();
		}
	}

	/// <summary>
	/// Registers with the nearest MenuListLayout above, or with none when a Menu or another element
	/// comes first. Called again when the element is moved, e.g. into a scroll list.
	/// </summary>
	public void RefindMenuContainer()
	{
		MenuListLayout container = FindParentElement(transform) as MenuListLayout;

		if(container == _container)
		{
			return;
		}

		if(_container != null)
		{
			_container.UnregisterChild(this);
		}

		_container = container;

		if(_container != null)
		{
			_container.RegisterChild(this);
		}
	}

	/// <summary>
	/// The first element above the given transform, found on inactive objects too.
	/// </summary>
	protected static MenuElementBase FindParentElement(Transform child)
	{
		return FindInParents<MenuElementBase>(child.parent);
	}

	protected static T FindInParents<T>(Transform from) where T : Component
	{
		for(Transform t = from; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();

			if(found != null)
			{
				return found;
			}
		}

		return null;
	}

	/// <summary>
	/// Switches on and brings in this element's own part; onFinish runs when its transition ends, at
	/// once when it has no panel, is disabled or its parent is off.
	/// </summary>
	public virtual void BringIn(Action onFinish = null)
	{
		if(!_elementEnabled)
		{
			if(onFinish != null)
			{
				onFinish();
			}

			return;
		}

		gameObject.SetActive(true);
		StartPanelTransition(UIPanelManager.SHOW_MODE.BringInForward, onFinish);
	}

	public virtual void BringInImmediate()
	{
		if(_elementEnabled)
		{
			gameObject.SetActive(true);
			Initialise();

			if(_panelBase != null)
			{
				_panelBase.BringInImmediate();
			}
		}
	}

	public virtual void Dismiss(Action onFinish = null)
	{
		BaseDismiss(onFinish);
	}

	public virtual void DismissImmediate()
	{
		Initialise();

		if(_panelBase != null && gameObject.activeSelf)
		{
			_panelBase.DismissImmediate();
		}
	}

	/// <summary>
	/// Dismisses this element's own part only; layouts dismiss their children around it.
	/// </summary>
	protected void BaseDismiss(Action onFinish)
	{
		StartPanelTransition(UIPanelManager.SHOW_MODE.DismissForward, onFinish);
	}

	private void StartPanelTransition(UIPanelManager.SHOW_MODE mode, Action onFinish)
	{
		Initialise();

		if(_panelBase == null || !gameObject.activeInHierarchy)
		{
			if(onFinish != null)
			{
				onFinish();
			}

			return;
		}

		// Set before starting, as a transition may end within StartTransition.
		if(mode == UIPanelManager.SHOW_MODE.BringInForward)
		{
			_onBroughtIn = onFinish;
		}
		else
		{
			_onDismissed = onFinish;
		}

		_panelBase.StartTransition(mode);
	}
}
