using System;
using System.Linq;

using UnityEngine;

using ZenteNix.IAP;

namespace ZenteNix.Unity.Economy
{
	/// <summary>
	/// A number of coins sold as one store product, named by its id.
	/// </summary>
	[Serializable]
	public class CoinPackage
	{
		[SerializeField]
		private int _coins;

		[SerializeField]
		private string _productId;

		public int Coins { get { return _coins; } }

		public string ProductId { get { return _productId; } }

		/// <summary>
		/// The inventory's product with ProductId; null before the store is initialized or when the
		/// inventory has no such product.
		/// </summary>
		public Product Product
		{
			get
			{
				var iapManager = IapManager.Instance;
				return iapManager == null || iapManager.Inventory == null
					? null
					: iapManager.Inventory.Products.FirstOrDefault(x => x.Id == _productId);
			}
		}
	}
}
