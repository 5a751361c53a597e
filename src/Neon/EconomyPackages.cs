using System.Linq;

using UnityEngine;

using ZenteNix.IAP;
using ZenteNix.Unity.Economy;

namespace ZenteNix.Neon
{
	/// <summary>
	/// The coin packages on sale; credits a package's coins to the wallet when its product is
	/// bought (or a paid purchase is restored).
	/// </summary>
	public class EconomyPackages : MonoBehaviour
	{
		[SerializeField]
		private CoinPackage[] _coinPackages = new CoinPackage[0];

		public static EconomyPackages Instance { get; private set; }

		/// <summary>
		/// Only the packages whose product the store has available.
		/// </summary>
		public CoinPackage[] CoinPackages
		{
			get { return _coinPackages.Where(x => x.Product != null && x.Product.Available).ToArray(); }
		}

		private void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Call once, after IapManager.Initialize.
		/// </summary>
		public void Initialize()
		{
			IapManager.Instance.PurchaseComplete += OnPurchaseComplete;
		}

		private void OnPurchaseComplete(object sender, PurchaseCompleteEventArgs e)
		{
			if (!e.Succeeded)
			{
				return;
			}

			var product = IapManager.Instance.GetProductBySku(e.PurchasedProduct.Sku);
			var package = product == null ? null : _coinPackages.FirstOrDefault(x => x.ProductId == product.Id);
			if (package != null)
			{
				Player.Instance.Wallet.ModifyDeltaCoins(package.Coins, "Purchase");
			}
		}
	}
}
