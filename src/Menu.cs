using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One screen of a MenuManager. Bringing it in switches its object on, tells it and its children
/// OnMenuShown, then brings in its own panel and the elements directly under it that are switched
/// on (so an element a controller hid stays out); dismissing runs the other way and ends with
/// OnMenuHidden. While it is the current menu it reads the gamepad of
/// its player: bound buttons, Cross on the selected item, the d-pad to move and change values.
/// </summary>
public class Menu : MenuElementBase
{
	public string menuName = string.Empty;
	public bool hideLogoAndHeading;
	public bool dontFadeOutMusic;

	/// <summary>
	/// Menus reached from this one link back past it, e.g. a dialog or a loading screen.
	/// </summary>
	public bool doNotRecordInLinkHistories;

	private MenuManager _menuManager;
	private Menu _linkedFromMenu;
	private MenuElement _linkedFromButton;
	private MenuElement _selectedItem;
	private bool _isShown;
	private int _transitionsRunning;

	public MenuManager menuManager
	{
		get
		{
			if(_menuManager == null)
			{
				_menuManager = FindInParents<MenuManager>(transform);
			}

			return _menuManager;
		}
	}

	public int playerIndex
	{
		get { return menuManager != null ? menuManager.playerIndex : 0; }
	}

	public Menu linkedFromMenu
	{
		get { return _linkedFromMenu; }
	}

	public bool isTransitioning
	{
		get { return _transitionsRunning > 0; }
	}

	public MenuElement selectedItem
	{
		get { return _selectedItem; }
		set { _selectedItem = value; }
	}

