/*
 * Runs Google Play in-app billing for the game. It requests product data, starts purchases, checks
 * each returned purchase against the bundle id and the requested product, and then has a server
 * confirm the receipt before telling Main. Plugin events subscribed in OnEnable reach the IAB_
 * handlers, which feed productListReceivedEvent, purchaseSuccessful and purchaseFailed. A checked
 * purchase saves its signature, JSON and ids through Main's PlayerPrefsCrypt calls, and
 * crValidateReceipt reads them back, so validation also runs from Start when they are still
 * stored. Every purchase outcome reported here passes through PurchaseFinished, which clears those
 * values and calls the handler given to Purchase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Main_StoreKit : MonoBehaviour {
    
    /// <summary>
    /// With the limit at 0, retryCount &lt; retryPurchaseMax is never true, so purchaseFailed hands
    /// every failure straight to PurchaseFinished and PurchaseRetry is not reached.
    /// </summary>
    const int retryPurchaseMax = 0; // NOTE: Google Doesn't like retries.
    
    [System.NonSerialized]
    public bool canMakePayments = false;
    [System.NonSerialized]
    public bool bPurchaseInProgress = false;
    [System.NonSerialized]
    public bool bRequestInProgress = false;
    [System.NonSerialized]
    public bool bRequestQueued = false;

    /// <summary>
    /// Gates the detailed Debug.Log calls; nothing in this class sets it, so it stays false unless
    /// set elsewhere.
    /// </summary>
    bool VerboseLog;
    /// <summary>
    /// Product id remembered for the editor-only fake purchase run by EditorTestPurchase.
    /// </summary>
    string testIAPID;
    
    [System.NonSerialized]
    public bool bProductListReceived = false;
    
    [System.NonSerialized]
    public string currentPurchaseID = string.Empty;
    
    /// <summary>
    /// Callback from the latest accepted Purchase call; PurchaseFinished passes it the error text,
    /// which is null on success.
    /// </summary>
    System.Action<string, IAPErrorType> purchaseHandler;
    
    int retryCount = 0;
    
    [System.NonSerialized]
    public int requestProductsRetry = 0;
    
    [System.NonSerialized]
    public List<GoogleSkuInfo> lProductList = new List<GoogleSkuInfo>();
    
    string StoreName = "Google Play Store";
    
    Main main;
    
    void Awake() {
        // Main supplies the bundle id, encrypted preference storage and the unlock calls used
        // below.
        main = FindObjectOfType(typeof(Main)) as Main;

        string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        IAP.init (base64EncodedPublicKey);
        // Has the plugin check purchase signatures on the device, in addition to the server check
        // in crValidateReceipt.
        GoogleIAB.setAutoVerifySignatures(true);
    }
    
    IEnumerator Start()
    {
        // The one-second wait lets Awake and OnEnable finish first; crValidateReceipt without a
        // forced result then only acts if a receipt saved by purchaseSuccessful was never cleared
        // by PurchaseFinished.
        yield return new WaitForSeconds(1);
        StartCoroutine (crValidateReceipt());
    }
    
    void RequestProductsRetry(float timer = 5.0f) {
        // Don't Retry if we're in progress
        if(bRequestInProgress) return;
        
        // Retries happen; try again
        Debug.Log("StoreKit::Retry Product List in "+timer+" seconds");
        // Cancelling first keeps at most one scheduled RequestProducts pending, so repeated
        // retries do not stack.
        CancelInvoke("RequestProducts");
        Invoke("RequestProducts",timer);
    }
    
    /// <summary>
    /// The callback only logs each product; unlocks come from RestorePurchase when the inventory
    /// query reports owned purchases.
    /// </summary>
    public void RestorePurchases()
    {
        // Restores all consumables from store.
        IAP.restoreCompletedTransactions((productId) => {
            Debug.Log("restored purchased product: "+productId);
        });   
    }
    
    public void RestorePurchase(string sku)
    {
        // Restores individual consumables
        switch(sku)
        {
            // Only these two products are restored; any other sku, such as the bbucks packs, falls
            // through the switch unchanged.
            case "unlimited_hearts":
                // The ownership check makes duplicate restores harmless, since each purchase in an
                // inventory result calls this again.
                if(!main.Owns_UnlimitedHearts)
                { 
                    Debug.Log ("[StoreKit] Restoring Purchase: "+sku);
                    main.IAP_Bought_UnlimitedHearts(true);
                }
                break;
            
            case "every_upgrade":
                if(!main.Owns_EveryUpgrade) 
                {
                    Debug.Log ("[StoreKit] Restoring Purchase: "+sku);
                    main.IAP_Bought_EveryUpgrade(true);
                }
                break;
        }
    }
    
    public void RequestProducts() {
        // Clears any pending retry so a direct call and a scheduled one do not both fire.
        CancelInvoke("RequestProducts");

        if (!canMakePayments)
        {
            if(VerboseLog) Debug.Log(string.Format("StoreKit::RequestProducts: canMakePayments: {0} exiting", canMakePayments));
            return;
        }
        
        // Retry if we don't have internet
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            // With no network the request is not sent; it is rescheduled in 10 seconds and repeats
            // until reachability returns.
            RequestProductsRetry(10f);
            return;
        }
        
        if(VerboseLog) Debug.Log(string.Format("StoreKit::RequestProducts: bRequestInProgress: {0} bRequestQueued: {1}", bRequestInProgress, bRequestQueued));
        // A second call while one is outstanding is folded into a single queued follow-up rather
        // than sent at once.
        if (bRequestInProgress) {
            bRequestQueued = true;
            return;
        }
        bRequestInProgress = true;
        
        // The editor has no store, so the list is marked as received and no request goes out.
        if (Application.isEditor)
        {
            bRequestInProgress = false;
            bProductListReceived = true;
            return;
        }
        
        List<string> productIDs = new List<string>{
            "bbucks_1500",
            "bbucks_3500b",
            "bbucks_9000",
            "bbucks_20000",
            "bbucks_50000",
            "every_upgrade",
            "unlimited_hearts",
        };
        
        List<string> skusToQuery = productIDs;
        // The same ids are sent twice as separate arrays, as the two parameters of
        // IAP.requestProductData.
        List<string> productIDsToQuery = new List<string>(skusToQuery);
        
        // Request Product Data from StoreKit
        requestProductsRetry++;
        // The callback only logs; the list actually arrives through the queryInventory events,
        // which end the request in productListRequestDone.
        IAP.requestProductData(productIDsToQuery.ToArray(), skusToQuery.ToArray(),
                               productList => {
            if(VerboseLog) Debug.Log("StoreKit::requestProductData success: "+(productList != null));
        });
    }
    
    void PurchaseRetry() {
        retryCount++;
        Debug.Log("StoreKit::purchaseConsumableProduct Retry: "+currentPurchaseID);
        // Retries the saved currentPurchaseID always as a consumable, whatever kind the original
        // purchase was.
        IAP.purchaseConsumableProduct(currentPurchaseID, 
           didSucceed => {
            if(VerboseLog) Debug.Log("StoreKit::IAP.purchaseConsumableProduct Retry didSucceed: "+didSucceed);
        });
    }
    
    public void Purchase(string id, bool IsConsumable, System.Action<string, IAPErrorType> _purchaseHandler) {
        // Puts the request and purchase flags into a ready state before the editor branch and the
        // guards below.
        bRequestInProgress = false;
        bProductListReceived = true;
        canMakePayments = true;
        bPurchaseInProgress = false;

        if (Application.isEditor)
        {
            // In the editor the handler and id are kept and EditorTestPurchase runs after one
            // second instead of contacting the store.
            purchaseHandler = _purchaseHandler;
            testIAPID = id;
            Invoke("EditorTestPurchase", 1.0f);
            return;
        }
        
        // Can't purchase unless our list is available
        if (!bProductListReceived && !bRequestInProgress) {
            // Starts a fresh product request, then tells the caller at once that the purchase
            // could not begin.
            RequestProducts();
            _purchaseHandler(string.Concat("Trouble connecting to ", StoreName, ".  Please check your Internet connection and try again."), IAPErrorType.normal);
            return;
        }
        
        // Our request is still in progress, alert the user it's still in progress.
        if (bRequestInProgress) {
            // The flag is cleared first so the RequestProducts call below is sent instead of only
            // being queued.
            bRequestInProgress = false;
            RequestProducts();
            _purchaseHandler(string.Concat("Waiting for product data from ", StoreName, ". Please try again in a few moments."), IAPErrorType.normal);
            return;
        }

        // Refuses a second purchase until PurchaseFinished clears the flag.
        if (bPurchaseInProgress) {
            _purchaseHandler("Purchase already in progress. Please try again in a few moments.", IAPErrorType.normal);
        	return;
        }
        
        bPurchaseInProgress = true;
        purchaseHandler = _purchaseHandler;
        
        // Initiate In-App Purchase 
        currentPurchaseID = id;
        // A new purchase starts with a fresh retry count for purchaseFailed.
        retryCount = 0;
        
        Debug.Log("StoreKit::purchaseConsumableProduct: "+currentPurchaseID);
        
        // Both calls only log their callback; the result arrives through the purchase succeeded
        // and failed events.
        if (IsConsumable) {
            IAP.purchaseConsumableProduct(currentPurchaseID,
                didSucceed => {
                if(VerboseLog) Debug.Log("StoreKit::IAP.purchaseConsumableProduct didSucceed: "+didSucceed);
            });
        } else {
            IAP.purchaseNonconsumableProduct(currentPurchaseID,
                                    didSucceed => {
                if(VerboseLog) Debug.Log("StoreKit::IAP.purchaseNonconsumableProduct didSucceed: "+didSucceed);
            });
        }
        
    }
    
    void EditorTestPurchase() {
        // fake an Android Purchase with wrong key for testing
        currentPurchaseID = testIAPID;
        Dictionary<string, object> json = new Dictionary<string, object>();
        json["productId"] = testIAPID;
        json["orderId"] = "android_test_id";
        // The package name and currentPurchaseID match what purchaseSuccessful checks, so the fake
        // purchase passes; its non-empty signature then lets crValidateReceipt reach its editor
        // branch and report success.
        json["packageName"] = main.bundleIdentifier;
        json["signature"] = "bogus";
        GooglePurchase purchase = new GooglePurchase(json);
        
        IAB_purchaseSucceededEvent(purchase);
    }
    
    float timePausedStart;
    
    void OnApplicationPause(bool pause) {
        // Track pause times
        if (pause) {
            // Real time keeps counting while the app is paused, so the difference on resume is the
            // time spent away.
            timePausedStart = Time.realtimeSinceStartup;
        }
        
        if(!pause && !bPurchaseInProgress) {
            // Check for elapsed time
            float elapsedTime = Time.realtimeSinceStartup-timePausedStart;
            // Example: paused at 100 s and resumed at 170 s gives 70 s, which is over 60, so the
            // product list is requested again.
            if(elapsedTime > 60) {
                RequestProducts();
            }
        }
    }
    
    void productListRequestDone() {
        Debug.Log(string.Format("StoreKit::productListRequestDone: bRequestInProgress: {0} bRequestQueued: {1}", bRequestInProgress, bRequestQueued));
        // Clearing the flag before the queued call lets RequestProducts send a new request instead
        // of queueing again.
        bRequestInProgress = false;
        if (bRequestQueued) {
            bRequestQueued = false;
            RequestProducts();
        } else if (!bProductListReceived) {
            // Without a queued call and without a list, a retry runs in 5 seconds; after a
            // received list nothing more happens.
            RequestProductsRetry(5.0f);
        }
    }
    
    #region Google IAB
    
    void OnEnable() {
        // Listen to all events
		GoogleIABManager.billingSupportedEvent += IAB_billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += IAB_billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += IAB_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += IAB_queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += IAB_purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += IAB_purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += IAB_purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += IAB_consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += IAB_consumePurchaseFailedEvent;
    }
    
    
    void OnDisable() {
        // Remove all event handlers
		GoogleIABManager.billingSupportedEvent -= IAB_billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= IAB_billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= IAB_queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= IAB_queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= IAB_purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= IAB_purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= IAB_purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent -= IAB_consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= IAB_consumePurchaseFailedEvent;
    }
    
	void PurchaseFinished(string error, IAPErrorType errorType, string productIdentifier, string transactionIdentifier = null) {
	    // Clear save - we want to always start purchase attempt with a fresh slate
	    bPurchaseInProgress = false;
        
        // Clearing the saved receipt means crValidateReceipt, including the one run from Start,
        // finds nothing left to validate.
        main.PlayerPrefsCrypt_SetString("p_base64Receipt", string.Empty);
        main.PlayerPrefsCrypt_SetString("p_signature", string.Empty);
        main.PlayerPrefsCrypt_SetString("p_json", string.Empty);
        main.PlayerPrefsCrypt_SetString("p_transId", string.Empty);
        main.PlayerPrefsCrypt_SetString("p_productId", string.Empty);

		// Without a handler only errors are logged; a success still reaches Main below.
		if (purchaseHandler != null)
		{
			purchaseHandler(error, errorType);
		}
		else if (error != null)
		{
            Debug.LogWarning ("Purchase Error: "+error);
		}
		
        // Main unlocks the item only when there is no error and a product id was given, which only
        // the crValidateReceipt success paths provide.
        if (error == null && !string.IsNullOrEmpty(productIdentifier)) {
            main.IAP_purchaseSucceededEvent(productIdentifier);
        }
	}
    
    public void productListRequestFailed(string error) {
        // A failure forgets any earlier list, so productListRequestDone schedules a retry unless
        // another request is queued.
        bProductListReceived = false;
        
        Debug.Log("StoreKit::productListRequestFailed: "+error);
        productListRequestDone();
    }
    
    public void productListReceivedEvent<T>(List<T> productList) {
		// An empty list is stored but does not count as received, so productListRequestDone
		// retries it.
		if (productList.Count > 0) {
			// Reset our request attempts on success
			requestProductsRetry = 0;
			bProductListReceived = true;
		}
		Debug.Log("StoreKit::productListReceivedEvent total products received: " + productList.Count);
		lProductList = new List<GoogleSkuInfo>(productList as List<GoogleSkuInfo>);
        productListRequestDone();
    }
    
    public void purchaseSuccessful(object trans) {
        if(VerboseLog) Debug.Log("StoreKit::purchase success: "+trans);
        
		// Both checks must hold: the package must equal Main's bundle id and the product must be
		// the one Purchase asked for.
		var purchase = trans as GooglePurchase;
        
        // Verify the receipt
        
		bool verified = true;
		if (purchase.packageName != main.bundleIdentifier) {
			if(VerboseLog) Debug.Log(string.Format("StoreKit::bid: {0} != {1}", purchase.packageName, main.bundleIdentifier));
			verified = false;
		}
		if (purchase.productId != currentPurchaseID) {
			if(VerboseLog) Debug.Log(string.Format("StoreKit::productId: {0} != {1}", purchase.productId, currentPurchaseID));
			verified = false;
		}
        
		if (!verified) {
            // The product id is null here, so PurchaseFinished reports the error without unlocking
            // anything.
            PurchaseFinished(string.Format("{0} (Invalid Purchase)", "Your purchase could not be validated with the "+StoreName+"."), IAPErrorType.validate, null);
			return;
		}
        
		// Do something with the purchase
        main.PlayerPrefsCrypt_SetString("p_signature", purchase.signature);
        // These values stay saved until PurchaseFinished clears them, so an interrupted validation
        // can run again from Start.
        main.PlayerPrefsCrypt_SetString("p_json", purchase.originalJson);
        main.PlayerPrefsCrypt_SetString("p_transId", purchase.orderId);
        main.PlayerPrefsCrypt_SetString("p_productId", purchase.productId);
        
        if (main.loadingScreen != null) {
            main.loadingScreen.Message = "One Moment...";
        }
        
        // The forced result makes crValidateReceipt report through PurchaseFinished even if the
        // signature is missing.
        StartCoroutine(crValidateReceipt(true));
    }
    
    public void purchaseFailed(string error) {
        Debug.Log(string.Format("StoreKit::purchase failed retry: {0} error: {1}", retryCount, error));
        if(retryCount < retryPurchaseMax) {
            PurchaseRetry();
        } else {
    		PurchaseFinished(error, IAPErrorType.normal, null);
        }
    }
    
	void IAB_billingSupportedEvent()
	{
		canMakePayments = true;
		RequestProducts();
		Debug.Log("StoreKit::IAB_billingSupportedEvent canMakePayments: "+canMakePayments);
	}

	void IAB_billingNotSupportedEvent(string error)
	{
		canMakePayments = false;
		Debug.Log("StoreKit::IAB_billingNotSupportedEvent: " + error);
	}

	void IAB_queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> productList)
	{
		// The product list is handled first; each owned purchase is then restored, and
		// RestorePurchase ignores ids it does not know.
		productListReceivedEvent(productList);

		if(VerboseLog) Debug.Log(string.Format("StoreKit::queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, productList.Count));

		// Already owned, restore the purchase
		foreach (var purchase in purchases)
    	{
			RestorePurchase(purchase.productId);
		}
	}

	void IAB_queryInventoryFailedEvent(string error)
	{
		productListRequestFailed(error);
	}
	
	void IAB_purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
	{
		Debug.Log("StoreKit::IAB_purchaseCompleteAwaitingVerificationEvent.");
	}

	void IAB_purchaseSucceededEvent(GooglePurchase purchase)
	{
        if(VerboseLog) Debug.Log("StoreKit::IAB_purchaseSucceededEvent: "+purchase);
        purchaseSuccessful(purchase);
	}

	void IAB_purchaseFailedEvent(string error)
	{
	    Debug.Log("StoreKit::IAB_purchaseFailedEvent: "+error);
	    // Any error text containing "canceled", in any case, counts as a user cancel and is never
	    // retried.
	    if (error.ToLower().Contains("canceled"))
	    {
	        PurchaseFinished(error, IAPErrorType.cancel, null);
	    }
	    else
	    {
		    purchaseFailed(error);
		}
	}

	void IAB_consumePurchaseSucceededEvent(GooglePurchase purchase)
	{
	}

	void IAB_consumePurchaseFailedEvent(string error)
	{
	}
    
    #endregion  
    
    #region Google Purchase Validation
    IEnumerator crValidateReceipt(bool bForceResult = false) {
        // All values come from the encrypted preferences written by purchaseSuccessful, not from
        // the purchase object.
        string signature = main.PlayerPrefsCrypt_GetString("p_signature", string.Empty);
        string transactionIdentifier = main.PlayerPrefsCrypt_GetString("p_transId", string.Empty);
        string productIdentifier = main.PlayerPrefsCrypt_GetString("p_productId", string.Empty);
        
        // An empty signature means nothing was saved; only a forced call reports this as a
        // failure.
        if (string.IsNullOrEmpty(signature)) {
            if(VerboseLog) Debug.Log("StoreKit::crValidateReceipt: Skipping, nothing to validate");
            if (bForceResult) {
                PurchaseFinished(string.Format("{0} (Missing signature)", "Your purchase could not be validated with the "+StoreName+"."), IAPErrorType.validate, null, null);
            }
            yield break;
        }
        bPurchaseInProgress = true;
        
        if(VerboseLog) Debug.Log("StoreKit::Validating Transaction Signature: " + signature);

        // Build parameters to send to server to validate receipt
        if (Application.isEditor)
        {
            // The editor skips the server and reports success with the saved product id.
            yield return new WaitForSeconds(1.0f);
            Debug.Log ("[EDITOR] Skipping Validation");
            transactionIdentifier = "EDITOR_TEST_PURCHASE";
            PurchaseFinished(null, IAPErrorType.none, productIdentifier, transactionIdentifier);
            yield break;
        }
        
        string jsonMsg = main.PlayerPrefsCrypt_GetString ("p_json", string.Empty);
        
        bPurchaseInProgress = true;
        
        var form = new WWWForm();
        form.AddField("signature", signature);
        form.AddField("json", jsonMsg);
        
        WWW www = null;
        bool bComplete = false;
        
        // Network errors and replies without a status field wait 2 seconds and try again, with no
        // limit on attempts.
        do {
            // The previous attempt's request is disposed before a new one is made, so only one is
            // ever held.
            if (www != null) {
                www.Dispose();
                www = null;
            }
            www = new WWW("https://iap-validation.example/validateIAB.php", form);
            yield return www;
            
            if (www.error != null) {
                Debug.Log(string.Format("StoreKit::crValidateReceipt WWW Error: {0} (Retrying)", www.error));
                yield return new WaitForSeconds(2);
                continue;
            }
                
            // Parse returning data
            Hashtable json = (Hashtable)QuameFen.JsonDecodeUTF8(www.bytes);
            if (json == null || !json.ContainsKey("status")) {
                Debug.Log(string.Format("StoreKit::crValidateReceipt Invalid JSON Returned: {0} (Retrying)", www.text));
                yield return new WaitForSeconds(2);
                continue;
            }
            
            // Validation needs both a true status and the signature echoed back unchanged; either
            // one failing ends the purchase with a validate error.
            bool status = QuameFen.GetField<bool>(json, "status");
            string sigBack = QuameFen.GetField<string>(json, "signature");
            
            // Ensure the signature matches
            bool sigMatch = sigBack == signature;
            
            // Fail if something went wrong
            if (!status || !sigMatch) {
                PurchaseFinished(string.Format("{0} (Status: {1}-{2})", "Your purchase could not be validated with the "+StoreName+".", status, sigMatch), IAPErrorType.validate, null, null);
                www.Dispose();
                yield break;
            }
         
            // If we got here, the transaction was validated
            bComplete = true;
        } while(!bComplete);
        
        // Reached only after a reply with a true status and a matching signature, so the product
        // id is passed on and Main unlocks it.
        PurchaseFinished(null, IAPErrorType.none, productIdentifier, transactionIdentifier);
        
        www.Dispose();
    }
    #endregion
}
