// Stand-in for Unity IAP (UnityEngine.Purchasing): no billing service here, so every purchase answers unpaid unless a test marked it paid (StandInStore.MarkPaid); restore finds nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum FakeStoreUIMode { StandardUser }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, UserCancelled, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
        public override string ToString() { return id + " (" + storeSpecificId + ")"; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public decimal localizedPrice { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public string localizedTitle { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly Product[] items;
        internal ProductCollection(Product[] items) { this.items = items; }
        public Product[] all { get { return items; } }
        public Product WithStoreSpecificID(string id) { return items.FirstOrDefault(p => p.definition.storeSpecificId == id); }
        internal Product WithID(string id) { return items.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public class ProductCatalogItem
    {
        public string id;
        public string storeSpecificId;
        internal string title;
        internal decimal price;
    }

    /// <summary>
    /// Unity IAP's catalog. LoadDefaultCatalog reads Resources "IAPProductCatalog" (a file
    /// &lt;DataFolder&gt;/Resources/IAPProductCatalog.json in Unity's catalog shape: products[] with id,
    /// storeIDs[{store,id}], defaultDescription{title}, googlePrice{num}); no file gives an empty catalog.
    /// </summary>
    public class ProductCatalog
    {
        public List<ProductCatalogItem> allProducts = new List<ProductCatalogItem>();

        public static ProductCatalog LoadDefaultCatalog()
        {
            var catalog = new ProductCatalog();
            var asset = Resources.Load<TextAsset>("IAPProductCatalog");
            if (asset == null || string.IsNullOrEmpty(asset.text)) return catalog;
            using (var doc = JsonDocument.Parse(asset.text))
            {
                JsonElement products;
                if (!doc.RootElement.TryGetProperty("products", out products)) return catalog;
                foreach (var p in products.EnumerateArray())
                {
                    var item = new ProductCatalogItem { id = Str(p, "id") };
                    item.storeSpecificId = item.id;
                    JsonElement ids, desc, price;
                    if (p.TryGetProperty("storeIDs", out ids))
                        foreach (var s in ids.EnumerateArray())
                            if (Str(s, "store") == "AppleAppStore" && !string.IsNullOrEmpty(Str(s, "id"))) item.storeSpecificId = Str(s, "id");
                    if (p.TryGetProperty("defaultDescription", out desc)) item.title = Str(desc, "title");
                    if (p.TryGetProperty("googlePrice", out price) && price.TryGetProperty("num", out var num) && num.ValueKind == JsonValueKind.Number)
                        item.price = num.GetDecimal();
                    catalog.allProducts.Add(item);
                }
            }
            return catalog;
        }

        static string Str(JsonElement e, string key)
        {
            JsonElement v;
            return e.TryGetProperty(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }
    }

    public class StandardPurchasingModule
    {
        public FakeStoreUIMode useFakeStoreUIMode;
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        public HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();
        internal readonly Dictionary<string, ProductCatalogItem> items = new Dictionary<string, ProductCatalogItem>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
    }

    public static class IAPConfigurationHelper
    {
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
        {
            foreach (var item in catalog.allProducts)
            {
                if (string.IsNullOrEmpty(item.id) || builder.items.ContainsKey(item.id)) continue;
                builder.items[item.id] = item;
                builder.products.Add(new ProductDefinition(item.id, item.storeSpecificId));
            }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialisation always succeeds: the controller holds the builder's products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Unity IAP takes each product's price, currency and title from the store. Here the
            // metadata is built from the catalog alone: the price is the catalog's googlePrice,
            // always shown in US dollars, and the title falls back to the product id when the
            // catalog has none.
            var products = builder.products.Select(d =>
            {
                var item = builder.items[d.id];
                return new Product
                {
                    definition = d,
                    metadata = new ProductMetadata
                    {
                        localizedPrice = item.price,
                        localizedPriceString = "$" + item.price.ToString("0.00", CultureInfo.InvariantCulture),
                        isoCurrencyCode = "USD",
                        localizedTitle = item.title ?? d.id,
                    },
                };
            }).ToArray();
            var store = new StandInStore(listener, new ProductCollection(products));
            Debug.Log("[Unity IAP stand-in] initialized with " + products.Length + " products");
            // OnInitialized runs before Initialize returns, even when the catalog is empty. Unity
            // IAP answers later and reports OnInitializeFailed with NoProductsAvailable when no
            // product can be bought.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>
    /// The store behind UnityPurchasing. A purchase fails (PurchasingUnavailable) unless a test called
    /// MarkPaid for that product id first; each MarkPaid pays for one purchase.
    /// </summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static readonly Dictionary<string, int> paid = new Dictionary<string, int>();
        static int transactionCounter;
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>Test-only: lets the next purchase of this product id succeed.</summary>
        public static void MarkPaid(string productId)
        {
            lock (paid) { int n; paid.TryGetValue(productId, out n); paid[productId] = n + 1; }
        }

        readonly IStoreListener listener;
        readonly ProductCollection collection;

        internal StandInStore(IStoreListener listener, ProductCollection collection) { this.listener = listener; this.collection = collection; }

        public ProductCollection products { get { return collection; } }

        public void InitiatePurchase(string productId)
        {
            var product = collection.WithID(productId) ?? collection.WithStoreSpecificID(productId);
            if (product == null)
            {
                Debug.Log("[Unity IAP stand-in] purchase of unknown product " + productId);
                listener.OnPurchaseFailed(new Product { definition = new ProductDefinition(productId, productId), metadata = new ProductMetadata() }, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            bool isPaid = false;
            lock (paid)
            {
                int n;
                if (paid.TryGetValue(product.definition.id, out n) && n > 0) { paid[product.definition.id] = n - 1; isPaid = true; }
            }
            if (!isPaid)
            {
                Debug.Log("[Unity IAP stand-in] no billing service: purchase of " + productId + " not paid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            string tid = "standin-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "-" + (++transactionCounter);
            string payload = JsonSerializer.Serialize(new Dictionary<string, string> {
                { "product_id", product.definition.storeSpecificId }, { "transaction_id", tid } }, Json);
            product.transactionID = tid;
            // The receipt keeps the Store, TransactionID and Payload keys of Unity IAP's receipt,
            // but its Payload is plain JSON and not a receipt issued by a store.
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string> {
                { "Store", "StandInStore" }, { "TransactionID", tid }, { "Payload", payload } }, Json);
            Debug.Log("[Unity IAP stand-in] purchase of " + productId + " paid (marked by a test), transaction " + tid);
            // ProcessPurchase runs before InitiatePurchase returns, and its result is ignored. A
            // Pending answer is not delivered again as Unity IAP would deliver it, and this
            // controller has no ConfirmPendingPurchase.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() { return this is T ? (T)(object)this : default(T); }

        public void RestoreTransactions(Action<bool> callback)
        {
            Debug.Log("[Unity IAP stand-in] restore: nothing to restore");
            // Unity IAP calls ProcessPurchase for each restored transaction before this callback;
            // here no transaction is restored, so only the callback runs.
            if (callback != null) callback(true);
        }
    }
}
