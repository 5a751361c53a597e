using UnityEngine;
using UnityEngine.UI;
using ZenteNix.IAP;
using ZenteNix.Unity.Economy;
using ZenteNix.UnityUtilities;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Offers coin packages, one entry each: the entry prefab is a Button with a Text beside it
	/// showing coins and price; a package whose product the store lacks cannot be bought.
	/// </summary>
	public class OutOfCoinsDialogController : MonoBehaviour
	{
		[SerializeField]
		private Button _entryPrefab;

		[SerializeField]
		private GameObject _entriesContainer;

		[SerializeField]
		private string _entryFormat = "{0:N0} COINS  {1}";

		[SerializeField]
		private Button _closeButton;

		private CoinPackage[] _coinPackages;

		public CoinPackage[] CoinPackages
		{
			get { return _coinPackages; }
			set
			{
				_coinPackages = value;
				foreach (var package in value)
				{
					var product = package.Product;
					var entry = _entryPrefab.InstantiateChild(_entriesContainer);
					entry.GetComponent<Text>().text = string.Format(_entryFormat, package.Coins, product != null ? product.FormattedPrice : "");
					entry.interactable = product != null;
					entry.onClick.AddListener(() => IapManager.Instance.Purchase(product));
				}
			}
		}

		private void Awake()
		{
			_closeButton.onClick.AddListener(() => Destroy(gameObject));
		}
	}
}
