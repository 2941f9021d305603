/*
 * A minimal Unity IAP listener: the constructor loads the default catalog, registers its products
 * and starts asynchronous initialization with this object as the listener. OnInitialized keeps the
 * controller and extensions, and the other callbacks only log transaction ids, definitions,
 * failure reasons and receipts.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

using Store;

public class MyIAPManager : IStoreListener
{
    private IStoreController controller;
    private IExtensionProvider extensions;
    private ProductCatalog catalog;

    public MyIAPManager()
    {
        catalog = ProductCatalog.LoadDefaultCatalog();

        var module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

        var builder = ConfigurationBuilder.Instance(module);

        IAPConfigurationHelper.PopulateConfigurationBuilder(ref builder, catalog);

        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;
        Debug.Log("IAP_LOG onInitialized");
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP_LOG OnInitializeFailed");   
    }
    
    /// <summary>
    /// Marks every purchase complete after logging it, so Unity IAP will not deliver it again;
    /// nothing is granted here.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var p = e.purchasedProduct;
        
        Debug.LogFormat("IAP_LOG ProcessPurchase transactionID:{0}, definition:{1}",
                        p.transactionID,
                        p.definition.ToString());
        if(p.hasReceipt){
            Debug.LogFormat("IAP_LOG receipt:{0}", p.receipt);
        }

        return PurchaseProcessingResult.Complete;
    }
    
    /// <summary>
    /// product is read without a null check, so this relies on Unity IAP passing a real product.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason p)
    {
        Debug.LogFormat("IAP_LOG OnPurchaseFailed transactionID:{0}, definition:{1}",
                        product.transactionID,
                        product.definition.ToString());
        Debug.LogFormat("IAP_LOG PurchaseFailureReason:{0}", p.ToString());
        if(product.hasReceipt){
            Debug.LogFormat("IAP_LOG receipt:{0}", product.receipt);
        }
    }
}
