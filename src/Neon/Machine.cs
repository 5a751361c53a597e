using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// A slot machine's rules: reels of symbol slots, payouts matched against the symbols at the
	/// stops, and the valid bets. Win sizes are in bets.
	/// </summary>
	[CreateAssetMenu]
	public class Machine : ScriptableObject
	{
		#region Serialized Fields

		[SerializeField]
		private Reel[] _reels = null;

		[SerializeField]
		private Symbol[] _symbols = null;

		[SerializeField]
		private Payout[] _payouts = null;

		[SerializeField]
		private List<int> _validBets = null;

		[SerializeField]
		private float _xpPerBetCoin = 1;

		// Each joker standing in for a symbol key of the payout multiplies its winnings by this
		// (a line of jokers only standing in does not pay).
		[SerializeField]
		private int _jokerMultiplier = 2;

		#endregion
		#region Fields

		// Stop combinations tried per payout by ForcedWinSpin.
		private const int MaxForcedWinTries = 100000;

		#endregion
		#region Public API

		public Reel[] Reels { get { return _reels; } }
		public Symbol[] Symbols { get { return _symbols; } }
		public Payout[] Payouts { get { return _payouts; } }
		public IList<int> ValidBets { get { return _validBets; } }
		public float XpPerBetCoin { get { return _xpPerBetCoin; } }

		/// <summary>
		/// Keys of the JSON object, each optional: "valid-bets" (list), "xp-per-bet-coin" and
		/// "prizes" (payout friendly name to prize).
		/// </summary>
		public void OverrideValues(object json)
		{
			var dict = (Dictionary<string, object>) json;
			object value;
			if (dict.TryGetValue("valid-bets", out value))
			{
				_validBets = ((IList<object>) value).Select(x => Convert.ToInt32(x)).ToList();
			}
			if (dict.TryGetValue("xp-per-bet-coin", out value))
			{
				_xpPerBetCoin = Convert.ToSingle(value);
			}
			if (dict.TryGetValue("prizes", out value))
			{
				foreach (var pair in (Dictionary<string, object>) value)
				{
					foreach (var payout in _payouts.Where(x => x.FriendlyName == pair.Key))
					{
						payout.Prize = Convert.ToInt32(pair.Value);
					}
				}
			}
		}

		/// <summary>
		/// A random stop per reel. The assist gives extra draws (its whole part, plus one more
		/// with its fraction as the chance) and the best-paying draw is kept.
		/// </summary>
		public SpinResult Spin(int bet, float assist, System.Random rng)
		{
			var result = Evaluate(bet, _reels.Select(x => rng.Next(x.Slots.Length)).ToArray());
			var draws = assist > 0 ? (int) assist + (rng.NextDouble() < assist % 1 ? 1 : 0) : 0;
			for (; draws > 0; draws--)
			{
				var other = Evaluate(bet, _reels.Select(x => rng.Next(x.Slots.Length)).ToArray());
				if (other.Winnings > result.Winnings)
				{
					result = other;
				}
			}
			return result;
		}

		/// <summary>
		/// A result whose NormalizedWinnings lies in [minWin, maxWin] (no upper bound when maxWin
		/// is negative), or null when none is found: payouts in random order, each trying the
		/// stops whose symbols fit its pattern.
		/// </summary>
		public SpinResult ForcedWinSpin(int bet, System.Random rng, int minWin, int maxWin)
		{
			var maxMultiplier = Math.Pow(_jokerMultiplier, _reels.Length);
			foreach (var payout in _payouts.OrderBy(x => rng.Next()))
			{
				if ((maxWin >= 0 && payout.Prize > maxWin) || payout.Prize * maxMultiplier < minWin)
				{
					continue;
				}
				var stops = _reels.Select((reel, i) => Enumerable.Range(0, reel.Slots.Length)
					.Where(s => payout.Fit(i, SymbolAt(i, s)) > 0).OrderBy(x => rng.Next()).ToArray()).ToArray();
				if (stops.Any(x => x.Length == 0))
				{
					continue;
				}
				var pick = new int[stops.Length];
				for (int tries = 0; tries < MaxForcedWinTries; tries++)
				{
					var result = Evaluate(bet, pick.Select((p, i) => stops[i][p]).ToArray());
					if (result.NormalizedWinnings >= minWin && (maxWin < 0 || result.NormalizedWinnings <= maxWin))
					{
						return result;
					}
					// Next combination, the first reel turning fastest.
					int r = 0;
					while (r < pick.Length && ++pick[r] == stops[r].Length)
					{
						pick[r++] = 0;
					}
					if (r == pick.Length)
					{
						break;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// True when all reels but the last already fit a payout that triggers a near miss, so the
		/// last reel may still complete it.
		/// </summary>
		public bool IsExcitingSpin(SpinResult result)
		{
			return _payouts.Any(p => p.TriggersNearMiss &&
				Enumerable.Range(0, _reels.Length - 1).All(i => p.Fit(i, result.Symbols[i]) > 0));
		}

		#endregion
		#region Implementation

		private Symbol SymbolAt(int reel, int stop)
		{
			var key = _reels[reel].Slots[stop].KeyReference;
			return string.IsNullOrEmpty(key) ? null : _symbols.First(x => x.Key == key);
		}

		/// <summary>
		/// The payout paying most for the symbols at the stops, jokers' multipliers included.
		/// </summary>
		private SpinResult Evaluate(int bet, int[] stops)
		{
			var symbols = stops.Select((s, i) => SymbolAt(i, s)).ToArray();
			Payout best = null;
			int bestMultiplier = 1;
			foreach (var payout in _payouts)
			{
				int multiplier = 1, standIns = 0;
				for (int i = 0; i < symbols.Length && multiplier > 0; i++)
				{
					var fit = payout.Fit(i, symbols[i]);
					standIns += fit == 2 ? 1 : 0;
					multiplier *= fit == 2 ? _jokerMultiplier : fit;
				}
				// A line of jokers all standing in pays only as the jokers' own payout.
				if (multiplier > 0 && standIns < symbols.Length &&
					(best == null || payout.Prize * multiplier > best.Prize * bestMultiplier))
				{
					best = payout;
					bestMultiplier = multiplier;
				}
			}
			return new SpinResult(bet, stops, symbols, best, bestMultiplier);
		}

		#endregion
	}
}
