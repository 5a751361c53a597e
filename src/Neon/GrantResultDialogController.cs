using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Lists the grants given, one line each (e.g. "+500 COINS"), or says nothing was given when
	/// there are none; the close button removes the dialog.
	/// </summary>
	public class GrantResultDialogController : MonoBehaviour
	{
		[SerializeField]
		private Text _text;

		[SerializeField]
		private string _lineFormat = "+{0} {1}";

		[SerializeField]
		private string _nothingGivenText = "Nothing was given";

		[SerializeField]
		private Button _closeButton;

		private IList<IDictionary<string, object>> _grants;

		public IList<IDictionary<string, object>> Grants
		{
			get { return _grants; }
			set
			{
				_grants = value;
				_text.text = (value == null || value.Count == 0)
					? _nothingGivenText
					: string.Join("\n", value.Select(x => string.Format(_lineFormat, x["Quantity"], ((string)x["Type"]).ToUpperInvariant())).ToArray());
			}
		}

		private void Awake()
		{
			_closeButton.onClick.AddListener(() => Destroy(gameObject));
		}
	}
}
