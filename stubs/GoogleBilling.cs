// Stand-in for the Google Play In-App Billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo) and its cross-platform wrapper (IAP, IAPProduct). This is a stand-in: Google Play
// is not here, so it answers unpaid. Billing is reported as supported, the store query finds no
// products and nothing owned, every purchase ends in the failed event, and a restore finds nothing.
// Only a test's own call to IAP.TestAcceptNextPurchase makes the next purchase succeed; no start,
// setting or environment variable does. As on a phone, answers arrive as events in a later frame,
// raised by a GoogleIABManager object the stand-in creates.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public class GoogleIAB {
	public static void setAutoVerifySignatures(bool shouldVerify) {
		Debug.Log("[billing stand-in] setAutoVerifySignatures " + shouldVerify);
	}
}

public class GoogleIABManager : MonoBehaviour {
	public static event Action billingSupportedEvent;
#pragma warning disable CS0067 // never raised here: billing is supported, queries and consumes are not failed
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;
#pragma warning restore CS0067

	readonly Queue<Action> pending = new Queue<Action>();

	// Queues an answer for the next frame on the live manager object, making one if needed. It is
	// looked up each time, since Engine.Reset forgets objects without destroying them.
	static void Post(Action answer) {
		GoogleIABManager manager = FindObjectOfType(typeof(GoogleIABManager)) as GoogleIABManager;
		if (manager == null) {
			manager = (GoogleIABManager)new GameObject("GoogleIABManager").AddComponent(typeof(GoogleIABManager));
		}
		manager.pending.Enqueue(answer);
	}

	void Update() {
		int n = pending.Count;
		for (int i = 0; i < n; i++) pending.Dequeue()();
	}

	// Calls each handler whose behaviour is still live: Engine.Reset forgets behaviours without
	// OnDisable, so their handlers stay subscribed.
	static void Raise(Delegate handlers, Action<Delegate> call) {
		if (handlers == null) return;
		HashSet<UnityEngine.Object> live = new HashSet<UnityEngine.Object>(Resources.FindObjectsOfTypeAll(typeof(MonoBehaviour)));
		foreach (Delegate h in handlers.GetInvocationList()) {
			UnityEngine.Object target = h.Target as UnityEngine.Object;
			if (!ReferenceEquals(target, null) && (target == null || (target is MonoBehaviour && !live.Contains(target)))) continue;
			call(h);
		}
	}

	internal static void BillingSupported() {
		Post(() => Raise(billingSupportedEvent, h => ((Action)h)()));
	}

	internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus, Action after) {
		Post(() => {
			after?.Invoke();
			Raise(queryInventorySucceededEvent, h => ((Action<List<GooglePurchase>, List<GoogleSkuInfo>>)h)(purchases, skus));
		});
	}

	internal static void PurchaseFailed(string error, Action after) {
		Post(() => {
			Raise(purchaseFailedEvent, h => ((Action<string>)h)(error));
			after?.Invoke();
		});
	}

	internal static void PurchaseSucceeded(GooglePurchase purchase, Action after) {
		Post(() => {
			Raise(purchaseCompleteAwaitingVerificationEvent, h => ((Action<string, string>)h)(purchase.originalJson, purchase.signature));
			Raise(purchaseSucceededEvent, h => ((Action<GooglePurchase>)h)(purchase));
			after?.Invoke();
		});
	}
}

public class GooglePurchase {
	public string productId;
	public string orderId;
	public string packageName;
	public string signature;
	public string originalJson;

	public GooglePurchase(Dictionary<string, object> dict) {
		productId = Field(dict, "productId");
		orderId = Field(dict, "orderId");
		packageName = Field(dict, "packageName");
		signature = Field(dict, "signature");
		originalJson = JsonSerializer.Serialize(dict);
	}

	static string Field(Dictionary<string, object> dict, string key) {
		object v;
		return dict.TryGetValue(key, out v) && v != null ? v.ToString() : null;
	}
}

public class GoogleSkuInfo {
	public string productId;
	public string title;
	public string price;
	public string description;
}

public class IAPProduct {
	public string productId;
	public string title;
	public string price;
	public string description;
}

public static class IAP {
	const string Unavailable = "Purchase unavailable: no billing service on this device";

	// Set only by TestAcceptNextPurchase; used up by the next purchase.
	static bool acceptNext;
	static string acceptOrderId;
	static string acceptPackageName;

	public static void init(string key) {
		Debug.Log("[billing stand-in] init: billing supported, nothing owned");
		GoogleIABManager.BillingSupported();
	}

	// The store lists the asked products; the player owns none of them.
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler) {
		Debug.Log("[billing stand-in] query inventory (" + string.Join(", ", androidSkus ?? new string[0]) + "): nothing owned");
		List<GoogleSkuInfo> skus = new List<GoogleSkuInfo>();
		List<IAPProduct> products = new List<IAPProduct>();
		foreach (string sku in androidSkus ?? new string[0]) {
			skus.Add(new GoogleSkuInfo { productId = sku });
			products.Add(new IAPProduct { productId = sku });
		}
		GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(), skus, () => completionHandler?.Invoke(products));
	}

	public static void purchaseConsumableProduct(string productId, Action<bool> completionHandler) {
		Purchase(productId, completionHandler);
	}

	public static void purchaseNonconsumableProduct(string productId, Action<bool> completionHandler) {
		Purchase(productId, completionHandler);
	}

	public static void restoreCompletedTransactions(Action<string> completionHandler) {
		Debug.Log("[billing stand-in] restore transactions: nothing to restore");
	}

	// Test-only: the next purchase succeeds with a purchase for the asked product, this order id and
	// this package name (pass the game's bundle identifier, which the game checks). One purchase only.
	public static void TestAcceptNextPurchase(string orderId = "test-order", string packageName = "") {
		acceptNext = true;
		acceptOrderId = orderId;
		acceptPackageName = packageName;
	}

	static void Purchase(string productId, Action<bool> completionHandler) {
		if (!acceptNext) {
			Debug.Log("[billing stand-in] purchase " + productId + ": failed (" + Unavailable + ")");
			GoogleIABManager.PurchaseFailed(Unavailable, () => completionHandler?.Invoke(false));
			return;
		}
		acceptNext = false;
		Dictionary<string, object> json = new Dictionary<string, object>();
		json["productId"] = productId;
		json["orderId"] = acceptOrderId;
		json["packageName"] = acceptPackageName;
		json["purchaseState"] = 0;
		json["signature"] = "test-signature";
		GooglePurchase purchase = new GooglePurchase(json);
		Debug.Log("[billing stand-in] purchase " + productId + ": accepted by test (order " + acceptOrderId + ")");
		GoogleIABManager.PurchaseSucceeded(purchase, () => completionHandler?.Invoke(true));
	}
}
