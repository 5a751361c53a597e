/*
 * Describes a store product: an id, per-store SKUs and a consumable flag. Unity stores these
 * fields itself. Deserialize and Serialize convert the product to and from the string-keyed
 * dictionary form, and that form also carries availability, title and formatted price.
 */
namespace ZenteNix.IAP {
  using UnityEngine;
  using System.Collections.Generic;

  using ZenteNix.Collections;

  [System.Serializable]
  public class Product {
    [SerializeField] private string _id;
    [SerializeField] private SkuSet _skus;
    [SerializeField] private bool _consumable;

    public Product() {}

    public string Id {
      get { return _id; }
      set { _id = value; }
    }

    public SkuSet Skus {
      get { return _skus; }
      set { _skus = value; }
    }

    public bool Consumable {
      get { return _consumable; }
      set { _consumable = value; }
    }

    /// <summary>
    /// These auto-properties have no SerializeField, so Unity does not keep them; they travel only
    /// through the dictionary form.
    /// </summary>
    public bool Available {get; set;}
    public string Title {get; set;}
    public string FormattedPrice {get; set;}

    public void Deserialize(object serialized) {
      Dictionary<string, object> dict = serialized as Dictionary<string,object>;
      if(dict != null) {
        _id = (string)dict.GetValue("id", null);

        // The SKU set is replaced only when "platforms" is present; otherwise any existing one is
        // kept.
        if(dict.ContainsKey("platforms")) {
          _skus = new SkuSet();
          _skus.Deserialize(dict["platforms"]);
        }

        // The direct casts throw InvalidCastException if a value has a different type, for example
        // a title stored as a number.
        Available = (bool)dict.GetValue("available", false);
        Title = (string)dict.GetValue("title", null);
        FormattedPrice = (string)dict.GetValue("formatted-price", null);
      }
    }

    public object Serialize() {
      Dictionary<string,object> dict = new Dictionary<string,object>();
      if(_id != null) {
        dict["id"] = _id;
      }

      if(_skus != null) {
        dict["platforms"] = _skus.Serialize();
      }

      // Availability is always written, even when false, while null id, SKUs, title and price are
      // left out.
      dict["available"] = Available;

      if(Title != null) {
        dict["title"] = Title;
      }

      if(FormattedPrice != null) {
        dict["formatted-price"] = FormattedPrice;
      }

      return dict;
    }
  }
}
