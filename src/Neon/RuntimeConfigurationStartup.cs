/*
 * Startup step that requests runtime configuration from the server, sending session details about
 * the device and player. It stores the returned values and then signals completion, so the startup
 * sequence can move on.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ZenteNix.CymeLix;
using ZenteNix.SystemExtensions;

namespace ZenteNix.Neon
{
	public class RuntimeConfigurationStartup : MonoBehaviour, IStartupInitializable
	{
		public event EventHandler InitializeComplete = delegate { };

		public void Initialize()
		{
			API.GetConfig(result =>
			{
				var runtimeConfiguration = RuntimeConfiguration.Instance;

				var values = runtimeConfiguration.AllValues;

				// On failure, the values already held are written back unchanged and the error is
				// logged, so the app keeps what it had.
				if (result.Success)
				{
					values = result.Values;
				}
				else
				{
					Debug.LogError("Failed to initialize runtime configuration: " + result.Error);
				}

				runtimeConfiguration.SetAllValues(values);

				// Raised on success and failure alike, so a configuration error never holds up the
				// startup sequence.
				InitializeComplete(this, EventArgs.Empty);
			}, GetSessionParams());
		}

		private Dictionary<string, object> GetSessionParams()
		{
			var player = Player.Instance;

			var @params = new Dictionary<string, object>();
			@params.Add("Version", TrackedBundleVersion.Current.version);
			@params.Add("OS", SystemInfo.operatingSystem);
			// The install date goes as Unix time text; several counters and flags below are sent
			// as fixed values.
			@params.Add("InstallDate", player.Identity.FirstRunTime.GetUnixTime().ToString());
			@params.Add("StarCount", 0);
			@params.Add("CoinCount", player.Wallet.Coins);
			@params.Add("RoundsPlayed", 0);
			@params.Add("RoundsWon", 0);
			@params.Add("NumPurchasedDeckPacks", 0);
			@params.Add("FBID", string.Empty);
			@params.Add("DeviceId", player.Identity.DeviceId);
			@params.Add("Amazon", false);

			return @params;
		}
	}
}
