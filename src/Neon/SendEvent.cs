using System.Collections.Generic;

using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// An analytics event set up on an object: its name and its properties (a JSON object).
	/// </summary>
	public class SendEvent : MonoBehaviour
	{
		[SerializeField]
		private string _eventName;

		[SerializeField]
		private string _propertiesJson;

		/// <summary>
		/// Sends the event, the extra properties replacing serialized ones of the same key.
		/// </summary>
		public void ApplyWithExtraProperties(IDictionary<string, object> extraProperties)
		{
			var properties = (string.IsNullOrEmpty(_propertiesJson) ? null : MiniJSON.Json.Deserialize(_propertiesJson) as IDictionary<string, object>)
				?? new Dictionary<string, object>();
			foreach (var pair in extraProperties)
			{
				properties[pair.Key] = pair.Value;
			}

			EventTracker.Instance.SendEvent(_eventName, properties);
		}
	}
}