	/// <summary>
	/// Starts hidden unless already shown.
	/// </summary>
	public void Init(MenuManager manager)
	{
		_menuManager = manager;

		if(!_isShown)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Relinking to another menu forgets the button that led here; relinking to the same menu keeps it.
	/// </summary>
	public void SetLinkedFromMenu(Menu menu)
	{
		if(menu != _linkedFromMenu)
		{
			_linkedFromButton = null;
		}

		_linkedFromMenu = menu;
	}

	/// <summary>
	/// Records both the menu and the button pressed in it that led here.
	/// </summary>
	public void SetLinkedFromMenu(Menu menu, MenuElement button)
	{
		_linkedFromMenu = menu;
		_linkedFromButton = button;
	}

	/// <summary>
	/// True when the given menu is anywhere back along the chain of links, not counting this menu.
	/// </summary>
	public bool VerifyMenuLinkInHistory(Menu menu)
	{
		if(menu == null)
		{
			return false;
		}

		foreach(Menu m in History())
		{
			if(m.linkedFromMenu == menu)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when the given button led to this menu or to any menu back along the chain.
	/// </summary>
	public bool VerifyButtonPressInHistory(MenuElement button)
	{
		if(button == null)
		{
			return false;
		}

		foreach(Menu m in History())
		{
			if(m._linkedFromButton == button)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// This menu and each one it links back to, stopping if the links loop.
	/// </summary>
	private IEnumerable<Menu> History()
	{
		HashSet<Menu> visited = new HashSet<Menu>();

		for(Menu m = this; m != null && visited.Add(m); m = m.linkedFromMenu)
		{
			yield return m;
		}
	}

	/// <summary>
	/// Goes back to the menu this one was linked from, or closes the menus when there is none.
	/// </summary>
	public void PerformBackAction()
	{
		if(_linkedFromMenu != null)
		{
			menuManager.Show(_linkedFromMenu, MenuManager.MenuChangeOption.DoNotRecordHistory);
		}
		else
		{
			menuManager.Hide();
		}
	}

	/// <summary>
	/// Without arguments, so calls on a subclass that overrides BringIn(Action) still bind.
	/// </summary>
	public void BringIn()
	{
		BringIn(null);
	}

	public override void BringIn(Action onFinish = null)
	{
		gameObject.SetActive(true);
		_isShown = true;
		_transitionsRunning++;

		// Sent first, so controllers can enable or disable elements before they come in.
		BroadcastMessage("OnMenuShown", SendMessageOptions.DontRequireReceiver);

		if(_selectedItem == null || !_selectedItem.gameObject.activeInHierarchy || !_selectedItem.IsSelectable)
		{
			_selectedItem = FirstSelectable();
		}

		base.BringIn(delegate
		{
			ForEachChildElement((element, done) => element.BringIn(done), delegate
			{
				_transitionsRunning--;

				if(onFinish != null)
				{
					onFinish();
				}
			});
		});
	}

	public override void BringInImmediate()
	{
		gameObject.SetActive(true);

		if(!_isShown)
		{
			_isShown = true;
			BroadcastMessage("OnMenuShown", SendMessageOptions.DontRequireReceiver);
		}

		base.BringInImmediate();

		foreach(MenuElementBase element in ChildElements())
		{
			element.BringInImmediate();
		}
	}

	/// <summary>
	/// A menu not shown just finishes.
	/// </summary>
	public override void Dismiss(Action onFinish = null)
	{
		if(!_isShown)
		{
			if(onFinish != null)
			{
				onFinish();
			}

			return;
		}

		_transitionsRunning++;

		List<MenuElementBase> children = ChildElements();

		ForEachChildElement((element, done) => element.Dismiss(done), delegate
		{
			SwitchOn(children);

			BaseDismiss(delegate
			{
				_transitionsRunning--;
				Hidden();

				if(onFinish != null)
				{
					onFinish();
				}
			});
		});
	}

	public override void DismissImmediate()
	{
		List<MenuElementBase> children = ChildElements();

		foreach(MenuElementBase element in children)
		{
			element.DismissImmediate();
		}

		SwitchOn(children);

		base.DismissImmediate();

		if(_isShown)
		{
			Hidden();
		}
	}

	private void Hidden()
	{
		_isShown = false;

		// Sent while still active, so the children hear it too.
		BroadcastMessage("OnMenuHidden", SendMessageOptions.DontRequireReceiver);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs the action on every element directly under this menu at once; onAllDone runs when each
	/// has called back.
	/// </summary>
	private void ForEachChildElement(Action<MenuElementBase, Action> action, Action onAllDone)
	{
		List<MenuElementBase> elements = ChildElements();
		int remaining = elements.Count + 1;

		Action done = delegate
		{
			if(--remaining == 0)
			{
				onAllDone();
			}
		};

		foreach(MenuElementBase element in elements)
		{
			action(element, done);
		}

		done();
	}

	/// <summary>
	/// Elements a panel switched off as it dismissed them come back on, so the next bring-in of
	/// this menu includes them; the menu itself is about to go off.
	/// </summary>
	private static void SwitchOn(List<MenuElementBase> elements)
	{
		foreach(MenuElementBase element in elements)
		{
			if(element != null)
			{
				element.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Switched-on elements with no other element between them and this menu; layouts handle the rest.
	/// </summary>
	private List<MenuElementBase> ChildElements()
	{
		List<MenuElementBase> elements = new List<MenuElementBase>();

		foreach(MenuElementBase element in GetComponentsInChildren<MenuElementBase>(true))
		{
			if(element != this && element.gameObject.activeSelf && FindParentElement(element.transform) == this)
			{
				elements.Add(element);
			}
		}

		return elements;
	}

	/// <summary>
	/// The enabled, selectable elements of this menu in hierarchy order.
	/// </summary>
	private List<MenuElement> SelectableElements()
	{
		List<MenuElement> elements = new List<MenuElement>();

		foreach(MenuElement element in GetComponentsInChildren<MenuElement>())
		{
			if(element.IsSelectable && element.menu == this)
			{
				elements.Add(element);
			}
		}

		return elements;
	}

	private MenuElement FirstSelectable()
	{
		List<MenuElement> elements = SelectableElements();
		return elements.Count > 0 ? elements[0] : null;
	}

	private void Update()
	{
		if(menuManager == null || menuManager.currentMenu != this || isTransitioning)
		{
			return;
		}

		int player = playerIndex;
		List<MenuElement> elements = SelectableElements();

		foreach(MenuElement element in elements)
		{
			foreach(Gamepad.Button button in element.boundButtons)
			{
				if(Gamepad.GetButtonDown(button, player))
				{
					element.Press();
					return;
				}
			}
		}

		if(_selectedItem == null || !elements.Contains(_selectedItem))
		{
			_selectedItem = elements.Count > 0 ? elements[0] : null;

			if(_selectedItem == null)
			{
				return;
			}
		}

		if(Gamepad.GetButtonDown(Gamepad.Button.Cross, player))
		{
			_selectedItem.Press();
		}
		else if(Gamepad.GetButtonDown(Gamepad.Button.DPadDown, player) || Gamepad.GetButtonDown(Gamepad.Button.DPadUp, player))
		{
			// Wraps around at either end.
			int step = Gamepad.GetButtonDown(Gamepad.Button.DPadDown, player) ? 1 : -1;
			int index = elements.IndexOf(_selectedItem);
			_selectedItem = elements[(index + step + elements.Count) % elements.Count];
		}
		else if(Gamepad.GetButtonDown(Gamepad.Button.DPadRight, player))
		{
			_selectedItem.StepValue(1);
		}
		else if(Gamepad.GetButtonDown(Gamepad.Button.DPadLeft, player))
		{
			_selectedItem.StepValue(-1);
		}
	}
}
