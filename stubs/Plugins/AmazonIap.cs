// Stand-in for Amazon's In-App Purchasing plugin for Unity (com.amazon.device.iap.cpt): in-memory store, answers a frame later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.amazon.device.iap.cpt
{
	public class RequestOutput { public string RequestId; }
	public class SkusInput { public List<string> Skus; }
	public class SkuInput { public string Sku; }
	public class ResetInput { public bool Reset; }
	public class NotifyFulfillmentInput { public string ReceiptId; public string FulfillmentResult; }
	public class AmazonUserData { public string UserId; }
	public class ProductData { public string Sku; public string Title; public string Price; }
	public class PurchaseReceipt { public string ReceiptId; public string Sku; }

	public class GetProductDataResponse
	{
		public string RequestId;
		public string Status;
		public Dictionary<string, ProductData> ProductDataMap;
		public List<string> UnavailableSkus;
	}

	public class GetPurchaseUpdatesResponse
	{
		public string RequestId;
		public string Status;
		public AmazonUserData AmazonUserData;
		public List<PurchaseReceipt> Receipts;
	}

	public class PurchaseResponse
	{
		public string RequestId;
		public string Status;
		public AmazonUserData AmazonUserData;
		public PurchaseReceipt PurchaseReceipt;
	}

	public class AmazonIapV2Impl
	{
		public const string LocalUserId = "local-user";

		static AmazonIapV2Impl _instance;
		public static AmazonIapV2Impl Instance => _instance ?? (_instance = new AmazonIapV2Impl());

		/// <summary>Products on sale by sku (Title, Price); empty unless a test fills it.</summary>
		public static readonly Dictionary<string, ProductData> Catalogue = new Dictionary<string, ProductData>();
		/// <summary>Set by a test: the next Purchase is paid (used up by that purchase).</summary>
		public static bool PayNextPurchase;

		/// <summary>Forgets listeners, receipts, the catalogue and the paid mark.</summary>
		public static void Reset()
		{
			_instance = null;
			Catalogue.Clear();
			PayNextPurchase = false;
		}

		readonly List<Action<GetProductDataResponse>> _productDataListeners = new List<Action<GetProductDataResponse>>();
		readonly List<Action<GetPurchaseUpdatesResponse>> _updatesListeners = new List<Action<GetPurchaseUpdatesResponse>>();
		readonly List<Action<PurchaseResponse>> _purchaseListeners = new List<Action<PurchaseResponse>>();
		readonly List<PurchaseReceipt> _unfulfilled = new List<PurchaseReceipt>();
		Runner _runner;

		public void AddGetProductDataResponseListener(Action<GetProductDataResponse> listener) { _productDataListeners.Add(listener); }
		public void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> listener) { _updatesListeners.Add(listener); }
		public void AddPurchaseResponseListener(Action<PurchaseResponse> listener) { _purchaseListeners.Add(listener); }

		/// <summary>
		/// Product data comes only from the static Catalogue here, and the request always reports
		/// SUCCESSFUL. Amazon's service answers from its own store data and can report a failure.
		/// </summary>
		public RequestOutput GetProductData(SkusInput input)
		{
			var id = NewId();
			var response = new GetProductDataResponse
			{
				RequestId = id,
				Status = "SUCCESSFUL",
				ProductDataMap = input.Skus.Where(Catalogue.ContainsKey).Distinct().ToDictionary(s => s, s => Catalogue[s]),
				UnavailableSkus = input.Skus.Where(s => !Catalogue.ContainsKey(s)).ToList()
			};
			return Answer(id, _productDataListeners, response);
		}

		// Lists every receipt not yet fulfilled, whatever input.Reset says.
		public RequestOutput GetPurchaseUpdates(ResetInput input)
		{
			var id = NewId();
			var response = new GetPurchaseUpdatesResponse
			{
				RequestId = id,
				Status = "SUCCESSFUL",
				AmazonUserData = new AmazonUserData { UserId = LocalUserId },
				Receipts = _unfulfilled.ToList()
			};
			return Answer(id, _updatesListeners, response);
		}

		public RequestOutput Purchase(SkuInput input)
		{
			var id = NewId();
			var response = new PurchaseResponse { RequestId = id, AmazonUserData = new AmazonUserData { UserId = LocalUserId } };
			// A known sku fails here unless a test has set PayNextPurchase. No purchase dialog is
			// shown and nothing is charged, unlike Amazon's service, where the user confirms the
			// purchase.
			if (!Catalogue.ContainsKey(input.Sku)) response.Status = "INVALID_SKU";
			else if (!PayNextPurchase) response.Status = "FAILED";
			else
			{
				PayNextPurchase = false;
				response.Status = "SUCCESSFUL";
				response.PurchaseReceipt = new PurchaseReceipt { ReceiptId = NewId(), Sku = input.Sku };
				_unfulfilled.Add(response.PurchaseReceipt);
			}
			return Answer(id, _purchaseListeners, response);
		}

		public void NotifyFulfillment(NotifyFulfillmentInput input)
		{
			if (input.FulfillmentResult == "FULFILLED") _unfulfilled.RemoveAll(r => r.ReceiptId == input.ReceiptId);
		}

		static string NewId() => Guid.NewGuid().ToString();

		// The listeners hear the response one frame later, from a coroutine on a hidden object.
		RequestOutput Answer<T>(string id, List<Action<T>> listeners, T response)
		{
			if (_runner == null) _runner = new GameObject("AmazonIapV2Impl").AddComponent<Runner>();
			_runner.StartCoroutine(Deliver(listeners, response));
			return new RequestOutput { RequestId = id };
		}

		static IEnumerator Deliver<T>(List<Action<T>> listeners, T response)
		{
			yield return null;
			foreach (var listener in listeners.ToArray()) listener(response);
		}

		class Runner : MonoBehaviour { }
	}
}
