/*
 * Applies server grant records to the local player. Each record's Type selects coins, XP or VIP
 * progress, Quantity gives the amount, and SubType "absolute" sets the total instead of adding to
 * it. Records that throw or have an unknown type are skipped, and the applied ones are returned.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ZenteNix.Neon
{
	public static class GrantGiver
	{
		public static IList<IDictionary<string, object>> Give(IList<IDictionary<string, object>> grants)
		{
			var givenGrants = new List<IDictionary<string, object>>();
			foreach (var grant in grants)
			{
				// Sent for every record before any field is read, so records that are later
				// skipped are still reported.
				EventTracker.Instance.SendEvent("RedeemedGrant", grant);

				try
				{
					var isAbsolute = (grant["SubType"] as string).ToLower() == "absolute";
					// Quantity must be a boxed long; any other numeric type throws here, and the
					// record is skipped through the catch.
					var typedAmount = (int)(long)grant["Quantity"];

					// Matching ignores case. An unrecognized type falls through without being
					// applied, returned or logged.
					switch ((grant["Type"] as string).ToLower())
					{
						case "coins":
							GrantCoins(typedAmount, isAbsolute);
							givenGrants.Add(grant);
							break;

						case "xp":
							GrantXp(typedAmount, isAbsolute);
							givenGrants.Add(grant);
							break;
						
						case "vip":
							GrantVip(typedAmount, isAbsolute);
							givenGrants.Add(grant);
							break;
						
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			return givenGrants;
		}

		private static void GrantCoins(int amount, bool absolute)
		{
			var player = Player.Instance;

			// With 100 coins and a quantity of 50, a relative grant gives 150 and an absolute one
			// gives 50; that result is what goes to ModifyCoins.
			var finalAmount = (absolute ? 0 : player.Wallet.Coins) + amount;

			player.Wallet.ModifyCoins(finalAmount, "Grant");
		}

		private static void GrantXp(int amount, bool absolute)
		{
			var player = Player.Instance;

			var finalAmount = (absolute ? 0 : player.Progression.Experience.TotalProgressPoints) + amount;

			player.Progression.Experience.SetTotalProgressPoints(finalAmount);
		}
		
		private static void GrantVip(int amount, bool absolute)
		{
			var player = Player.Instance;

			var finalAmount = (absolute ? 0 : player.Progression.Vip.TotalProgressPoints) + amount;

			player.Progression.Vip.SetTotalProgressPoints(finalAmount);
		}
	}
}
