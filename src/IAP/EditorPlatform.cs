/*
 * Simulates the purchase platform inside the Unity editor from inspector-set data. Each IPlatform
 * call waits its configured delay in a coroutine on this component. It then answers according to
 * the matching success flag and error text, which are read when the delay ends, not when the call
 * is made. Products are matched by Id against _productData and purchases come from
 * _unfulfilledPurchasedProducts. Fulfillment can remove entries from that array so they are not
 * reported again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;

namespace ZenteNix.IAP
{
	public class EditorPlatform : MonoBehaviour, IPlatform
	{
		#region Data Fields
		/// <summary>
		/// Inventory entries looked up by product Id in RefreshInventory; products without an entry
		/// are marked unavailable.
		/// </summary>
		[SerializeField] private TestProduct[] _productData;

		/// <summary>
		/// JSON object parsed into the Extras of each simulated purchase; empty or non-object JSON
		/// yields an empty dictionary.
		/// </summary>
		[SerializeField] private string _purchaseParamsJson;
		#endregion

		#region Marshalling
		/// <summary>
		/// Purchases reported by GetPurchasedProducts until FulfillPurchasedProducts removes them
		/// by OrderId.
		/// </summary>
		[SerializeField] private TestPurchasedProduct[] _unfulfilledPurchasedProducts;
		#endregion

		#region Mocking

		#region Initialize
		[SerializeField] private bool _billingSupported = true;
		[SerializeField] private string _initError = "Intentional init failure";
		[SerializeField] private float _initDelay = 2.0f;
		#endregion

		#region Purchase
		[SerializeField] private bool _purchasesSucceed = true;
		[SerializeField] private string _purchaseError = "Intentional purchase failure";
		[SerializeField] private float _purchaseDelay = 2.0f;
		#endregion

		#region Refresh Inventory
		[SerializeField] private bool _refreshSucceeds = true;
		[SerializeField] private string _refreshError = "Intentional refresh failure";
		[SerializeField] private float _refreshDelay = 2.0f;
		#endregion

		#region Get Purchases
		[SerializeField] private bool _getPurchasesSucceeds = true;
		[SerializeField] private string _getPurchasesError = "Intentional get purchases failure";
		[SerializeField] private float _getPurchasesDelay = 2.0f;
		#endregion
		#endregion

		#region Test Controls
		/// <summary>
		/// When false, fulfilling leaves _unfulfilledPurchasedProducts unchanged, so the same
		/// purchases are reported on every GetPurchasedProducts call.
		/// </summary>
		[SerializeField] private bool _fulfillmentClearsTestData = true;
		#endregion

		#region IPlatform Implementation
		public void Initialize(Action<bool, string> onComplete)
		{
			Delay(_initDelay,
				delegate
				{
					onComplete(_billingSupported, _billingSupported ? null : _initError);
				});
		}

		public void RefreshInventory(Inventory inventory, Action<bool, string> onComplete)
		{
			Delay(_refreshDelay,
				delegate
				{
					if (!_refreshSucceeds)
					{
						onComplete(false, _refreshError);
						return;
					}

					foreach (var product in inventory.Products)
					{
						// Matching is on Id; when several entries share an Id, the first one wins.
						var data = _productData.FirstOrDefault(x => x.Id == product.Id);
						if (data != null)
						{
							product.Available = data.Available;
							product.Title = data.Title;
							product.FormattedPrice = data.DisplayPrice;
						}
						else
						{
							product.Available = false;
						}
					}

					onComplete(true, null);
				});
		}

		public void GetPurchasedProducts(ICollection<string> skus, Action<bool, string, IEnumerable<PurchasedProduct>> onComplete)
		{
			Delay(_getPurchasesDelay,
				delegate
				{
					if (!_getPurchasesSucceeds)
					{
						onComplete(false, _getPurchasesError, null);
						return;
					}

					// Null array entries map to null in CreatePurchasedProduct and are filtered
					// out.
					onComplete(true,
						null,
						_unfulfilledPurchasedProducts.Select(CreatePurchasedProduct).Where(x => x != null));
				});
		}

		public void Purchase(Product product, Action<bool, string, PurchasedProduct> onComplete)
		{
			Delay(_purchaseDelay,
				delegate
				{
					if (_purchasesSucceed)
					{
						// The SKU comes from the Google Play entry, as in GetSkuFromProduct, and
						// each purchase gets a fresh Guid as OrderId; it is not added to
						// _unfulfilledPurchasedProducts.
						onComplete(true, null, new PurchasedProduct
						{
							Sku = GetSkuFromProduct(product).Sku,
							OrderId = Guid.NewGuid().ToString(),
							Extras = (string.IsNullOrEmpty(_purchaseParamsJson) ? null : Json.Deserialize(_purchaseParamsJson) as IDictionary<string, object>) ?? new Dictionary<string, object>()
						});
					}
					else
					{
						onComplete(false, _purchaseError, null);
					}
				});
		}

		public void FulfillPurchasedProducts(IEnumerable<PurchasedProduct> purchasedProducts)
		{
			if (_fulfillmentClearsTestData)
			{
				// Removes every stored entry whose OrderId matches a fulfilled product, then
				// writes the array back; with entries A, B, C and B fulfilled, A and C remain.
				var productsList = _unfulfilledPurchasedProducts.ToList();
				foreach (var product in purchasedProducts)
				{
					productsList.RemoveAll(x => x.OrderId == product.OrderId);
				}

				_unfulfilledPurchasedProducts = productsList.ToArray();
			}
		}

		/// <summary>
		/// The editor reuses each product's Google Play SKU.
		/// </summary>
		public PlatformSku GetSkuFromProduct(Product product)
		{
			return product.Skus.GooglePlay;
		}

		private PurchasedProduct CreatePurchasedProduct(TestPurchasedProduct purchase)
		{
			if (purchase == null)
			{
				return null;
			}

			return new PurchasedProduct
			{
				Sku = purchase.Sku,
				OrderId = purchase.OrderId,
				Extras = purchase.Extras
			};
		}
		#endregion

		private void Delay(float delay, Action onComplete)
		{
			// Uses Unity's WaitForSeconds, so the delay follows scaled game time and the callback
			// runs on the main thread during a later frame.
			StartCoroutine(CoDelay(delay, onComplete));
		}

		private IEnumerator CoDelay(float delay, Action onComplete)
		{
			yield return new WaitForSeconds(delay);
			onComplete();
		}

		#region Contained Classes
		[Serializable]
		private class TestProduct
		{
			[SerializeField] private string _id;
			[SerializeField] private bool _available;
			[SerializeField] private string _title;
			[SerializeField] private string _displayPrice;

			public string Id
			{
				get { return _id; }
			}

			public bool Available
			{
				get { return _available; }
			}

			public string Title
			{
				get { return _title; }
			}

			public string DisplayPrice
			{
				get { return _displayPrice; }
			}
		}

		[Serializable]
		private class TestPurchasedProduct
		{
			[SerializeField] private string _sku;
			[SerializeField] private string _orderId;

			[SerializeField]
			private string _extrasJson;

			public string Sku
			{
				get { return _sku; }
			}

			public string OrderId
			{
				get { return _orderId; }
			}

			/// <summary>
			/// Parsed again on each access, so every read returns a new dictionary; empty or
			/// non-object JSON gives an empty one.
			/// </summary>
			public IDictionary<string, object> Extras
			{
				get
				{
					return (string.IsNullOrEmpty(_extrasJson) ? null : Json.Deserialize(_extrasJson) as IDictionary<string, object>) ?? new Dictionary<string, object>();
				}
			}
		}
		#endregion
	}
}
