using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Purchases through the OUYA store. The catalogue's product ids are the store's identifiers; a
/// product counts as available only once the store has listed it, and a product is owned when
/// the store's receipts name it.
/// </summary>
[AddComponentMenu("Purchase System/OUYA Purchase System")]
public class OUYAPurchaseSystem : PurchaseSystemBase
{
	/// <summary>
	/// Raised each time the store answers the product list request.
	/// </summary>
	public event Action onRequestProductsSuccess;

	HashSet<string> _storeProducts = new HashSet<string>();
	bool _purchasing;

	public override bool isSupported
	{
		get { return GameSession.isOuyaBuild; }
	}

	public static void CreateSystem()
	{
		// As with the dummy system, the component lives on the PurchaseDatabase's GameObject.
		if (!PurchaseSystem.hasInstance && PurchaseDatabase.hasInstance)
		{
			PurchaseSystemBase purchaseSystem = PurchaseDatabase.instance.gameObject.AddComponent<OUYAPurchaseSystem>();
			PurchaseSystem.RegisterSystem(purchaseSystem);
		}
	}

	#region implemented abstract members of PurchaseSystemBase

	public override void Initialise()
	{
		RefreshProducts(null);
	}

	public override void RefreshProducts(Action<bool> responseDelegate)
	{
		List<string> identifiers = new List<string>(PurchaseDatabase.instance.products.Keys);

		OuyaSDK.requestProductList(identifiers.ToArray(),
			listed =>
			{
				_storeProducts = new HashSet<string>(listed);
				if (onRequestProductsSuccess != null) onRequestProductsSuccess();
				if (responseDelegate != null) responseDelegate(true);
			},
			error =>
			{
				DebugUtils.LogError("OUYA product list request failed: " + error);
				errorMessage = error;
				if (responseDelegate != null) responseDelegate(false);
			});
	}

	public override bool IsProductAvailable(string id)
	{
		return _storeProducts.Contains(id) && base.IsProductAvailable(id);
	}

	public override ProductStatus GetProductStatus(string id)
	{
		return IsProductAvailable(id) ? ProductStatus.Available : ProductStatus.Unavailable;
	}

	/// <summary>
	/// Answers the catalogue products that the store's receipts name.
	/// </summary>
	public override void RestoreTransactions(Action<bool, List<PurchaseDatabase.Product>> response)
	{
		OuyaSDK.requestReceiptList(
			identifiers =>
			{
				List<PurchaseDatabase.Product> owned = new List<PurchaseDatabase.Product>();
				foreach (string identifier in identifiers)
				{
					PurchaseDatabase.Product product;
					if (PurchaseDatabase.instance.products.TryGetValue(identifier, out product))
					{
						owned.Add(product);
					}
				}
				if (response != null) response(true, owned);
			},
			error =>
			{
				DebugUtils.LogError("OUYA receipt request failed: " + error);
				errorMessage = error;
				if (response != null) response(false, new List<PurchaseDatabase.Product>());
			});
	}

	/// <summary>
	/// One purchase at a time: another request meanwhile is answered Busy. An id missing from the
	/// catalogue is an Error; a refusal by the store is Failed.
	/// </summary>
	protected override IEnumerator PurchaseProductRoutine(string id, int quantity, Action<string, PurchaseResponse> responseDelegate)
	{
		if (_purchasing)
		{
			responseDelegate(id, PurchaseResponse.Busy);
			yield break;
		}

		if (!PurchaseDatabase.instance.products.ContainsKey(id))
		{
			responseDelegate(id, PurchaseResponse.Error);
			yield break;
		}

		_purchasing = true;
		bool answered = false;
		PurchaseResponse response = PurchaseResponse.Error;

		OuyaSDK.requestPurchase(id,
			purchased => { response = PurchaseResponse.Successful; answered = true; },
			error => { errorMessage = error; response = PurchaseResponse.Failed; answered = true; });

		while (!answered)
		{
			yield return null;
		}

		_purchasing = false;
		responseDelegate(id, response);
	}

	#endregion
}
