/*
 * Keeps an in-memory list of local notifications and passes them to an Android Java plugin only
 * when the app pauses or quits; on wake, the plugin's pending and shown notifications are
 * cancelled and cleared. Initialize restores the list from persisted dictionaries and drops
 * entries dated before the start of the local day, and AsJson produces the same form for saving.
 * After each scheduling step, LimitNotifications moves future times out of blackout windows and
 * culls entries over the per-hour and per-day caps; then Dirtied fires so the owner can persist.
 * Every "now" comes from TimeProvider when set, else from the system UTC clock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ZenteNix.LocalNotifications
{
	public class NotificationManager : MonoBehaviour
	{
		public static NotificationManager Instance { get; private set; }

        private static readonly string NOTIFICATION_JAVA_OBJECT_PACKAGE = "com.zentenix.notifications.LocalNotifications";

		[SerializeField] private bool _log;
		[SerializeField] private string _androidIconName;
		[SerializeField] private string _androidLaunchActivityClassName;
		

		private NotificationSettings _settings;
		private List<Notification> _activeNotifications = new List<Notification>();
		/// <summary>
		/// The empty default handlers let these events be raised without a null check when nothing
		/// is subscribed.
		/// </summary>
		public event System.EventHandler Dirtied = delegate {};
		public event System.EventHandler<NotificationReceivedEventArgs> NotificationReceived = delegate {};

		/// <summary>
		/// When set, this replaces DateTime.UtcNow in every comparison, so it has to return UTC
		/// times.
		/// </summary>
		public Func<DateTime> TimeProvider { get; set; }
		public IList<Notification> ActiveNotifications { get { return _activeNotifications; } }

		#region initialize
		public void Initialize (object persistedJson, NotificationSettings settings)
		{
			List<object> json = persistedJson as List<object>;

			if (json != null)
			{
				// UtcToday is local midnight expressed in UTC, so a notification that fired
				// earlier today survives the reload and HasSeenNotification can still report it.
				DateTime todayUtc = UtcToday;
				_activeNotifications = json
					.Select (NotificationManager.Notification.FromJson)
					.Where (x => x != null && x.Time >= todayUtc)
					.ToList ();

				LimitNotifications ();

				if (_log)
					Debug.Log ("[NotificationManager] Loaded notifications:\n" + string.Join ("\n", _activeNotifications.Select (x => x.ToString ()).ToArray()));
			}

			_settings = settings;
		}
		#endregion

		#region scheduling
		public void CancelLocalNotifications ()
		{
			if (_log)
				Debug.Log ("[NotificationManager] Cancelling local notifications");

			AndroidJavaObject pluginClass = new AndroidJavaObject(NOTIFICATION_JAVA_OBJECT_PACKAGE);
			pluginClass.CallStatic("cancelPendingLocalNotifications");
		}

		public void ClearLocalNotifications ()
		{
			if (_log)
				Debug.Log ("[NotificationManager] Clearing local notifications");
			
			AndroidJavaObject pluginClass = new AndroidJavaObject(NOTIFICATION_JAVA_OBJECT_PACKAGE);
			pluginClass.CallStatic("clearLocalNotifications");
		}

		#endregion

		#region add, remove
		public void ScheduleLocalNotification (string notificationReferenceName, string title, string message, DateTime time)
		{
			// Only future entries with this name are removed; a past entry stays, so a name that
			// has already fired still counts as seen. A time in the past then returns after this
			// removal and adds nothing.
			ClearNotification (notificationReferenceName);

			if (time < UtcNow)
			{
				Debug.LogWarning ("[NotificationManager] Attempting to schedule notification [" + notificationReferenceName + "] for the past");
				return;
			}

			Notification notification = new Notification () {
				ReferenceName = notificationReferenceName,
				Title = title,
				Message = message,
				Time = time
			};

			if (_log)
				Debug.Log ("[NotificationManager] Scheduling local notification: " + notification);

			// The new entry can itself be shifted or culled by LimitNotifications before Dirtied
			// fires.
			_activeNotifications.Add (notification);
			LimitNotifications ();

			if (_log)
				Debug.Log ("[NotificationManager] Saving notifications:\n" + string.Join ("\n", _activeNotifications.Select (x => x.ToString ()).ToArray()));
			
			Dirtied (this, EventArgs.Empty);
		}

		public bool HasSeenNotification (string notificationReferenceName)
		{
			// An entry due exactly now counts both as seen here and as future in
			// ClearNotification, because both comparisons include equality.
			return _activeNotifications.Any (x => x.ReferenceName == notificationReferenceName && x.Time <= UtcNow);
		}

		public void ClearNotification (string notificationReferenceName)
		{
			if (_log)
				Debug.Log ("[NotificationManager] Clearing " + notificationReferenceName);

			_activeNotifications.RemoveAll(x => x.ReferenceName == notificationReferenceName && x.Time >= UtcNow);
		}
		#endregion

		#region app lifecycle
		private void OnApplicationQuit ()
		{
			RegisterNotifications ();
		}

		/// <summary>
		/// Only the first instance becomes Instance, but every instance clears the plugin's
		/// notifications on wake.
		/// </summary>
		private void Awake ()
		{
			if (Instance == null)
			{
				Instance = this;
			}

			OnWake ();
		}

		private void Update ()
		{
		}
		
		private void OnDestroy ()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		private void OnApplicationPause (bool pause)
		{
			if (pause)
			{
				RegisterNotifications ();
			}
			else
			{
				OnWake ();
			}
		}

		private void OnWake ()
		{
			// RegisterNotifications hands every future entry back on the next pause, so the plugin
			// holds notifications only while the app is in the background.
			CancelLocalNotifications ();
			ClearLocalNotifications ();
		}

		private void RegisterNotifications ()
		{
			foreach (Notification notification in _activeNotifications)
			{
				TimeSpan diff = notification.Time - UtcNow;

				if (diff > TimeSpan.Zero)
				{
					if (_log)
						Debug.Log ("[NotificationManager] Registering notification: " + notification);

                    // Each string argument is sent as Base64 of its big-endian UTF-16 bytes,
                    // written without a byte order mark.
                    System.Text.Encoding encoding = new System.Text.UnicodeEncoding(true, false);

					AndroidJavaObject pluginClass = new AndroidJavaObject(NOTIFICATION_JAVA_OBJECT_PACKAGE);
					// The delay is in whole seconds, rounded up; for example, 90.2 s remaining
					// becomes 91.
					pluginClass.CallStatic("scheduleLocalNotification",
                        Convert.ToBase64String(encoding.GetBytes(notification.ReferenceName)),
                        Convert.ToBase64String(encoding.GetBytes(notification.Title)),
                        Convert.ToBase64String(encoding.GetBytes(notification.Message)),
                        Convert.ToBase64String(encoding.GetBytes(_androidIconName)),
                        Convert.ToBase64String(encoding.GetBytes(_androidLaunchActivityClassName)),
						Mathf.CeilToInt((float)diff.TotalSeconds)
					);
				}
			}
		}
		#endregion

		#region limiting
		/// <summary>
		/// This returns at once until _settings is assigned; in Initialize that assignment comes
		/// after this call.
		/// </summary>
		private void LimitNotifications ()
		{
			if (_settings == null)
				return;
			
			// reschedule if we are in blackout
			if (_settings.BlackoutTimes != null && _settings.BlackoutTimes.Count > 0)
			{
				foreach (Notification notification in GetFutureNotifications (_activeNotifications))
				{
					List<NotificationSettings.BlackoutTime> chain = new List<NotificationSettings.BlackoutTime>();
					NotificationSettings.BlackoutTime blackout;

					// The time keeps shifting until no window contains it. The chain stops the
					// loop when a shift lands back in a window already visited, which can leave
					// the time inside a blackout.
					do
					{
						blackout = _settings.BlackoutTimes.FirstOrDefault(x => x.IsWithin(notification.Time));

						if (blackout != null)
						{
							if (chain.Contains(blackout))
								break;
							chain.Add(blackout);
							notification.Time = blackout.ShiftOutside (notification.Time);
						}
					} while(blackout != null);
				}
			}

			// cull if we have too many within a certain time period
			if (_settings.MaximumPerHour >= 0 || _settings.MaximumPerDay >= 0)
			{
				// A negative cap turns that limit off; the hour cap runs first, so the day cap
				// only counts entries that survived it.
				IEnumerable<Notification> notifications = _activeNotifications;

				if (_settings.MaximumPerHour >= 0)
				{
					// The hour key is the date and hour, so each hour of each day counts apart.
					notifications = LimitBySelector (notifications, _settings.MaximumPerHour, x => x.Time.Date.AddHours(x.Time.Hour)).ToList();
				}
				if (_settings.MaximumPerDay >= 0)
				{
					notifications = LimitBySelector (notifications, _settings.MaximumPerDay, x => x.Time.Date).ToList();
				}

				_activeNotifications = notifications.ToList();
			}
		}

		/// <summary>
		/// Within each key group, future entries sort first by the !IsInFuture key (false before
		/// true), then by position in Priorities. Past entries are always kept, and future ones
		/// only while their index is below count. IndexOf gives -1 for names not in Priorities, so
		/// those rank ahead. For example, with a cap of 2 and future entries ranked 0, 3 and -1 in
		/// one hour, the ones ranked -1 and 0 stay.
		/// </summary>
		private IEnumerable<Notification> LimitBySelector<TKey> (IEnumerable<Notification> source, int count, Func<Notification, TKey> selector)
		{
			return source.GroupBy(selector).SelectMany(x => x.OrderBy(y => !IsInFuture(y)).ThenBy(y => _settings.Priorities.IndexOf(y.ReferenceName)).Where((y, i) => !IsInFuture(y) || i < count));
		}

		private IEnumerable<Notification> GetPastNotifications(IEnumerable<Notification> source)
		{
			return source.Where(x => !IsInFuture(x));
		}
		
		private IEnumerable<Notification> GetFutureNotifications(IEnumerable<Notification> source)
		{
			return source.Where(IsInFuture);
		}

		private bool IsInFuture(Notification notification)
		{
			// An entry due exactly now counts as future.
			return notification.Time >= UtcNow;
		}
		#endregion
		
		#region helpers
		private DateTime UtcNow { get { return TimeProvider != null ? TimeProvider ()	: DateTime.UtcNow; } }
		private DateTime Now	{ get {	return UtcNow.ToLocalTime();	} }
		/// <summary>
		/// At UTC+2, at 01:00 local time on day D, this gives 22:00 UTC on day D-1.
		/// </summary>
		private DateTime UtcToday   { get { return Now.Date.ToUniversalTime (); } }

		public object AsJson
		{
			get
			{
				DateTime todayUtc = UtcToday;
				return _activeNotifications.Where (x => x.Time >= todayUtc)
					.Select (x => x.AsJson).ToList();
			}
		}
		#endregion

        #region classes
		public class Notification
		{
			public Notification () {}
			public string ReferenceName { get; set; }
			public string Title { get; set; }
			public string Message { get; set; }
			public DateTime Time { get; set; }
			
			/// <summary>
			/// Returns null for a null or non-Dictionary input, and logs and returns null when a
			/// key is missing or "time" is not a boxed long. Initialize filters those nulls out.
			/// </summary>
			public static Notification FromJson (object json)
			{
				Notification l = null;

				Dictionary<string, object> dict = json as Dictionary<string, object>;
				if (dict != null)
				{
					try
					{
						l = new Notification () {
							ReferenceName = dict["reference-name"] as string,
							Title = dict["title"] as string,
							Message = dict["message"] as string,
							Time = new DateTime((long)dict["time"], System.DateTimeKind.Utc)
						};
					}
					catch (System.Exception e)
					{
						Debug.LogException (e);
						return null;
					}
				}

				return l;
			}

			public object AsJson
			{
				get
				{
					Dictionary<string, object> dict = new Dictionary<string, object>();
					dict.Add ("reference-name", ReferenceName);
					dict.Add ("title", Title);
					dict.Add ("message", Message);
					// Only the ticks are stored, and FromJson marks them as UTC, so round trips
					// assume Time was already UTC.
					dict.Add ("time", Time.Ticks);

					return dict;
				}
			}

			public override string ToString ()
			{
				// The "f" format shows the full date and short time in local time.
				return string.Format("[ reference-name: {0}, title: {1}, message: {2}, time: {3:f} ]",
				                     ReferenceName, Title, Message, Time.ToLocalTime ());
			}
		}
		
		public class NotificationReceivedEventArgs : EventArgs
		{
			public NotificationReceivedEventArgs (string message, IDictionary userInfo)
			{
				this.Message = message;
				this.UserInfo = userInfo;
			}
			public string Message { get; private set; }
			public IDictionary UserInfo { get; private set; }
		}
        #endregion
	}
}
