/*
 * Starts IapManager with the product list cached from the last successful inventory refresh. It
 * then initializes EconomyPackages and signals completion whether or not IAP initialization
 * succeeded, and every later successful refresh rewrites the cache.
 */
namespace ZenteNix.Neon
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IAP;
    using UnityEngine;

    public class IapStartup : MonoBehaviour, IStartupInitializable
    {
        [SerializeField] private string _cachedProductsStorageKey = "cachedproducts";

        public event System.EventHandler InitializeComplete = delegate { };

        public void Initialize()
        {
            var data = GenericDataStore.Instance.GetData<IList<object>>(_cachedProductsStorageKey);

            IEnumerable<Product> cachedProducts;
            try
            {
                // ToList forces each item to deserialize inside the try, so a single bad entry
                // discards the whole cache instead of throwing later.
                cachedProducts = data != null
                    ? data.Select(x => { var product = new Product(); product.Deserialize(x); return product; }).ToList()
                    : Enumerable.Empty<Product>();
            }
            catch (Exception e)
            {
                cachedProducts = Enumerable.Empty<Product>();
                Debug.LogException(e);
            }

            // Subscribed before Initialize, so a refresh raised during initialization is cached
            // too.
            IapManager.Instance.InventoryRefreshed += OnInventoryRefreshed;
            IapManager.Instance.Initialize(cachedProducts, (success, error) =>
            {
                EconomyPackages.Instance.Initialize();
                InitializeComplete(this, EventArgs.Empty);
            });
        }

        private void OnInventoryRefreshed(object sender, GenericRequestEventArgs e)
        {
            if (e.Succeeded)
            {
                // Only products marked available are cached.
                GenericDataStore.Instance.SetData(
                    _cachedProductsStorageKey,
                    IapManager.Instance.Inventory.Products.Where(x => x.Available).Select(x => x.Serialize()).ToList(),
				    SerializationType.Local);
            }
        }
	}
}
