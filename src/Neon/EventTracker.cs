using System.Collections.Generic;

using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Analytics. No analytics server is set up, so each event is written to the log as one line:
	/// "[Event] name {properties as JSON}", the persistent properties merged under the event's own.
	/// </summary>
	public class EventTracker
	{
		private static EventTracker _instance;

		private readonly Dictionary<string, object> _userProperties = new Dictionary<string, object>();

		public static EventTracker Instance { get { return _instance ?? (_instance = new EventTracker()); } }

		public IDictionary<string, object> PersistentProperties { get; private set; }

		private EventTracker()
		{
			PersistentProperties = new Dictionary<string, object>();
		}

		public void SendEvent(string name, IDictionary<string, object> properties = null)
		{
			var merged = new Dictionary<string, object>(PersistentProperties);
			if (properties != null)
			{
				foreach (var pair in properties)
				{
					merged[pair.Key] = pair.Value;
				}
			}

			Debug.Log("[Event] " + name + " " + MiniJSON.Json.Serialize(merged));
		}

		public void SetUserProperties(IDictionary<string, object> properties)
		{
			foreach (var pair in properties)
			{
				_userProperties[pair.Key] = pair.Value;
			}

			Debug.Log("[UserProperties] " + MiniJSON.Json.Serialize(_userProperties));
		}
	}
}
