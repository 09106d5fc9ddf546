/*
 * Holds the one active purchase system. The first supported system registered wins, triggers
 * product loading if a PurchaseDatabase exists, then gets Initialise.
 */
using UnityEngine;

public static class PurchaseSystem
{
	static PurchaseSystemBase _instance = null;

	public static PurchaseSystemBase instance
	{
		get { return _instance; }
	}

	public static bool hasInstance
	{
		get { return (_instance != null); }
	}

	public static void RegisterSystem(PurchaseSystemBase system)
	{
		if (_instance == null && system.isSupported)
		{
			_instance = system;

	        if (PurchaseDatabase.hasInstance)
	        {
				PurchaseDatabase.instance.LoadProducts();
	        }

			system.Initialise();
		}
	}
}
