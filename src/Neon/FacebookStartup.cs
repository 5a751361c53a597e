/*
 * Brings up the Facebook SDK at startup and reactivates the app on each resume. Initialize hooks
 * purchase and notification events first, then initializes the SDK if needed, sets the initialized
 * flag, hands the persistence tracker to FacebookManager and signals completion. Successful
 * purchases are logged to Facebook in dollars, and received notifications are written to the
 * console only when logging is enabled.
 */
namespace ZenteNix.Neon
{
    using System;
    using Facebook.Unity;
    using ZenteNix.IAP;
    using ZenteNix.LocalNotifications;
    using UnityEngine;

    public class FacebookStartup : MonoBehaviour, IStartupInitializable
    {
        [SerializeField] private PersistenceTracker _persistenceTracker;
        [SerializeField] private bool _log;

        public event System.EventHandler InitializeComplete;

        private bool _initialized = false;

        public void Initialize()
        {
            IapManager.Instance.PurchaseComplete += OnPurchaseComplete;
            NotificationManager.Instance.NotificationReceived += OnNotificationReceived;

            Activate(() =>
            {
                _initialized = true;

                FacebookManager.Instance.Initialize(_persistenceTracker);
                InitializeComplete(this, EventArgs.Empty);
            });
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Acts on resume only once the first activation callback has set the flag, so no
            // activation is attempted before startup finishes.
            if (_initialized && pauseStatus == false)
                Activate(() => { });
        }

        private void OnPurchaseComplete(object sender, PurchaseCompleteEventArgs e)
        {
            if (e.Succeeded)
            {
                var amountUsdCents = IapManager.Instance.GetSkuByProduct(IapManager.Instance.GetProductBySku(e.PurchasedProduct.Sku)).UsdCents;
                // Cents are converted to dollars as a float, so 1999 is logged as 19.99.
                FB.LogPurchase((float) (amountUsdCents / 100.0), "USD");
            }
        }

        private void OnNotificationReceived(object sender, NotificationManager.NotificationReceivedEventArgs e)
        {
            if (_log)
                Debug.Log(string.Format("[FacebookStartup] Notification received. Message: {0}\nUserInfo: {1}", e.Message, MiniJSON.Json.Serialize(e.UserInfo)));
        }

        private void Activate(Action onComplete)
        {
            // When the SDK is already initialized, ActivateApp and the callback run synchronously;
            // otherwise both wait for FB.Init to call back.
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                onComplete();
            }
            else
            {
                FB.Init(() =>
                {
                    FB.ActivateApp();
                    onComplete();
                });
            }
        }
    }
}
