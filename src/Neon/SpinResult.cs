namespace ZenteNix.Neon
{
	/// <summary>
	/// One spin's outcome: the stop index and symbol (null for a blank) of each reel, the payout
	/// they make (null when none) and the winnings, Bet x Prize x Multiplier.
	/// </summary>
	public class SpinResult
	{
		public SpinResult(int bet, int[] stopIndices, Symbol[] symbols, Payout payout, int multiplier)
		{
			Bet = bet;
			StopIndices = stopIndices;
			Symbols = symbols;
			Payout = payout;
			Multiplier = multiplier;
			Winnings = payout == null ? 0 : bet * payout.Prize * multiplier;
		}

		#region Properties

		public int Bet { get; private set; }
		public int[] StopIndices { get; private set; }
		public Symbol[] Symbols { get; private set; }
		public Payout Payout { get; private set; }
		public int Multiplier { get; private set; }
		public int Winnings { get; private set; }

		/// <summary>Winnings in bets.</summary>
		public float NormalizedWinnings { get { return (float) Winnings / Bet; } }

		/// <summary>Winnings less the bet, in bets.</summary>
		public float NormalizedNetWinnings { get { return (float) (Winnings - Bet) / Bet; } }

		#endregion
	}
}
