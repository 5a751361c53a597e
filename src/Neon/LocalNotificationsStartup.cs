/*
 * Configures NotificationManager at startup. Runtime configuration from the server first overrides
 * the inspector defaults, then the manager is initialized with its locally saved state and those
 * settings. Whenever the manager reports changes, its JSON form is saved back locally, and
 * completion is signalled synchronously.
 */
namespace ZenteNix.Neon
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using LitJson;
    using MiniJSON;
    using ZenteNix.LocalNotifications;
    using ZenteNix.UnityUtilities;
    using UnityEngine;

    public class LocalNotificationsStartup : MonoBehaviour, IStartupInitializable
    {
        [SerializeField] private string _notificationStorageKey = "notifications";
        [SerializeField] private string _rootServerKey = "Notifications";
        [SerializeField] private NotificationSettings _defaultSettings;

        public event System.EventHandler InitializeComplete = delegate { };

        private static readonly string SETTINGS_BLACKOUTS_KEY = "Blackouts";
        private static readonly string SETTINGS_MAX_PER_DAY_KEY = "MaxPerDay";
        private static readonly string SETTINGS_MAX_PER_HOUR_KEY = "MaxPerHour";
        private static readonly string SETTINGS_PRIORITIES_KEY = "Priorities";

        public void Initialize() 
        {
            // Must run first, because the overrides write into the same settings object that
            // Initialize receives.
            OverrideSettings();

            // Hooked up before Initialize, so changes made during initialization are also
            // persisted.
            NotificationManager.Instance.Dirtied += (sender, e) => 
            {
                GenericDataStore.Instance.SetData(_notificationStorageKey, NotificationManager.Instance.AsJson, SerializationType.Local);
            };

            NotificationManager.Instance.Initialize(GenericDataStore.Instance.GetData<object>(_notificationStorageKey), _defaultSettings);
            InitializeComplete(this, EventArgs.Empty);
        }

        private void OverrideSettings()
        {
            var runtimeConfig = RuntimeConfiguration.Instance;

            // Keys are built as root key, a dot and the setting name, for example
            // "Notifications.Blackouts" with the defaults.
            var blackoutTimesJson = runtimeConfig.GetJson(string.Format("{0}.{1}", _rootServerKey, SETTINGS_BLACKOUTS_KEY)) as IList;
            if (blackoutTimesJson != null)
            {
                var blackouts = new List<NotificationSettings.BlackoutTime>();
                foreach (var blackoutTime in blackoutTimesJson)
                {
                    // Each entry is parsed separately; a malformed one is logged and skipped, and
                    // the rest are kept.
                    try
                    {
                        blackouts.Add(NotificationSettings.BlackoutTime.FromJson(blackoutTime));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                // Any list found in the configuration replaces the defaults, even when every entry
                // failed and the list is empty.
                _defaultSettings.BlackoutTimes = blackouts;
            }

            // A missing value falls back to the current default, so these limits change only when
            // the server supplies them.
            _defaultSettings.MaximumPerDay = runtimeConfig.GetIntValue(string.Format("{0}.{1}", _rootServerKey, SETTINGS_MAX_PER_DAY_KEY), _defaultSettings.MaximumPerDay);
            _defaultSettings.MaximumPerHour = runtimeConfig.GetIntValue(string.Format("{0}.{1}", _rootServerKey, SETTINGS_MAX_PER_HOUR_KEY), _defaultSettings.MaximumPerHour);

            var prioritiesJson = runtimeConfig.GetJson(string.Format("{0}.{1}", _rootServerKey, SETTINGS_PRIORITIES_KEY)) as IList;
            // Only string entries are kept; any other values in the list are dropped.
            if (prioritiesJson != null)
                _defaultSettings.Priorities = prioritiesJson.OfType<string>().ToArray();
        }
	}
}
