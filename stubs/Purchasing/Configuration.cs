// Stand-in for Unity IAP's catalogue setup: StandardPurchasingModule, ConfigurationBuilder, IDs,
// ProductType and the store names, as the game configures its products.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public class StandardPurchasingModule
    {
        static StandardPurchasingModule instance;

        // Test-facing: false (the default) answers every purchase unpaid; only a test sets it.
        public static bool TestPaid;

        // The stand-in's own store; no store-specific IDs are listed under it, so products keep their ids.
        internal const string StoreName = "fake";

        public static StandardPurchasingModule Instance()
        {
            if (instance == null) instance = new StandardPurchasingModule();
            return instance;
        }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) byStore[store] = id;
        }

        internal string ForStore(string store)
        {
            string id;
            return byStore.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly StandardPurchasingModule module;
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder(StandardPurchasingModule module) { this.module = module; }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(module); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs == null ? null : storeIDs.ForStore(StandardPurchasingModule.StoreName);
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeId ?? id, type));
            return this;
        }
    }
}
