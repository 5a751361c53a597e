namespace ZenteNix.IAP {
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// One store's billing. Callbacks get success first, then an error that is null on success.
  /// </summary>
  public interface IPlatform {
    void Initialize(Action<bool, string> onComplete);
    void RefreshInventory(Inventory inventory, Action<bool, string> onComplete);
    void GetPurchasedProducts(ICollection<string> skus, Action<bool, string, IEnumerable<PurchasedProduct>> onComplete);
    void Purchase(Product product, Action<bool, string, PurchasedProduct> onComplete);
    void FulfillPurchasedProducts(IEnumerable<PurchasedProduct> purchasedProducts);
    PlatformSku GetSkuFromProduct(Product product);
  }
}
