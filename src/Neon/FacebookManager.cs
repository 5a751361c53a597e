/*
 * Connects the Facebook SDK login state to cloud save storage, gated by the runtime flag
 * "Facebook.Enabled". Initialize stores the persistence tracker, so it must run before LogIn or
 * LogOut. A successful login records analytics and creates a Facebook storage provider on the
 * tracker. Logout removes that provider again.
 */
namespace ZenteNix.Neon
{
	using Facebook.Unity;
	using System;
	using System.Collections.Generic;
	
	public class FacebookManager
	{
		private static FacebookManager _instance = null;

		private PersistenceTracker _persistenceTracker;
		private FacebookCloudStorageProvider _cloudStorageProvider;

		/// <summary>
		/// The single instance is created the first time this property is read.
		/// </summary>
		public static FacebookManager Instance { get { return _instance ?? (_instance = new FacebookManager()); } }

		public FacebookCloudStorageProvider CloudStorageProvider { get { return _cloudStorageProvider; } }

		public bool FacebookFeaturesEnabled
		{
			get { return RuntimeConfiguration.Instance.GetBoolValue("Facebook.Enabled", false); }
		}

		public void Initialize(PersistenceTracker persistenceTracker)
		{
			_persistenceTracker = persistenceTracker;

			if (FB.IsLoggedIn)
			{
				if (FacebookFeaturesEnabled)
				{
					SetCloudStorageProvider();
				}
				else
				{
					// shouldn't ever be logged in, but if for some reason it does get logged in, we should log out
					FB.LogOut();
				}
			}
		}

		public void LogIn(string source, Action<bool> onComplete)
		{
			// In these cases onComplete is never called, so callers cannot rely on getting a
			// callback.
			if (FB.IsLoggedIn || !FacebookFeaturesEnabled)
				return;
			
			FB.LogInWithReadPermissions(null, (result) => 
			{
				// An empty error alone is not enough, so a login that returns no error but leaves
				// no session still reports false.
				var success = (String.IsNullOrEmpty(result.Error) && FB.IsLoggedIn);
				if (success)
				{
					// set user property
					EventTracker.Instance.SetUserProperties(new Dictionary<string,object> { { "FBID", AccessToken.CurrentAccessToken.UserId } });

					// log event
					EventTracker.Instance.SendEvent("FacebookLogIn", 
					                                new Dictionary<string, object> { 
						{ "Source", source }
					});

					// set the cloud-storage provider to facebook
					SetCloudStorageProvider();
				}

				if (onComplete != null)
					onComplete(success);
			});
		}

		public void LogOut(string source)
		{
			if (!FB.IsLoggedIn || !FacebookFeaturesEnabled)
				return;

			FB.LogOut();

			EventTracker.Instance.SendEvent("FacebookLogOut", 
			                                new Dictionary<string, object> { 
				{ "Source", source }
			});

			// clear the cloud-storage provider
			_cloudStorageProvider = null;
			// Both references are cleared so the tracker stops using a provider tied to the ended
			// session.
			_persistenceTracker.CloudStorageProvider = null;
		}

		private void SetCloudStorageProvider()
		{
			// With the default 1.0 days and a first run at noon, writes are allowed from noon the
			// next day.
			double minDaysInstalled = RuntimeConfiguration.Instance.GetDoubleValue("Facebook.MinDaysInstalledForWrite", 1.0);
			_cloudStorageProvider = new FacebookCloudStorageProvider
			{
				WriteAllowed = (DateTime.UtcNow >= Player.Instance.Identity.FirstRunTime + TimeSpan.FromDays(minDaysInstalled))
			};
			_persistenceTracker.CloudStorageProvider = _cloudStorageProvider;
		}
	}
}
