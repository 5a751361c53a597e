using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

namespace ZenteNix.IAP
{
	/// <summary>
	/// Google Play adapter built on Prime31 IAB. Inventory queries share one queue so that only one
	/// queryInventory is running at any time.
	/// </summary>
	public class GooglePlayPlatform : MonoBehaviour, IPlatform
	{
		[SerializeField] private string _publicKey;
		/// <summary>
		/// Number of random bytes in the developer payload. Base64 output is ceil(n/3)*4
		/// characters, so 128 bytes gives 172 characters.
		/// </summary>
		[SerializeField] private int _payloadSizeBytes = 128;

		/// <summary>
		/// The call at the head of the queue is the one running. A completed call removes itself
		/// and then starts the next one.
		/// </summary>
		private readonly Queue<RefreshInventoryCall> _queuedInventoryRefreshes = new Queue<RefreshInventoryCall>();

		public void Initialize(Action<bool, string> onComplete)
		{
			new InitCall(_publicKey, onComplete).Execute();
		}

		public void RefreshInventory(Inventory inventory, Action<bool, string> onComplete)
		{
			var skus = inventory.Products.Select(GetSkuFromProduct).Where(x => x != null).Select(x => x.Sku).ToArray();
			if (!skus.Any())
			{
				onComplete(true, null);
				return;
			}

			// The handler takes inventory updates only from SKU details. A product whose SKU is
			// missing from the response becomes unavailable, and on failure nothing changes.
			_queuedInventoryRefreshes.Enqueue(new RefreshInventoryCall(skus,
				delegate(RefreshInventoryResponse response)
				{
					if (response.Succeeded)
					{
						// Map SKU data with inventory
						foreach (var product in inventory.Products)
						{
							var data = response.Products.FirstOrDefault(x => product.Skus.GooglePlay != null && x.productId == product.Skus.GooglePlay.Sku);
							if (data != null)
							{
								product.Available = true;
								product.Title = data.title;
								product.FormattedPrice = data.price;
							}
							else
							{
								product.Available = false;
							}
						}
					}

					// onComplete runs before the dequeue, so an exception thrown in it leaves this
					// call at the head and the queue stalls.
					onComplete(response.Succeeded, response.Error);

					_queuedInventoryRefreshes.Dequeue();
					if (_queuedInventoryRefreshes.Any())
					{
						_queuedInventoryRefreshes.First().Execute();
					}
				}));

			// Execute runs only when this call is the only one queued; otherwise it waits for the
			// calls ahead of it.
			if (_queuedInventoryRefreshes.Count == 1)
			{
				_queuedInventoryRefreshes.First().Execute();
			}
		}

		public void GetPurchasedProducts(ICollection<string> skus, Action<bool, string, IEnumerable<PurchasedProduct>> onComplete)
		{
			// When no SKUs are given, the result is an empty success and nothing is queued.
			// Purchases can only be found for the SKUs that are passed in.
			if (!skus.Any())
			{
				onComplete(true, null, Enumerable.Empty<PurchasedProduct>());
				return;
			}

			// This uses the same queryInventory path and queue as RefreshInventory; only the
			// purchases from the response are used.
			_queuedInventoryRefreshes.Enqueue(new RefreshInventoryCall(skus.ToArray(),
				delegate(RefreshInventoryResponse response)
				{
					var purchases = Enumerable.Empty<PurchasedProduct>();
					if (response.Succeeded)
					{
						purchases = response.Purchases.Select(CreatePurchasedProduct).Where(x => x != null);
					}

					onComplete(response.Succeeded, response.Error, purchases);

					_queuedInventoryRefreshes.Dequeue();
					if (_queuedInventoryRefreshes.Any())
					{
						_queuedInventoryRefreshes.First().Execute();
					}
				}));

			if (_queuedInventoryRefreshes.Count == 1)
			{
				_queuedInventoryRefreshes.First().Execute();
			}
		}

