/*
 * Opens a store review page by filling the app id into a URL format taken from runtime
 * configuration, with a serialized default passed as fallback.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class ReviewPageOpener : MonoBehaviour
	{
		[SerializeField]
		private string _defaultGooglePlayUrlFormat = "market://details?id={0}";

		[SerializeField]
		private string _googlePlayUrlFormatConfigKey = "ReviewPageUrl.GooglePlay";

		[SerializeField]
		private string _defaultAmazonUrlFormat = "amzn://apps/android?p={0}";

		[SerializeField]
		private string _amazonUrlFormatConfigKey = "ReviewPageUrl.Amazon";

		[SerializeField]
		private string _defaultIosUrlFormat =
			"itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id={0}";

		[SerializeField]
		private string _iosUrlFormatConfigKey = "ReviewPageUrl.iOS";

		public string Url
		{
			get
			{
				var urlFormat = RuntimeConfiguration.Instance.GetValue(_googlePlayUrlFormatConfigKey, _defaultGooglePlayUrlFormat);
				return string.Format(urlFormat, AppInfo.AppId);
			}
		}

		public void Open()
		{
			Application.OpenURL(Url);
		}
	}
}
