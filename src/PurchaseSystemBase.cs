using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//Abstract purchase system for managing non-connected in-app purchases
public abstract class PurchaseSystemBase : MonoBehaviour
{
	#region public functions

	public abstract bool isSupported
	{
		get;
	}

	//Perform any necessary setup functions after the purchase system is created
	public abstract void Initialise();

	public string errorMessage { get; protected set; } //Possible error message from the last purchase

	void Start()
	{
		// Null until Start runs on this component.
		errorMessage = "Unknown error";
	}

	public virtual ProductStatus GetProductStatus(string id)
	{
		// Offline default: any catalogue id counts as available, with no platform filtering.
		if (PurchaseDatabase.instance.products.ContainsKey(id)) return ProductStatus.Available;
		return ProductStatus.Unavailable;
	}

	public virtual bool IsProductAvailable(string id)
	{
		return PurchaseDatabase.instance.products.ContainsKey(id);
	}

	public virtual string GetProductDescription(string id)
	{
		if (PurchaseDatabase.instance.products.ContainsKey(id)) return PurchaseDatabase.instance.products[id].description;
		return null;
	}

	//Price with a currency sign!
	public virtual string GetProductFormattedPrice(string id)
	{
		// The sign is always "$": price "0.99" gives "$0.99".
		if (PurchaseDatabase.instance.products.ContainsKey(id)) return "$"+PurchaseDatabase.instance.products[id].price;
		return null;
	}

	//Price without a currency sign
	public virtual string GetProductPrice(string id)
	{
		if (PurchaseDatabase.instance.products.ContainsKey(id)) return PurchaseDatabase.instance.products[id].price;
		return null;
	}

	//Hook to poll for product pricing, but uneccessary for offline version
	public virtual void RefreshProducts(Action<bool> responseDelegate)
	{
		// Called synchronously, before this method returns.
		responseDelegate (true); //Always succeeds
	}

	public Coroutine PurchaseProduct(string id, int quantity, Action<string, PurchaseResponse> responseDelegate)
	{
		// The coroutine runs on this component. Deactivating or destroying its GameObject stops it
		// before the callback fires.
		return StartCoroutine(PurchaseProductRoutine(id, quantity, responseDelegate));
	}


	public abstract void RestoreTransactions(Action<bool, List<PurchaseDatabase.Product>> response);

	#endregion

	#region private functions

	//Run the purchase process through a coroutine
	protected abstract IEnumerator PurchaseProductRoutine (string id, int quantity, Action<string, PurchaseResponse> responseDelegate);

	#endregion
}
