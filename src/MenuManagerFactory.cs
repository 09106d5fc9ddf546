/*
 * Keeps one MenuManager per local player slot, keyed by a slot index from 0 to 3, and creates,
 * re-initialises or destroys them to match the player count.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MenuManagerFactory : SingletonBehaviour<MenuManagerFactory>
{
	[SerializeField] private MenuManager _menuManagerPrefab;

	private Dictionary<int, MenuManager> _menuManagers;

	public override void Awake()
	{
		base.Awake();

		// Only the surviving singleton builds the dictionary.
		if(this == MenuManagerFactory.instance)
		{
			_menuManagers = new Dictionary<int, MenuManager>();
		}
	}

	private void Start()
	{
		RegenerateMenuManagers();
	}

	public void RegenerateMenuManagers(int numMenus = -1)
	{
		if(numMenus == -1)
		{
			numMenus = GameSession.instance.numLocalPlayers;
		}

		// There are always four slots. Going from 3 players to 2 destroys slot 2 and re-runs Init
		// on slots 0 and 1, so their split-screen viewports match the new count.
		for(int i = 0; i < 4; ++ i)
		{
			// Instantiating and parenting it when all menus are disabled leads to the parent's menu manager getting the menu instance
			if(i >= numMenus)
			{
				if(_menuManagers.ContainsKey(i))
				{
					Destroy(_menuManagers[i].gameObject);
					_menuManagers.Remove(i);
				}
			}
			else if(!_menuManagers.ContainsKey(i))
			{
				MenuManager menuManager = Instantiate(_menuManagerPrefab) as MenuManager;
				menuManager.gameObject.SetActive(true);
				menuManager.transform.parent = transform;
				// Each manager is placed 5000 units further along x, so the managers' menus sit
				// apart in world space.
				menuManager.transform.position = new Vector3(5000 * i, 2000, 0f);
				menuManager.Init(i);

				_menuManagers.Add(i, menuManager);
			}
			else
			{
				_menuManagers[i].Init(i);
			}
		}
	}

	public MenuManager GetMenuManager(int playerIndex = 0)
	{
		if(_menuManagers.ContainsKey(playerIndex))
		{
			return _menuManagers[playerIndex];
		}

		// Returns null for a slot with no manager, including any index above 3.
		return null;
	}

	public void ForEachMenuManager(Action<MenuManager> action)
	{
		foreach(var menuManager in _menuManagers.Values)
		{
			action(menuManager);
		}
	}

	public int Count { get { return _menuManagers.Count; } }
}