		public void Purchase(Product product, Action<bool, string, PurchasedProduct> onComplete)
		{
			if (product == null || product.Skus.GooglePlay == null)
			{
				onComplete(false, "Product does not have an Google Play SKU", null);
				return;
			}

			// Create the developer payload
			var rngCrypto = new System.Security.Cryptography.RNGCryptoServiceProvider();
			// Each purchase gets a fresh random payload, and it is checked against the one the
			// store returns so that a response for a different request is rejected.
			byte[] payloadBytes = new byte[_payloadSizeBytes];
			rngCrypto.GetBytes(payloadBytes);
			var developerPayload = Convert.ToBase64String(payloadBytes);

			new PurchaseCall(product.Skus.GooglePlay.Sku, developerPayload,
				delegate(PurchaseResponse response)
				{
					if (!response.Succeeded)
					{
						onComplete(false, response.Error, null);
						return;
					}
					// The payload is compared before purchaseState, so a mismatched response fails
					// no matter what its state is.
					if (response.Purchase.developerPayload != developerPayload)
					{
						onComplete(false, "Developer payload does not match", null);
						return;
					}
					// A state other than Purchased is reported as a user cancellation.
					if (response.Purchase.purchaseState != GooglePurchase.GooglePurchaseState.Purchased)
					{
						onComplete(false, "User cancelled", null);
						return;
					}

					onComplete(true, null, CreatePurchasedProduct(response.Purchase));
				}).Execute();
		}

		public void FulfillPurchasedProducts(IEnumerable<PurchasedProduct> purchasedProducts)
		{
			// Consumption goes by SKU, not by order id, so every owned unit of each listed SKU is
			// consumed.
			GoogleIAB.consumeProducts(purchasedProducts.Select(x => x.Sku).ToArray());
		}

		public PlatformSku GetSkuFromProduct(Product product)
		{
			return product.Skus.GooglePlay;
		}

		/// <summary>
		/// The original JSON and its signature are kept so the receipt can be verified elsewhere.
		/// </summary>
		private PurchasedProduct CreatePurchasedProduct(GooglePurchase purchase)
		{
			if (purchase == null)
			{
				return null;
			}

			return new PurchasedProduct
			{
				Sku = purchase.productId,
				OrderId = purchase.orderId,
				Extras = new Dictionary<string, object>
				{
					{ "developer-payload", purchase.developerPayload },
					{ "receipt", purchase.originalJson },
					{ "receipt-signature", purchase.signature }
				}
			};
		}

		#region Google Play Calls
		/// <summary>
		/// Startup process for IAB -- starts setup and reports whether billing is supported
		/// </summary>
		public class InitCall
		{
			private string _publicKey;
			private Action<bool, string> _onComplete;

			/// <summary>
			/// Call constructor, call Execute to start execution
			/// </summary>
			/// <param name="publicKey">Public key for your app from Google Play</param>
			/// <param name="onComplete">Handler to call when the call completes (i.e., when billing setup completes or OnBillingNotSupported	 is fired)</param>
			public InitCall(string publicKey, Action<bool, string> onComplete)
			{
				_publicKey = publicKey;
				_onComplete = onComplete;
			}

			/// <summary>
			/// Starts Google IAB initialization.  After calling Execute, you must wait for your onComplete delegate to be called
			/// before making any other billing requests
			/// </summary>
			public void Execute()
			{
				// Events are registered before init so that a quick billing callback is not
				// missed.
				RegisterEvents();
				GoogleIAB.init(_publicKey);
			}

			private void OnBillingSupported()
			{
				// Whichever result arrives first unregisters both handlers, so onComplete runs
				// only once per init.
				UnregisterEvents();
				_onComplete(true, null);
			}

			private void OnBillingNotSupported(string error)
			{
				UnregisterEvents();
				_onComplete(false, error);
			}

			private void RegisterEvents()
			{
				GoogleIABManager.billingSupportedEvent += OnBillingSupported;
				GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
			}

			private void UnregisterEvents()
			{
				GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
				GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
			}
		}

		public class RefreshInventoryCall
		{
			private string[] _skus;
			private Action<RefreshInventoryResponse> _onComplete;

