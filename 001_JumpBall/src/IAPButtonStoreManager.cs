/*
 * Wraps Unity IAP in one shared store listener. Building the static instance loads the default
 * product catalog, registers its products with the purchasing module and starts asynchronous
 * initialization. OnInitialized stores the controller and extensions, sets isInitialComplete and
 * raises onInitialCompleteEvent once. A purchase runs InitiatePurchase, then the store, then
 * ProcessPurchase and IAPPurchaseComplete. That last step finishes the native payment queue,
 * reports the receipt for analytics and sends it to the server through UserManager, whose answer
 * reaches the store UI through onVerifyIAPPurchase. Failure and restore handlers also finish the
 * payment queue and report to StoreSkinController.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

using Store;

public class IAPButtonStoreManager : IStoreListener
{
    /// <summary>
    /// Built by the type initializer, so the constructor, and with it UnityPurchasing.Initialize,
    /// runs once, the first time the class is used.
    /// </summary>
    private static IAPButtonStoreManager instance = new IAPButtonStoreManager();

    private ProductCatalog catalog;

    /// <summary>
    /// Set only in OnInitialized; code that subscribes to onInitialCompleteEvent after that point
    /// must check this flag, because the event is raised only once.
    /// </summary>
    public bool isInitialComplete = false;
    public delegate void OnInitialComplete();
    public event OnInitialComplete onInitialCompleteEvent;
    /// <summary>
    /// Callback for RestoreIAP, receiving the store's boolean restore result.
    /// </summary>
    public delegate void RestoreDelegate(bool isOK);

    // Unity IAP objects 
    protected IStoreController controller;
    /// <summary>
    /// Both stay null until OnInitialized; the members that use them either check for null first or
    /// assume initialization has finished.
    /// </summary>
    protected IExtensionProvider extensions;

    private const string transactionKey = "IAP_TRANSACTION_PROGRESS";

    //ctor
    private IAPButtonStoreManager()
    {
        Debug.Log("IAP_LOG IAPButtonStoreManager");
        catalog = ProductCatalog.LoadDefaultCatalog();

        var module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

        var builder = ConfigurationBuilder.Instance(module);

        // Adds every catalog product to the builder; the two logging loops below print the catalog
        // ids and then the builder's id and store-specific id pairs, so the two lists can be
        // compared.
        IAPConfigurationHelper.PopulateConfigurationBuilder(ref builder, catalog);
        Debug.LogFormat("IAP_LOG IAPButtonStoreManager catalog Count:{0}", catalog.allProducts.Count);
        foreach(ProductCatalogItem item in catalog.allProducts){
            Debug.LogFormat("IAP_LOG IAPButtonStoreManager catalog:{0}", item.id);
        }

        Debug.LogFormat("IAP_LOG IAPButtonStoreManager Products Count:{0}", builder.products.Count);
        foreach(ProductDefinition item in builder.products){
            Debug.LogFormat("IAP_LOG IAPButtonStoreManager product:{0},{1}", item.id, item.storeSpecificId);
        }
        // Asynchronous: the outcome comes back on this object through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    //public Instance
    public static IAPButtonStoreManager Instance
    {
        get { return instance; }
    }

    public IStoreController StoreController
    {
        get { return this.controller; }
    }

    public IExtensionProvider ExtensionProvider
    {
        get { return this.extensions; }
    }

    /// <summary>
    /// Matches catalog item ids and works before initialization, because the catalog is loaded in
    /// the constructor.
    /// </summary>
    public bool HasProductInCatalog(string productID)
    {
        foreach (ProductCatalogItem item in catalog.allProducts) {
            if(item.id == productID){
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Treats the argument as a store-specific id, not a catalog id; returns null before
    /// initialization or for a null or empty id.
    /// </summary>
    public Product GetProduct(string productID)
    {
        if (this.controller != null && this.controller.products != null && !String.IsNullOrEmpty(productID)){
            return this.controller.products.WithStoreSpecificID(productID);
        }
        return null;
    }

    /// <summary>
    /// True when no handler is subscribed to onInitialCompleteEvent.
    /// </summary>
    public bool isInitialCompleteNull()
    {
		if (onInitialCompleteEvent == null) {
			return true;
		}
		else {
			return false;
		}
    }

    /// <summary>
    /// Needs initialization to have finished, since extensions is null until OnInitialized; uses
    /// the Apple restore API and passes its boolean result straight to the delegate.
    /// </summary>
    public void RestoreIAP(RestoreDelegate restoreDelegate)
    {
        extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) => { 
            if(result){
                Debug.LogFormat("IAP_LOG RestoreTransactions:{0}", result);
                restoreDelegate(true);
            }else{
                Debug.Log("IAP_LOG Restoration failed.");
                restoreDelegate(false);
            }
        }); 
    }
    
    /// <summary>
    /// Without a controller, the failure goes through OnPurchaseFailed with a null product and
    /// PurchasingUnavailable, so the UI still receives a result.
    /// </summary>
    public void InitiatePurchase(string productID)
    {
        if (this.controller == null)
        {
            Debug.LogError("IAP_LOG Purchase failed because Purchasing was not initialized correctly");
            OnPurchaseFailed(null, PurchaseFailureReason.PurchasingUnavailable);
            return;
        }
        this.controller.InitiatePurchase(productID);
    }

    /// <summary>
    /// Removes every subscriber at once; OnInitialized then raises nothing.
    /// </summary>
    public void ClearInitialCompleteEvent(){
        onInitialCompleteEvent = null;
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP_LOG OnInitialized");
        this.controller = controller;
        this.extensions = extensions;

        // Set before the event is raised, so handlers that read isInitialComplete see true.
        isInitialComplete = true;

        Debug.LogFormat("IAP_LOG OnInitialized Products Count:{0}", this.controller.products.all.Length);
        foreach(Product item in this.controller.products.all){
            Debug.LogFormat("IAP_LOG OnInitialized product:{0},{1}", item.definition.id, item.definition.storeSpecificId, item.metadata.localizedTitle);
        }

        //is inital complete, then do event.
        if (onInitialCompleteEvent != null ){
            onInitialCompleteEvent();
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    { 
         Debug.LogError(string.Format("IAP_LOG Purchasing failed to initialize. Reason: {0}", error.ToString()));
    }

    public void PurchaseProduct(string productId)
    {
        Debug.Log("IAP_LOG IAPButton.PurchaseProduct() with product ID: " + productId);
        InitiatePurchase(productId);
    }

    /// <summary>
    /// Returns Complete at once, so Unity IAP treats the transaction as finished while the server
    /// check goes on through IapBuy.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log(string.Format("IAP_LOG IAPButton.ProcessPurchase(PurchaseEventArgs {0} - {1})", e, e.purchasedProduct.definition.id));

        IAPPurchaseComplete(e.purchasedProduct);

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {	
        // Finishes the native payment queue before the UI hears of the failure.
        iOSEvtebexPlugins.FinishPaymentQueue();

        IAPPurchaseFail(product, reason);
    }

    public void IAPPurchaseComplete(Product product)
    {
        // Finish IAP
        iOSEvtebexPlugins.FinishPaymentQueue();

        Debug.LogFormat("IAP_LOG transactionID:{0}, definition:{1}",
                        product.transactionID,
                        product.definition.ToString());
        
        // A purchase without a receipt stops after the log line: no report, no tracking and no
        // server call.
        if(product.hasReceipt){
            Debug.LogFormat("IAP_LOG receipt:{0}", product.receipt);

            var json = LitJson.JsonMapper.ToObject(product.receipt);
            // Unity IAP receipts are JSON whose Payload field holds the store's own receipt, and
            // that payload is what the payment report receives.
            string payloadReceipt = json["Payload"].ValueAsString();

            // The region name depends on which RestApi instance is active; for example, when
            // Instance is SingaporeInstance the region is Singapore, and any other instance gives
            // Unknown.
            string region = string.Empty;
            if (RestApi.RestApi.Instance == RestApi.RestApi.OregonInstance) {
                region = "Oregon";
            } else if (RestApi.RestApi.Instance == RestApi.RestApi.SingaporeInstance) {
                region = "Singapore";
            } else if (RestApi.RestApi.Instance == RestApi.RestApi.IrelandInstance) {
                region = "Ireland";
            } else {
                region = "Unknown";
            }

            DortevoReport.LogPaymentWithPlayerId(UserDao.Instance.UserId, region, payloadReceipt);
            AppsFlyer.setIsSandbox(false);
            Dictionary<string, string> eventValues = new Dictionary<string,string>();
            eventValues["af_content_id"] = product.definition.storeSpecificId ;
            eventValues["af_content_type"] = "category_a" ;
            // Revenue is sent as the localized price string, which may include a currency symbol;
            // the numeric localizedPrice is only logged.
            eventValues["af_revenue"] = product.metadata.localizedPriceString;
            eventValues["af_currency"] = product.metadata.isoCurrencyCode ;
            eventValues["af_quantity"] = "1" ;
            
            Debug.LogFormat("localizedPriceString={0},localizedPrice={1}", product.metadata.localizedPriceString, product.metadata.localizedPrice);
            AppsFlyer.trackRichEvent ("af_purchase", eventValues);
            
            
            setTransaction(product.transactionID, product.receipt);
            // The server's verdict arrives later through onVerifyIAPPurchase, together with the
            // transaction id.
            UserManager.Instance.IapBuy(product.receipt, product.transactionID, 
                                onVerifyIAPPurchase
            );
        }
    }

    void setTransaction(string transactionID, string receipt) 
    {
    }
    void finishTransaction(string transactionID) 
    {
    }
    void RestoreTransaction()
    {
    }

    /// <summary>
    /// finishTransaction runs only on success; the store UI, if it exists, gets the result either
    /// way, with Unknown as the reason.
    /// </summary>
    public void onVerifyIAPPurchase(bool isOK, string transactionID){
        if (isOK) {
            finishTransaction(transactionID);
        }
        if(null != StoreSkinController.Instance){
            StoreSkinController.Instance.onIAPBuyResult(isOK, PurchaseFailureReason.Unknown);
        }

    }


    /// <summary>
    /// Accepts a null product, as InitiatePurchase sends, and logs "null" in its place.
    /// </summary>
    public void IAPPurchaseFail(Product product, PurchaseFailureReason reason)
    {
        //finish IAP
        iOSEvtebexPlugins.FinishPaymentQueue();

        Debug.LogFormat("IAP_LOG bought failed,{0},{1},{2}",
                        product != null ? product.ToString() : "null",
                        product != null ? product.definition : null,
                        reason.ToString());
        StoreSkinController.Instance.onIAPBuyResult(false, reason);
    }

	/// <summary>
	/// Reports success to the store UI whether or not the product has a receipt.
	/// </summary>
	public void IAPRestoreComplete(Product product)
	{
		//finish IAP
		iOSEvtebexPlugins.FinishPaymentQueue();

		Debug.LogFormat("IAP_LOG IAPRestoreComplete transactionID:{0}, definition:{1}",
		                product.transactionID,
		                product.definition);
		
		if(product.hasReceipt){
			Debug.LogFormat("IAP_LOG receipt:{0}", product.receipt);
		}
		StoreSkinController.Instance.onIAPBuyResult(true, PurchaseFailureReason.Unknown);
	}
	
	/// <summary>
	/// Unlike IAPPurchaseFail, product must be non-null here, because its fields are read directly.
	/// </summary>
	public void IAPRestoreFailed(Product product)
	{
		//finish IAP
		iOSEvtebexPlugins.FinishPaymentQueue();
		
		Debug.LogFormat("IAP_LOG IAPRestoreFailed transactionID:{0}, definition:{1}",
		                product.transactionID,
		                product.definition);
		
		if(product.hasReceipt){
			Debug.LogFormat("IAP_LOG receipt:{0}", product.receipt);
		}
		StoreSkinController.Instance.onIAPBuyResult(false, PurchaseFailureReason.Unknown);
	}

}
