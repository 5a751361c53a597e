// Stand-in for the Facebook SDK for Unity (Facebook.Unity): log-in as a local user; app events are printed.
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult
	{
		string Error { get; } // null on success
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
		public string TokenString { get; internal set; }
	}

	public static class FB
	{
		public const string LocalUserId = "local-user";

		/// <summary>Every LogPurchase call: amount and currency.</summary>
		public static readonly List<KeyValuePair<float, string>> LoggedPurchases = new List<KeyValuePair<float, string>>();

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

		// Like the SDK, the log-in is kept on the device until log-out.
		static string TokenFile => Path.Combine(Application.persistentDataPath, "facebook-token");

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (File.Exists(TokenFile)) AccessToken.CurrentAccessToken = new AccessToken { UserId = LocalUserId, TokenString = File.ReadAllText(TokenFile) };
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp() => Host.Out.WriteLine("[Facebook] ActivateApp");

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			// Here every log-in succeeds at once for the fixed local user, whatever permissions
			// are asked for. The Facebook SDK shows a log-in dialog and can return an error or a
			// cancel.
			AccessToken.CurrentAccessToken = new AccessToken { UserId = LocalUserId, TokenString = Guid.NewGuid().ToString("N") };
			File.WriteAllText(TokenFile, AccessToken.CurrentAccessToken.TokenString);
			if (callback != null) callback(new LoginResult());
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			File.Delete(TokenFile);
		}

		public static void LogPurchase(float amount, string currency)
		{
			LoggedPurchases.Add(new KeyValuePair<float, string>(amount, currency));
			Host.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "[Facebook] LogPurchase {0} {1}", amount, currency));
		}

		public static void Reset()
		{
			IsInitialized = false;
			AccessToken.CurrentAccessToken = null;
			LoggedPurchases.Clear();
		}

		class LoginResult : ILoginResult { public string Error => null; }
	}
}
