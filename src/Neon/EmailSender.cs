/*
 * Opens a mailto link whose address, subject and body come from runtime configuration or
 * serialized defaults. Placeholders such as %VERSION% or %USERID% are replaced with live app and
 * player data first.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class EmailSender : MonoBehaviour
	{
		private static readonly string URL_FORMAT =
			"mailto:{0}?subject={1}&body={2}";

		[SerializeField]
		private string _toAddressConfigKey;

		[SerializeField]
		private string _defaultToAddress;

		[SerializeField]
		private string _subjectConfigKey;

		[SerializeField]
		private string _defaultSubject;

		[SerializeField]
		private string _bodyConfigKey;

		[TextArea(4, 10)]
		[SerializeField]
		private string _defaultBody;

		private string ToAddress
		{
			get
			{
				return FillTemplate(
					RuntimeConfiguration.Instance.GetValue(_toAddressConfigKey, _defaultToAddress)
				);
			}
		}

		private string Subject
		{
			get
			{
				return FillTemplate(
					RuntimeConfiguration.Instance.GetValue(_subjectConfigKey, _defaultSubject)
				);
			}
		}

		private string Body
		{
			get
			{
				return FillTemplate(
					RuntimeConfiguration.Instance.GetValue(_bodyConfigKey, _defaultBody)
				);
			}
		}

		public void Send()
		{
			// Subject and body are URL-encoded, while the address goes in as is.
			Application.OpenURL(
				string.Format(URL_FORMAT,
					ToAddress,
					UrlEncode(Subject),
					UrlEncode(Body)
				)
			);
		}

		private string UrlEncode(string s)
		{
			// EscapeURL writes spaces as '+', which mailto links do not read as spaces, so each
			// '+' is rewritten as %20.
			return WWW.EscapeURL(s).Replace("+", "%20");
		}

		private string FillTemplate(string template)
		{
			var player = Player.Instance;

			// %PRODUCTNAME% cannot match inside %PRODUCTNAMECOMPACT%, because the next character
			// differs, so the order of replacements does not matter. The compact form of "My Game"
			// is "mygame".
			return template
				.Replace("%VERSION%", TrackedBundleVersion.Current.version)
				.Replace("%PRODUCTNAME%", Application.productName)
				.Replace("%PRODUCTNAMECOMPACT%", Application.productName.ToLower().Replace(" ", string.Empty))
				.Replace("%BUNDLEID%", TrackedBundleVersion.bundleIdentifier)
				.Replace("%USERID%", player.Identity.UserId)
				.Replace("%MARKET%", Market.Name)
				.Replace("%COINS%", player.Wallet.Coins.ToString())
				.Replace("%INSTALLDATE%", player.Identity.FirstRunTime.ToString());
		}
	}
}