			/// <summary>
			/// Call constructor, call Execute to start execution
			/// </summary>
			/// <param name="skus">SKUs to retrieve from Google Play</param>
			/// <param name="onComplete">Handler to call when the call completes (i.e., RefreshInventory completes or failed)</param>
			public RefreshInventoryCall(string[] skus, Action<RefreshInventoryResponse> onComplete)
			{
				_skus = skus;
				_onComplete = onComplete;
			}

			/// <summary>
			/// Refreshes inventory and confirms list of purchases. After calling Execute, you must wait for the onComplete delegate to be called before making another billing request.
			/// </summary>
			public void Execute()
			{
				// An empty SKU list completes at once with empty lists and does not call the
				// store.
				if (_skus == null || _skus.Length == 0)
				{
					_onComplete(new RefreshInventoryResponse
					{
						Succeeded = true,
						Purchases = new List<GooglePurchase>(),
						Products = new List<GoogleSkuInfo>()
					});
					return;
				}

				RegisterEvents();
				GoogleIAB.queryInventory(_skus);
			}

			private void RegisterEvents()
			{
				GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
				GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
			}

			private void UnregisterEvents()
			{
				GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
				GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
			}

			private void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
			{
				// Both handlers are removed before the callback, so a callback that starts the
				// next queued call gets only its own result events.
				UnregisterEvents();
				_onComplete(new RefreshInventoryResponse
				{
					Succeeded = true,
					Purchases = purchases,
					Products = products
				});
			}

			/// <summary>
			/// On failure, Purchases and Products stay null, so callers must check Succeeded first.
			/// </summary>
			private void OnQueryInventoryFailed(string error)
			{
				UnregisterEvents();
				_onComplete(new RefreshInventoryResponse
				{
					Succeeded = false,
					Error = error
				});
			}
		}

		public class RefreshInventoryResponse
		{
			public bool Succeeded { get; set; }
			public string Error { get; set; }
			public List<GooglePurchase> Purchases { get; set; }
			public List<GoogleSkuInfo> Products { get; set; }
		}

		/// <summary>
		/// Initiates the purchase of a given in-app billing product by SKU.
		/// </summary>
		public class PurchaseCall
		{
			private string _sku;
			private string _developerPayload;
			private Action<PurchaseResponse> _onComplete;

			/// <summary>
			/// Call constructor, call Execute to start execution
			/// </summary>
			/// <param name="sku">SKU of in-app product to buy</param>
			/// <param name="developerPayload">Optional arbitrary string returned with purchase data. Maximum of 768 characters.</param>
			/// <param name="onComplete">Handler to call when the call completes (i.e., purchase succeeds or fails)</param>
			public PurchaseCall(string sku, string developerPayload, Action<PurchaseResponse> onComplete)
			{
				_sku = sku;
				_developerPayload = developerPayload;
				_onComplete = onComplete;
			}

			/// <summary>
			/// Starts in-app purchase. After calling Execute, you must wait for the onComplete delegate to be called before making another billing request.
			/// </summary>
			public void Execute()
			{
				RegisterEvents();
				GoogleIAB.purchaseProduct(_sku, _developerPayload);
			}

			private void RegisterEvents()
			{
				// These are global events. If two purchases overlap, both calls receive the first
				// result; the payload check in Purchase catches the mismatch.
				GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
				GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
			}

			private void UnregisterEvents()
			{
				GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
				GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
			}

			private void OnPurchaseSucceeded(GooglePurchase purchase)
			{
				UnregisterEvents();
				_onComplete(new PurchaseResponse
				{
					Succeeded = true,
					Purchase = purchase
				});
			}

			/// <summary>
			/// The error code is dropped, so only the message reaches the caller.
			/// </summary>
			private void OnPurchaseFailed(string error, int errorCode)
			{
				UnregisterEvents();
				_onComplete(new PurchaseResponse
				{
					Succeeded = false,
					Error = error
				});
			}
		}

		public class PurchaseResponse
		{
			public bool Succeeded { get; set; }
			public string Error { get; set; }
			public GooglePurchase Purchase { get; set; }
		}
		#endregion
	}
}
