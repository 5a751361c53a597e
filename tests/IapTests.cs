/*
 * Tests every store adapter through one shared purchase flow, plus the JSON round trip of products
 * and purchases. The constructor resets Host and the Google and Amazon store fakes. Done records
 * each callback, and Ok runs Host until a callback has come and then clears it, so every platform
 * call can be checked like a synchronous one. Flow takes each platform in order through
 * initialize, inventory refresh, an unpaid and then a paid purchase, listing owned products and
 * fulfilling them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.amazon.device.iap.cpt;
using Prime31;
using UnityEngine;
using Xunit;
using ZenteNix.IAP;

namespace ZenteNix.Tests
{
	public class IapTests
	{
		/// <summary>
		/// Null means no callback yet. Ok resets it after reading, so the next wait cannot see an
		/// old answer.
		/// </summary>
		bool? _ok;
		string _error;
		PurchasedProduct _bought;

		public IapTests() { Host.Reset(); GoogleIAB.Reset(); AmazonIapV2Impl.Reset(); }

		// Product "a" has the sku "A" on Google Play and Amazon.
		static Product P(string id) { var s = new PlatformSku { Sku = id.ToUpper() }; return new Product { Id = id, Skus = new SkuSet { GooglePlay = s, AmazonAppStore = s } }; }
		static T Add<T>() where T : Component => new GameObject("iap").AddComponent<T>();
		/// <summary>
		/// Serializing and then parsing with MiniJSON hands Deserialize the types parsed JSON
		/// really has, such as long for integers.
		/// </summary>
		static object RoundTrip(object o) => MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(o));

		void Done(bool ok, string error) { _ok = ok; _error = error; }
		bool Ok()
		{
			Assert.True(Host.RunUntil(() => _ok != null, 3));
			var ok = _ok.Value;
			_ok = null;
			return ok;
		}
		/// <summary>
		/// The purchased product is stored even when the purchase fails, so a failed buy can be
		/// checked for a null product.
		/// </summary>
		bool Buy(IPlatform p, Product x) { p.Purchase(x, (ok, e, b) => { _bought = b; Done(ok, e); }); return Ok(); }
		List<PurchasedProduct> Owned(IPlatform p)
		{
			List<PurchasedProduct> owned = null;
			// The list is copied before Done, so it is complete when Ok returns. "B" is asked for
			// but never bought.
			p.GetPurchasedProducts(new[] { "A", "B" }, (ok, e, l) => { owned = l.ToList(); Done(ok, e); });
			Assert.True(Ok());
			return owned;
		}

		// The store lists only "A", as "Gems" for "$1"; pay makes the next purchase paid.
		void Flow(IPlatform p, Action pay, string seededOrder = null)
		{
			Product a = P("a"), b = P("b");
			p.Initialize(Done);
			Assert.True(Ok());
			p.RefreshInventory(new Inventory(new[] { a, b }), Done);
			Assert.True(Ok());
			// The store knows only "A", so the refresh marks b as unavailable.
			Assert.True(a.Available && !b.Available);
			Assert.Equal("Gems $1", a.Title + " " + a.FormattedPrice);
			// The first purchase fails because pay has not run yet; it must give an error and no
			// product.
			Assert.False(Buy(p, a));
			Assert.NotNull(_error);
			Assert.Null(_bought);
			pay();
			Assert.True(Buy(p, a));
			Assert.Equal("A", _bought.Sku);
			var owned = Owned(p);
			// When a purchase was seeded into the store, its order id is the one listed in place
			// of the id of the purchase just made.
			Assert.Equal("A " + (seededOrder ?? _bought.OrderId), owned.Select(x => x.Sku + " " + x.OrderId).Single());
			p.FulfillPurchasedProducts(owned);
			// After fulfilment, the same query returns nothing.
			Assert.Empty(Owned(p));
		}

		[Fact]
		public void GooglePlayRunsTheStoreAndRejectsAForeignPayload()
		{
			GoogleIAB.Catalogue.Add(new GoogleSkuInfo { productId = "A", title = "Gems", price = "$1" });
			var p = Add<GooglePlayPlatform>();
			Flow(p, () => GoogleIAB.PayNextPurchase = true);
			// After Flow the next purchase is paid again, but its developer payload is changed, so
			// the platform's own payload check has to reject it.
			GoogleIAB.PayNextPurchase = true;
			GoogleIAB.AlterPurchase = x => x.developerPayload = "other";
			Assert.False(Buy(p, P("a")));
			Assert.Equal("Developer payload does not match", _error);
		}

		[Fact]
		public void AmazonRunsTheStore()
		{
			AmazonIapV2Impl.Catalogue["A"] = new ProductData { Sku = "A", Title = "Gems", Price = "$1" };
			Flow(Add<AmazonPlatform>(), () => AmazonIapV2Impl.PayNextPurchase = true);
		}

		[Fact]
		public void EditorPlatformRunsTheStoreFromItsTestData()
		{
			var p = Add<EditorPlatform>();
			// Zeroes every delay field, so the editor platform answers within the few frames Ok
			// allows.
			foreach (var f in new[] { "_initDelay", "_refreshDelay", "_purchaseDelay", "_getPurchasesDelay" })
				Host.SetField(p, f, 0);
			// Purchases fail until Flow's pay step sets this to true.
			Host.SetField(p, "_purchasesSucceed", false);
			Host.SetField(p, "_productData", new[] { Nested("TestProduct", "_id", "a", "_available", true, "_title", "Gems", "_displayPrice", "$1") });
			// One unfulfilled purchase is seeded with order id "o1", which is why Flow is given
			// "o1" as seededOrder.
			Host.SetField(p, "_unfulfilledPurchasedProducts", new[] { Nested("TestPurchasedProduct", "_sku", "A", "_orderId", "o1") });
			Flow(p, () => Host.SetField(p, "_purchasesSucceed", true), "o1");
		}

		static object Nested(string type, params object[] fields)
		{
			// The nested test-data types are private, so they are found with
			// BindingFlags.NonPublic. Passing true to CreateInstance allows a non-public
			// constructor. The arguments after the type name are field name and value pairs.
			var o = Activator.CreateInstance(typeof(EditorPlatform).GetNestedType(type, BindingFlags.NonPublic), true);
			for (int i = 0; i < fields.Length; i += 2)
				Host.SetField(o, (string)fields[i], fields[i + 1]);
			return o;
		}

		[Fact]
		public void IosAnswersUnsupportedPlatform()
		{
			var p = Add<IosPlatform>();
			// iOS fails both purchase and query with the same error and never needs a store fake.
			Assert.False(Buy(p, P("a")));
			Assert.Equal("Unsupported platform", _error);
			p.GetPurchasedProducts(new[] { "A" }, (ok, e, l) => Done(ok, e));
			Assert.False(Ok());
			Assert.Equal("Unsupported platform", _error);
		}

		[Fact]
		public void ProductsReadBackWhatTheyWrite()
		{
			var a = P("a");
			a.Skus.GooglePlay.UsdCents = 99;
			a.Available = true;
			a.Title = "Gems";
			a.FormattedPrice = "$1";
			var b = new Product();
			b.Deserialize(RoundTrip(a.Serialize()));
			// UsdCents 99 must come back as an int, and the unset iOS sku must stay null.
			Assert.Equal(new object[] { "a", "A", 99, "A", null, true, "Gems", "$1" },
				new object[] { b.Id, b.Skus.GooglePlay.Sku, b.Skus.GooglePlay.UsdCents, b.Skus.AmazonAppStore.Sku, b.Skus.IosAppStore, b.Available, b.Title, b.FormattedPrice });

			var extras = new Dictionary<string, object> { { "receipt", "r" } };
			var p = PurchasedProduct.FromJson(RoundTrip(new PurchasedProduct { Sku = "A", OrderId = "o1", Extras = extras }.ToJson()));
			Assert.Equal("A o1", p.Sku + " " + p.OrderId);
			Assert.Equal(extras, p.Extras);
			// A purchase without "order-id" and one whose "sku" is a number must both throw
			// FormatException and not return a partial product.
			Assert.Throws<FormatException>(() => PurchasedProduct.FromJson(new Dictionary<string, object> { { "sku", "A" } }));
			Assert.Throws<FormatException>(() => PurchasedProduct.FromJson(new Dictionary<string, object> { { "sku", 1L }, { "order-id", "o" }, { "extras", null } }));
		}
	}
}
