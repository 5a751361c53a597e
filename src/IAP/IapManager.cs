namespace ZenteNix.IAP {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  /// <summary>
  /// Runs the store through one platform: keeps the inventory, buys products and restores paid
  /// purchases that were never fulfilled. PurchaseComplete is raised before a purchase is
  /// fulfilled, so a handler that throws leaves it to be restored at the next start.
  /// </summary>
  public class IapManager : MonoBehaviour {
    [SerializeField] private MonoBehaviour _platform; // an IPlatform
    [SerializeField] private Product[] _products = new Product[0];

    public static IapManager Instance { get; private set; }

    public event EventHandler<GenericRequestEventArgs> InventoryRefreshed = delegate { };
    public event EventHandler<PurchaseCompleteEventArgs> PurchaseComplete = delegate { };

    public Inventory Inventory { get; private set; }

    private IPlatform Platform {
      get { return (IPlatform)_platform; }
    }

    void Awake() {
      Instance = this;
    }

    /// <summary>
    /// Builds the inventory from the serialized products with the cached store data applied, then
    /// initializes the platform and refreshes the inventory. onComplete gets the result of the
    /// first failing step or of the refresh; the restore of unfulfilled purchases runs after it, so
    /// handlers attached in onComplete see the restored purchases.
    /// </summary>
    public void Initialize(IEnumerable<Product> cachedProducts, Action<bool, string> onComplete) {
      var cached = cachedProducts.ToList();
      foreach(var product in _products) {
        var cachedProduct = cached.FirstOrDefault(x => x.Id == product.Id);
        if(cachedProduct != null) {
          product.Available = cachedProduct.Available;
          product.Title = cachedProduct.Title;
          product.FormattedPrice = cachedProduct.FormattedPrice;
        }
      }
      Inventory = new Inventory(_products);

      Platform.Initialize((initialized, initError) => {
        if(!initialized) {
          onComplete(false, initError);
          return;
        }

        Platform.RefreshInventory(Inventory, (refreshed, refreshError) => {
          InventoryRefreshed(this, new GenericRequestEventArgs(refreshed, refreshError));
          onComplete(refreshed, refreshError);
          RestorePurchases();
        });
      });
    }

    public void Purchase(Product product) {
      Platform.Purchase(product, (succeeded, error, purchasedProduct) => {
        if(succeeded) {
          Complete(purchasedProduct);
        } else {
          PurchaseComplete(this, new PurchaseCompleteEventArgs(error));
        }
      });
    }

    /// <summary>
    /// Null when no product of the inventory has this sku on the platform.
    /// </summary>
    public Product GetProductBySku(string sku) {
      return Inventory.Products.FirstOrDefault(x => {
        var platformSku = Platform.GetSkuFromProduct(x);
        return platformSku != null && platformSku.Sku == sku;
      });
    }

    public PlatformSku GetSkuByProduct(Product product) {
      return Platform.GetSkuFromProduct(product);
    }

    private void RestorePurchases() {
      var skus = Inventory.Products.Select(Platform.GetSkuFromProduct).Where(x => x != null).Select(x => x.Sku).ToList();
      Platform.GetPurchasedProducts(skus, (succeeded, error, purchasedProducts) => {
        if(!succeeded) {
          Debug.LogWarning("Could not restore purchases: " + error);
          return;
        }

        foreach(var purchasedProduct in purchasedProducts.ToList()) {
          Complete(purchasedProduct);
        }
      });
    }

    private void Complete(PurchasedProduct purchasedProduct) {
      PurchaseComplete(this, new PurchaseCompleteEventArgs(purchasedProduct));
      Platform.FulfillPurchasedProducts(new[] { purchasedProduct });
    }
  }
}
