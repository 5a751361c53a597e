/*
 * Connects the shared purchase flow to the Amazon Appstore IAP v2 plugin. Each public call either
 * answers at once or builds one of the private request objects below. That object registers a
 * listener on the plugin singleton, sends its request and forwards only the response whose
 * RequestId matches its own. A response counts as success only when Status equals "SUCCESSFUL";
 * any other status is passed back as the error text. Receipts become PurchasedProduct values whose
 * OrderId is the Amazon receipt id, which FulfillPurchasedProducts later sends back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.amazon.device.iap.cpt;
using UnityEngine;

namespace ZenteNix.IAP
{
	public class AmazonPlatform : MonoBehaviour, IPlatform
	{
		/// <summary>
		/// No setup step is needed here, so success is reported synchronously, before the method
		/// returns.
		/// </summary>
		public void Initialize(Action<bool, string> onComplete)
		{
			onComplete(true, null);
		}

		public void RefreshInventory(Inventory inventory, Action<bool, string> onComplete)
		{
			var skus = inventory.Products.Where(x => x.Skus.AmazonAppStore != null)
				.Select(x => x.Skus.AmazonAppStore.Sku)
				.ToList();

			// With no Amazon SKUs the products are left untouched, including their Available
			// flags, and success is reported synchronously.
			if (skus.Count == 0)
			{
				onComplete(true, null);
				return;
			}

			new GetProductDataRequest(skus, delegate(GetProductDataResponse response)
			{
				var succeeded = response.Status == "SUCCESSFUL";
				if (!succeeded)
				{
					onComplete(false, response.Status);
					return;
				}

				var products = response.ProductDataMap;
				// Every product is set: a missing Amazon SKU, a SKU listed as unavailable, or one
				// absent from ProductDataMap marks it unavailable; otherwise price and title come
				// from the returned data.
				foreach (var product in inventory.Products)
				{
					if (product.Skus.AmazonAppStore == null)
					{
						product.Available = false;
						continue;
					}

					var sku = product.Skus.AmazonAppStore.Sku;
					ProductData data;

					if (response.UnavailableSkus.Contains(sku) || !products.TryGetValue(sku, out data))
					{
						product.Available = false;
						continue;
					}

					product.Available = true;
					product.FormattedPrice = data.Price;
					product.Title = data.Title;
				}

				onComplete(true, null);
			}).Execute();
		}

		public void GetPurchasedProducts(ICollection<string> skus, Action<bool, string, IEnumerable<PurchasedProduct>> onComplete)
		{
			new GetPurchasedProductsRequest(delegate(GetPurchaseUpdatesResponse response)
			{
				if (response.Status == "SUCCESSFUL")
				{
					// Receipts lacking user data or a receipt object map to null in
					// CreatePurchasedProduct and are filtered out; the LINQ chain is lazy, so this
					// runs when the caller enumerates the result.
					onComplete(true,
						null,
						response.Receipts.Select(x => CreatePurchasedProduct(response.AmazonUserData, x)).Where(x => x != null));
				}
				else
				{
					onComplete(false, response.Status, null);
				}
			}).Execute();
		}

		public void Purchase(Product product, Action<bool, string, PurchasedProduct> onComplete)
		{
			if (product == null || product.Skus.AmazonAppStore == null)
			{
				onComplete(false, "Product does not have an Amazon AppStore SKU", null);
				return;
			}

			new PurchaseRequest(product.Skus.AmazonAppStore.Sku, delegate(PurchaseResponse response)
			{
				if (response.Status == "SUCCESSFUL")
				{
					onComplete(true, null, CreatePurchasedProduct(response.AmazonUserData, response.PurchaseReceipt));
				}
				else
				{
					onComplete(false, response.Status, null);
				}
			}).Execute();
		}

		public void FulfillPurchasedProducts(IEnumerable<PurchasedProduct> purchasedProducts)
		{
			foreach (var product in purchasedProducts)
			{
				// ReceiptId is the OrderId that CreatePurchasedProduct copied from the Amazon
				// receipt, so products built by this class send back their original receipt id.
				AmazonIapV2Impl.Instance.NotifyFulfillment(new NotifyFulfillmentInput
				{
					ReceiptId = product.OrderId,
					FulfillmentResult = "FULFILLED"
				});
			}
		}

		public PlatformSku GetSkuFromProduct(Product product)
		{
			return product.Skus.AmazonAppStore;
		}

		/// <summary>
		/// Returns null when either argument is null so callers can filter it out; Extras carries
		/// the receipt id and the Amazon user id under the "receipt" and "user-id" keys.
		/// </summary>
		private PurchasedProduct CreatePurchasedProduct(AmazonUserData userData, PurchaseReceipt receipt)
		{
			if (userData == null || receipt == null)
			{
				return null;
			}

			return new PurchasedProduct
			{
				Sku = receipt.Sku,
				OrderId = receipt.ReceiptId,
				Extras = new Dictionary<string, object>
				{
					{ "receipt", receipt.ReceiptId },
					{ "user-id", userData.UserId }
				}
			};
		}

		#region Amazon Requests
		/// <summary>
		/// Wraps one GetProductData call. The listener sits on the shared plugin instance, so the
		/// RequestId check keeps this callback from firing for other product-data responses.
		/// </summary>
		private class GetProductDataRequest
		{
			private readonly SkusInput _input;
			private readonly Action<GetProductDataResponse> _onComplete;

			private string _requestId;

			public GetProductDataRequest(List<string> skus, Action<GetProductDataResponse> onComplete)
			{
				_input = new SkusInput { Skus = skus };
				_onComplete = onComplete;
			}

			public void Execute()
			{
				AmazonIapV2Impl.Instance.AddGetProductDataResponseListener(OnGetProductDataResponse);
				_requestId = AmazonIapV2Impl.Instance.GetProductData(_input).RequestId;
			}

			private void OnGetProductDataResponse(GetProductDataResponse response)
			{
				if (response.RequestId == _requestId)
				{
					_onComplete(response);
				}
			}
		}

		/// <summary>
		/// Same listener-and-RequestId pattern as GetProductDataRequest, applied to
		/// GetPurchaseUpdates with Reset set to true.
		/// </summary>
		private class GetPurchasedProductsRequest
		{
			private readonly Action<GetPurchaseUpdatesResponse> _onComplete;

			private string _requestId;

			public GetPurchasedProductsRequest(Action<GetPurchaseUpdatesResponse> onComplete)
			{
				_onComplete = onComplete;
			}

			public void Execute()
			{
				AmazonIapV2Impl.Instance.AddGetPurchaseUpdatesResponseListener(OnGetPurchaseUpdatesResponse);
				_requestId = AmazonIapV2Impl.Instance.GetPurchaseUpdates(new ResetInput { Reset = true }).RequestId;
			}

			private void OnGetPurchaseUpdatesResponse(GetPurchaseUpdatesResponse response)
			{
				if (response.RequestId == _requestId)
				{
					_onComplete(response);
				}
			}
		}

		/// <summary>
		/// Same pattern for a single-SKU purchase; only the response carrying this purchase's
		/// RequestId reaches the callback.
		/// </summary>
		private class PurchaseRequest
		{
			private readonly SkuInput _input;
			private readonly Action<PurchaseResponse> _onComplete;

			private string _requestId;

			public PurchaseRequest(string sku, Action<PurchaseResponse> onComplete)
			{
				_input = new SkuInput { Sku = sku };
				_onComplete = onComplete;
			}

			public void Execute()
			{
				AmazonIapV2Impl.Instance.AddPurchaseResponseListener(OnPurchaseResponse);
				_requestId = AmazonIapV2Impl.Instance.Purchase(_input).RequestId;
			}

			private void OnPurchaseResponse(PurchaseResponse response)
			{
				if (response.RequestId == _requestId)
				{
					_onComplete(response);
				}
			}
		}
		#endregion
	}
}
