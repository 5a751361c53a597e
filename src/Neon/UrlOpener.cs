/*
 * Opens a URL read from runtime configuration under a serialized key, with a serialized default
 * URL passed as fallback.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class UrlOpener : MonoBehaviour
	{
		[SerializeField]
		private string _urlConfigKey;

		[SerializeField]
		private string _defaultUrl;

		private string Url
		{
			get
			{
				return RuntimeConfiguration.Instance.GetValue(_urlConfigKey, _defaultUrl);
			}
		}

		public void Open()
		{
			Application.OpenURL(Url);
		}
	}
}
