/*
 * Holds an optional PlatformSku for each of three stores: Google Play, the iOS App Store and the
 * Amazon App Store. Unity can store the set directly. Deserialize and Serialize map it to a
 * dictionary keyed "google-play", "ios-appstore" and "amazon-appstore". Stores that are absent are
 * skipped in both directions, so their presence survives a round trip.
 */
namespace ZenteNix.IAP {
  using System.Collections.Generic;
  using UnityEngine;

  [System.Serializable]
  public class SkuSet {
    [SerializeField] private PlatformSku _googlePlay;
    [SerializeField] private PlatformSku _iosAppStore;
    [SerializeField] private PlatformSku _amazonAppStore;

    public SkuSet() {}

    public PlatformSku GooglePlay {
      get { return _googlePlay; }
      set { _googlePlay = value; }
    }

    public PlatformSku IosAppStore {
      get { return _iosAppStore; }
      set { _iosAppStore = value; }
    }

    public PlatformSku AmazonAppStore {
      get { return _amazonAppStore; }
      set { _amazonAppStore = value; }
    }

    /// <summary>
    /// Input that is not a string-keyed dictionary is ignored, and all three fields stay as they
    /// were.
    /// </summary>
    public void Deserialize(object serialized) {
      Dictionary<string, object> dict = serialized as Dictionary<string,object>;
      if(dict != null) {
        // Each store is rebuilt only when its key exists, so stores missing from the input keep
        // their current values.
        if(dict.ContainsKey("google-play")) {
          _googlePlay = new PlatformSku();
          _googlePlay.Deserialize(dict["google-play"]);
        }

        if(dict.ContainsKey("ios-appstore")) {
          _iosAppStore = new PlatformSku();
          _iosAppStore.Deserialize(dict["ios-appstore"]);
        }

        if(dict.ContainsKey("amazon-appstore")) {
          _amazonAppStore = new PlatformSku();
          _amazonAppStore.Deserialize(dict["amazon-appstore"]);
        }
      }
    }

    /// <summary>
    /// Returns a new dictionary each call; it is empty when no store is set.
    /// </summary>
    public System.Object Serialize() {
      Dictionary<string,object> dict = new Dictionary<string,object>();
      if(_googlePlay != null) {
        dict["google-play"] = _googlePlay.Serialize();
      }

      if(_iosAppStore != null) {
        dict["ios-appstore"] = _iosAppStore.Serialize();
      }

      if(_amazonAppStore != null) {
        dict["amazon-appstore"] = _amazonAppStore.Serialize();
      }

      return dict;
    }
  }
}
