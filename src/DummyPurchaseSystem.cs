/*
 * Simulates a store for testing inside the editor: products come from PurchaseDatabase,
 * availability and status come from the base class, and the fakeNetworkErrors flag makes
 * availability, status and refresh report failure. CreateSystem adds this component to the
 * database's GameObject and hands it to PurchaseSystem, which only accepts it while running in the
 * editor. Refreshes and purchases run as coroutines with a fixed wait before answering. A
 * non-consumable counts as owned when a PlayerPrefs key built from its product id exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Purchase System/Dummy Purchase System")]
public class DummyPurchaseSystem : PurchaseSystemBase
{
	public bool fakeNetworkErrors;

	public override bool isSupported
	{
		get { return Application.isEditor; }
	}

	#region implemented abstract members of PurchaseSystemBase

	public override void Initialise()
	{
		DebugUtils.Log("Dummy purchase system initialised");
	}

	public static void CreateSystem()
	{
		// Does nothing if a system is already registered or there is no database object to host
		// the component.
		if (!PurchaseSystem.hasInstance && PurchaseDatabase.hasInstance)
		{
			PurchaseSystemBase purchaseSystem = PurchaseDatabase.instance.gameObject.AddComponent<DummyPurchaseSystem>();
			PurchaseSystem.RegisterSystem(purchaseSystem);
		}
	}

	public override bool IsProductAvailable(string id)
	{
		if (fakeNetworkErrors) return false;

		return base.IsProductAvailable (id);
	}

	public override void RefreshProducts(System.Action<bool> responseDelegate)
	{
		StartCoroutine(RefreshProductsRoutine(responseDelegate));
	}

	/// <summary>
	/// Answers after a two-second wait, passing false when fakeNetworkErrors is set.
	/// </summary>
	IEnumerator RefreshProductsRoutine(System.Action<bool> responseDelegate)
	{
		yield return CoroutineUtils.WaitForRealSeconds(2f);
		responseDelegate(!fakeNetworkErrors);
	}

	public override ProductStatus GetProductStatus(string id)
	{
		if (fakeNetworkErrors) return ProductStatus.Unavailable;

		return base.GetProductStatus (id);
	}

	public override void RestoreTransactions (System.Action<bool, List<PurchaseDatabase.Product>> response)
	{
		List<PurchaseDatabase.Product> unlockedProducts = new List<PurchaseDatabase.Product>();

		//Restore any unlocked non-consumable products
		foreach (PurchaseDatabase.Product product in PurchaseDatabase.instance.products.Values)
		{
			if (PlayerPrefs.HasKey("DummyPurchaseSystem-NonConsumable-"+product.id))
			{
				unlockedProducts.Add(product);
			}
		}

		if (response != null) response(true, unlockedProducts);
	}

	override protected IEnumerator PurchaseProductRoutine(string id, int quantity, System.Action<string, PurchaseResponse> responseDelegate)
	{
		// Stays Error for ids missing from the database, and those answer at once without the
		// one-second wait.
		PurchaseResponse response = PurchaseResponse.Error;

		if (PurchaseDatabase.instance.products.ContainsKey(id))
		{
			yield return CoroutineUtils.WaitForRealSeconds(1f);

			PurchaseDatabase.Product productInfo = PurchaseDatabase.instance.products[id];
			//Check if this is a non-consumable that's already been unlocked
			if (productInfo.type == PurchaseDatabase.Product.Type.NonConsumable &&
				PlayerPrefs.HasKey("DummyPurchaseSystem-NonConsumable-"+productInfo.id))
			{
				// A non-consumable that is already unlocked reports success again instead of being
				// bought a second time.
				responseDelegate(id, PurchaseResponse.Successful);
				yield break;
			}

			//Fake a successful purchase response
			response = PurchaseResponse.Successful;
		}

		responseDelegate(id, response);
	}

	#endregion
}
