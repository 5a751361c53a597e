/*
 * Starts the Adjust SDK during startup and reports successful in-app purchases to it as revenue
 * events. Initialize builds the SDK config from an instantiated Adjust prefab and the Google Play
 * token, starts the SDK and signals completion at once; purchases that complete later are priced
 * through IapManager.
 */
namespace ZenteNix.Neon
{
	using IAP;
	using UnityUtilities;
	using UnityEngine;

    public class AdjustStartup : MonoBehaviour, IStartupInitializable
    {
        [System.Serializable]
        public class Platform
        {
            public string AppToken { get { return _appToken; } }
            [SerializeField] private string _appToken;
            public string IapEventId { get { return _iapEventId; } }
            [SerializeField] private string _iapEventId;
        }

        [SerializeField] private com.adjust.sdk.Adjust _adjustPrefab;
        [SerializeField] private Platform _iosPlatform;
        [SerializeField] private Platform _googlePlayPlatform;
        [SerializeField] private Platform _amazonPlatform; 

        public event System.EventHandler InitializeComplete = delegate { };
        /// <summary>
        /// Returns the Google Play settings, so both the app token and the purchase event id come
        /// from that set.
        /// </summary>
        private Platform CurrentPlatform { get { return _googlePlayPlatform; } }
        
        public void Initialize()
        {
            var adjust = GameObjectUtils.InstantiateChild(_adjustPrefab);

            IapManager.Instance.PurchaseComplete += OnPurchaseComplete;

            // Environment, log level and event buffering come from the prefab instance's inspector
            // values, not from Platform.
            var config = new com.adjust.sdk.AdjustConfig(CurrentPlatform.AppToken, adjust.environment);
            config.setLogLevel(adjust.logLevel);
            config.setEventBufferingEnabled(adjust.eventBuffering);
            com.adjust.sdk.Adjust.start(config);

            InitializeComplete(this, System.EventArgs.Empty);
        }

        private void OnPurchaseComplete(object sender, PurchaseCompleteEventArgs e)
        {
            if (e.Succeeded)
            {
                com.adjust.sdk.AdjustEvent adEvent = new com.adjust.sdk.AdjustEvent(CurrentPlatform.IapEventId);

                // get amount
                var usdCents = IapManager.Instance.GetSkuByProduct(IapManager.Instance.GetProductBySku(e.PurchasedProduct.Sku)).UsdCents;

                // The price comes from mapping the SKU to its product and back to its SKU entry;
                // dividing its USD cents by 100.0 keeps the fraction, so 499 is reported as 4.99
                // USD.
                adEvent.setRevenue(usdCents / 100.0, "USD");
                com.adjust.sdk.Adjust.trackEvent(adEvent);
            }
        }
	}
}
