// Stand-in for the Adjust SDK for Unity (com.adjust.sdk): start and tracked events are printed and recorded.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment { Sandbox, Production }
	public enum AdjustLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

	public class AdjustConfig
	{
		public string AppToken { get; private set; }
		public AdjustEnvironment Environment { get; private set; }
		public AdjustLogLevel LogLevel { get; private set; } = AdjustLogLevel.Info;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel) { LogLevel = logLevel; }
		/// <summary>
		/// The flag is ignored in this stub. In the Adjust SDK it makes tracked events go to the
		/// server in batches rather than one at a time.
		/// </summary>
		public void setEventBufferingEnabled(bool eventBufferingEnabled) { }
	}

	public class AdjustEvent
	{
		public string EventToken { get; private set; }
		public double? Revenue { get; private set; }
		public string Currency { get; private set; }

		public AdjustEvent(string eventToken) { EventToken = eventToken; }

		public void setRevenue(double amount, string currency)
		{
			Revenue = amount;
			Currency = currency;
		}
	}

	public class Adjust : MonoBehaviour
	{
		public AdjustEnvironment environment = AdjustEnvironment.Sandbox;
		public AdjustLogLevel logLevel = AdjustLogLevel.Info;
		public bool eventBuffering;

		/// <summary>The config of the last start call; null before it.</summary>
		public static AdjustConfig StartedConfig { get; private set; }
		/// <summary>Events tracked after start.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		public static void start(AdjustConfig config)
		{
			StartedConfig = config;
			Host.Out.WriteLine("[Adjust] start " + config.AppToken + " " + config.Environment);
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			if (StartedConfig == null)
			{
				Host.Out.WriteLine("[Adjust] not started, event dropped: " + adjustEvent.EventToken);
				return;
			}
			TrackedEvents.Add(adjustEvent);
			Host.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Adjust] trackEvent {0} {1} {2}",
				adjustEvent.EventToken, adjustEvent.Revenue, adjustEvent.Currency).TrimEnd());
		}

		public static void Reset()
		{
			StartedConfig = null;
			TrackedEvents.Clear();
		}
	}
}
