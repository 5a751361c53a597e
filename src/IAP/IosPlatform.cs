/*
 * A placeholder for the iOS App Store. Initialization, inventory refresh and fulfillment do
 * nothing. Purchases and purchased-product queries at once report failure with the message
 * "Unsupported platform" and no result.
 */
namespace ZenteNix.IAP {
  using UnityEngine;
  using System.Collections.Generic;
  using System;
  using System.Collections;

  using ZenteNix.JsonUtil;

  public class IosPlatform : MonoBehaviour, IPlatform {
    public void Initialize(Action<bool, string> onComplete) {}

    public void RefreshInventory(Inventory inventory, Action<bool, string> onComplete) {}

    public void GetPurchasedProducts(ICollection<string> skus, Action<bool, string, IEnumerable<PurchasedProduct>> onComplete) {
      onComplete(false, "Unsupported platform", null);
    }

    public void Purchase(Product product, Action<bool, string, PurchasedProduct> onComplete) {
      onComplete(false, "Unsupported platform", null);
    }

    public void FulfillPurchasedProducts(IEnumerable<PurchasedProduct> purchasedProducts) {}

    /// <summary>
    /// Reads only the iOS entry of the product's SkuSet, so a product with null Skus throws, and
    /// one without an iOS entry returns null.
    /// </summary>
    public PlatformSku GetSkuFromProduct(Product product) {
      return product.Skus.IosAppStore;
    }
  }
}
