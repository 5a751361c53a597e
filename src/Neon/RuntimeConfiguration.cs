using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenteNix.Neon
{
	/// <summary>
	/// The remote configuration: string values by key, as the config request returned them. The
	/// typed getters parse the string and give the default when the key is absent or unparsable.
	/// </summary>
	public class RuntimeConfiguration
	{
		private static RuntimeConfiguration _instance;

		private IDictionary<string, string> _values = new Dictionary<string, string>();

		public static RuntimeConfiguration Instance { get { return _instance ?? (_instance = new RuntimeConfiguration()); } }

		public IDictionary<string, string> AllValues { get { return _values; } }

		public void SetAllValues(IDictionary<string, string> values)
		{
			// A response without values (null) keeps the ones held.
			if (values != null)
			{
				_values = new Dictionary<string, string>(values);
			}
		}

		public string GetValue(string key, string defaultValue)
		{
			string value;
			return _values.TryGetValue(key, out value) && value != null ? value : defaultValue;
		}

		public int GetIntValue(string key, int defaultValue)
		{
			int value;
			return int.TryParse(GetValue(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public double GetDoubleValue(string key, double defaultValue)
		{
			double value;
			return double.TryParse(GetValue(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public bool GetBoolValue(string key, bool defaultValue)
		{
			bool value;
			return bool.TryParse(GetValue(key, null), out value) ? value : defaultValue;
		}

		/// <summary>
		/// The value parsed as JSON (objects as Dictionary&lt;string, object&gt;, arrays as
		/// List&lt;object&gt;, whole numbers as long).
		/// </summary>
		public object GetJson(string key, object defaultValue = null)
		{
			var value = GetValue(key, null);
			if (value == null)
			{
				return defaultValue;
			}

			try
			{
				return MiniJSON.Json.Deserialize(value) ?? defaultValue;
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}
	}
}
