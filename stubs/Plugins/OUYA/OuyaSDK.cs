// Stand-in for the OUYA SDK: OuyaSDK, the store side (in-app purchases). The store is reached but
// sells nothing: a product list request and a purchase always fail, and the receipt list holds
// only purchases that a host or a test marked through HostMarkPurchased.
using System;
using System.Collections.Generic;

public static class OuyaSDK
{
	public const string StoreUnavailable = "The OUYA store is not available";

	static readonly List<string> s_Receipts = new List<string>();

	public static bool isIAPInitComplete()
	{
		return true;
	}

	public static void requestProductList(string[] identifiers, Action<string[]> onSuccess, Action<string> onFailure)
	{
		onFailure(StoreUnavailable);
	}

	public static void requestPurchase(string identifier, Action<string> onSuccess, Action<string> onFailure)
	{
		onFailure(StoreUnavailable);
	}

	/// <summary>
	/// Answers with the identifiers of the products bought on this account.
	/// </summary>
	public static void requestReceiptList(Action<string[]> onSuccess, Action<string> onFailure)
	{
		onSuccess(s_Receipts.ToArray());
	}

	/// <summary>
	/// Host-facing: records that the account bought identifier, so that it shows in the receipts.
	/// </summary>
	public static void HostMarkPurchased(string identifier)
	{
		if (!s_Receipts.Contains(identifier))
		{
			s_Receipts.Add(identifier);
		}
	}

	/// <summary>
	/// Host-facing: forgets every marked purchase.
	/// </summary>
	public static void HostClearPurchases()
	{
		s_Receipts.Clear();
	}
}
