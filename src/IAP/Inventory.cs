namespace ZenteNix.IAP {
  using System.Collections.Generic;

  /// <summary>
  /// The products on sale. A refresh updates their availability, titles and prices in place.
  /// </summary>
  public class Inventory {
    public Inventory(IEnumerable<Product> products) {
      Products = new List<Product>(products);
    }

    public IList<Product> Products {get; private set;}
  }
}
