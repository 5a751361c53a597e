/*
 * Holds one purchase record that is read from and written back to a loosely typed dictionary with
 * the keys "sku", "order-id" and "extras". FromJson casts each entry and turns a wrong type or a
 * missing key into a FormatException, and ToJson rebuilds the same layout. Equality and hashing
 * use only OrderId, so records with equal order ids match in sets and dictionaries whatever their
 * Sku or Extras.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenteNix.IAP
{
	public class PurchasedProduct : System.IEquatable<PurchasedProduct>
	{
		public string Sku { get; set; }
		public string OrderId { get; set; }
		public IDictionary<string, object> Extras { get; set; }


		/// <summary>
		/// Null values under any of the three keys pass through, because casting null to string or
		/// IDictionary succeeds.
		/// </summary>
		public static PurchasedProduct FromJson(object json)
		{
			try
			{
				IDictionary<string, object> dictionary = (IDictionary<string, object>)json;
				string sku = (string)dictionary["sku"];
				string orderId = (string)dictionary["order-id"];
				IDictionary<string, object> extras = (IDictionary<string, object>)dictionary["extras"];

				return new PurchasedProduct () {
					Sku = sku,
					OrderId = orderId,
					Extras = extras
				};
			}
			catch (InvalidCastException e)
			{
				throw new FormatException ("Provided json object is not of the correct format", e);
			}
			catch (KeyNotFoundException e)
			{
				throw new FormatException ("Provided json object is not of the correct format", e);
			}
		}

		public object ToJson()
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object> ();
			dictionary.Add ("sku", Sku);
			dictionary.Add ("order-id", OrderId);
			dictionary.Add ("extras", Extras);

			return dictionary;
		}

		public bool Equals (PurchasedProduct other)
		{
			// only OrderId is relevant
			return other != null && OrderId == other.OrderId;
		}

		public override bool Equals (object obj)
		{
			return Equals (obj as PurchasedProduct);
		}
		 
		public override int GetHashCode ()
		{
			return OrderId.GetHashCode ();
		}
	}
}
