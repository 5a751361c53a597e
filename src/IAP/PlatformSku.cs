/*
 * Holds a store SKU and its price in US cents. The class is serializable by Unity and converts to
 * and from a JSON-style dictionary with the keys sku and usd-cents.
 */
namespace ZenteNix.IAP {
  using System.Collections.Generic;
  using UnityEngine;
  using ZenteNix.JsonUtil;

  [System.Serializable]
  public class PlatformSku {
    [SerializeField] private string _sku;
    [SerializeField] private int _usdCents;

    public PlatformSku() {}

    public string Sku {
      get { return _sku; }
      set { _sku = value; }
    }

    public int UsdCents {
      get { return _usdCents; }
      set { _usdCents = value; }
    }

    /// <summary>
    /// As in SkuSet, absent keys keep the current value.
    /// </summary>
    public void Deserialize(object serialized) {
      Dictionary<string, object> dict = serialized as Dictionary<string,object>;
      // Anything but a dictionary leaves both fields unchanged.
      if(dict != null) {
        if(dict.ContainsKey("sku")) {
          _sku = (string)dict["sku"];
        }

        if(dict.ContainsKey("usd-cents")) {
          _usdCents = Json.CastInt(dict["usd-cents"]);
        }
      }
    }

    public System.Object Serialize() {
      Dictionary<string,object> dict = new Dictionary<string,object>();
      // A null SKU is left out while the cents are always written, so a round trip through
      // Deserialize keeps both values.
      if(_sku != null) {
        dict["sku"] = _sku;
      }

      dict["usd-cents"] = _usdCents;
      return dict;
    }
  }
}
