using UnityEngine;
using ZenteNix.Collections;

namespace ZenteNix.Neon
{
	/// <summary>
	/// A winning line: Match holds one pattern per reel, comma separated, each a '|' list of a
	/// symbol key (a joker fits it too), "*" (any symbol), "-" (a blank) or "?" (anything); reels
	/// past the last pattern take anything. Prize is in bets.
	/// </summary>
	[System.Serializable]
	public class Payout
	{
		#region Serialized Fields

		[SerializeField]
		private string _friendlyName = null;

		[SerializeField]
		private int _prize;

		[SerializeField]
		private string _match = null;

		[SerializeField]
		private bool[] _slotHighlights = null;

		[SerializeField]
		private bool _triggersNearMiss = false;

		[SerializeField]
		private PrizeAnimationMappings _prizeAnimations = null;

		[SerializeField]
		private string _winAnimationName = null;

		#endregion
		#region Public API

		public string FriendlyName { get { return _friendlyName; } }
		public int Prize { get { return _prize; } internal set { _prize = value; } }
		public string Match { get { return _match; } }
		public bool[] SlotHighlights { get { return _slotHighlights; } }
		public bool TriggersNearMiss { get { return _triggersNearMiss; } }

		/// <summary>
		/// The prize animation named by _winAnimationName in the mappings, or null.
		/// </summary>
		public PrizeAnimationController WinAnimation
		{
			get
			{
				return _prizeAnimations == null || string.IsNullOrEmpty(_winAnimationName) ? null :
					_prizeAnimations.ToDictionary().GetValue(_winAnimationName, null);
			}
		}

		/// <summary>
		/// 0 when the symbol (null for a blank) does not fit the reel's pattern, 1 when it fits, 2
		/// when only a joker standing in for a symbol key makes it fit.
		/// </summary>
		internal int Fit(int reel, Symbol symbol)
		{
			var patterns = _match.Split(',');
			if (reel >= patterns.Length)
			{
				return 1;
			}
			int fit = 0;
			foreach (var option in patterns[reel].Split('|'))
			{
				var o = option.Trim();
				if (o == "?" || (symbol == null ? o == "-" : o == "*" || o == symbol.Key))
				{
					return 1;
				}
				if (symbol != null && symbol.Joker && o != "-" && o.Length > 0)
				{
					fit = 2;
				}
			}
			return fit;
		}

		#endregion
	}
}
