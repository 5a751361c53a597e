// Stand-in for Prime31's Google Play In-App Billing plugin: an in-memory store; purchases fail unless a test pays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string title;
		public string price;
	}

	public class GooglePurchase
	{
		public enum GooglePurchaseState { Purchased, Canceled, Refunded }

		public string productId;
		public string orderId;
		public string developerPayload;
		public string originalJson;
		public string signature;
		public GooglePurchaseState purchaseState;
	}

	// Events are raised at once, inside the GoogleIAB call that causes them.
	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;

		internal static void BillingSupported() { var h = billingSupportedEvent; if (h != null) h(); }
		internal static void QueryInventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { var h = queryInventorySucceededEvent; if (h != null) h(p, s); }
		internal static void QueryInventoryFailed(string error) { var h = queryInventoryFailedEvent; if (h != null) h(error); }
		internal static void PurchaseSucceeded(GooglePurchase p) { var h = purchaseSucceededEvent; if (h != null) h(p); }
		internal static void PurchaseFailed(string error, int code) { var h = purchaseFailedEvent; if (h != null) h(error, code); }
	}

	public static class GoogleIAB
	{
		/// <summary>Products on sale; empty unless a test (or the start program) fills it.</summary>
		public static readonly List<GoogleSkuInfo> Catalogue = new List<GoogleSkuInfo>();
		/// <summary>Set by a test: the next purchaseProduct is paid (used up by that purchase).</summary>
		public static bool PayNextPurchase;
		/// <summary>Set by a test: changes a paid purchase (e.g. its developerPayload) before it is answered.</summary>
		public static Action<GooglePurchase> AlterPurchase;

		static readonly List<GooglePurchase> Owned = new List<GooglePurchase>(); // paid, not yet consumed
		static string _key;

		public static void init(string publicKey)
		{
			_key = publicKey ?? "";
			GoogleIABManager.BillingSupported();
		}

		public static void queryInventory(string[] skus)
		{
			if (_key == null) { GoogleIABManager.QueryInventoryFailed("Billing is not set up"); return; }
			GoogleIABManager.QueryInventorySucceeded(Owned.Where(p => skus.Contains(p.productId)).ToList(),
				Catalogue.Where(s => skus.Contains(s.productId)).ToList());
		}

		// Failure codes are Google Play billing response codes.
		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (_key == null) { GoogleIABManager.PurchaseFailed("Billing is not set up", 3); return; }
			if (!Catalogue.Any(s => s.productId == sku)) { GoogleIABManager.PurchaseFailed("Item unavailable", 4); return; }
			if (Owned.Any(p => p.productId == sku)) { GoogleIABManager.PurchaseFailed("Item already owned", 7); return; }
			if (!PayNextPurchase) { GoogleIABManager.PurchaseFailed("Purchase not paid", 1); return; }
			PayNextPurchase = false;

			var purchase = new GooglePurchase
			{
				productId = sku,
				orderId = "GPA." + Guid.NewGuid().ToString("N"),
				developerPayload = developerPayload,
				purchaseState = GooglePurchase.GooglePurchaseState.Purchased
			};
			if (AlterPurchase != null) AlterPurchase(purchase);
			purchase.originalJson = MiniJSON.Json.Serialize(new Dictionary<string, object>
			{
				{ "orderId", purchase.orderId }, { "productId", purchase.productId },
				{ "purchaseState", (int)purchase.purchaseState }, { "developerPayload", purchase.developerPayload }
			});
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_key)))
				purchase.signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(purchase.originalJson)));
			Owned.Add(purchase);
			GoogleIABManager.PurchaseSucceeded(purchase);
		}

		public static void consumeProducts(string[] skus)
		{
			Owned.RemoveAll(p => skus.Contains(p.productId));
		}

		public static void Reset()
		{
			Catalogue.Clear();
			PayNextPurchase = false;
			AlterPurchase = null;
			Owned.Clear();
			_key = null;
		}
	}
}
