// Stand-in for Unity IAP's store side (billing): UnityPurchasing.Initialize, the listener and
// controller interfaces, products and purchase results. It answers unpaid: every purchase fails with
// PaymentDeclined unless a test has set StandardPurchasingModule.TestPaid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; private set; }
        internal Product(ProductDefinition definition, bool available) { this.definition = definition; availableToPurchase = available; }
    }

    public class ProductCollection
    {
        readonly Product[] products;
        internal ProductCollection(Product[] products) { this.products = products; }
        public Product[] all { get { return (Product[])products.Clone(); } }
        public Product WithID(string id) { return products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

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
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        // Answers at once: OnInitialized with the configured products, or OnInitializeFailed when
        // none were configured.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            // Every configured product starts available to purchase, whereas Unity IAP sets
            // availableToPurchase from what the store reports for that product.
            var store = new StoreController(listener, builder.products.Select(d => new Product(d, true)).ToArray());
            listener.OnInitialized(store, store);
        }
    }

    class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        public ProductCollection products { get; private set; }

        internal StoreController(IStoreListener listener, Product[] products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public void InitiatePurchase(string productId)
        {
            Product p = products.WithID(productId) ?? new Product(new ProductDefinition(productId, productId, ProductType.Consumable), false);
            InitiatePurchase(p);
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !product.availableToPurchase || !products.all.Contains(product))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StandardPurchasingModule.TestPaid)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            // The Complete or Pending answer from ProcessPurchase is dropped here, whereas in
            // Unity IAP a Pending answer leaves the purchase open until ConfirmPendingPurchase is
            // called.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ? (T)(object)this : default(T);
        }

        // Nothing was ever paid for, so there is nothing to restore.
        public void RestoreTransactions(Action<bool> callback) { if (callback != null) callback(false); }
    }
}
