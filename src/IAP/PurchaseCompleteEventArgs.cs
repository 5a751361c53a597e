/*
 * Carries a purchase result: passes success with no error to the base when given a product, and
 * failure with an optional error and a null product otherwise.
 */
namespace ZenteNix.IAP {
  public class PurchaseCompleteEventArgs : GenericRequestEventArgs {
    public PurchaseCompleteEventArgs(PurchasedProduct purchasedProduct) : base(true, null) {
      PurchasedProduct = purchasedProduct;
    }

    public PurchaseCompleteEventArgs(string error = null) : base(false, error) {
      PurchasedProduct = null;
    }

    public PurchasedProduct PurchasedProduct {get; private set;}
  }
}
