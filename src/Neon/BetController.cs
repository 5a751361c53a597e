/*
 * Keeps the player's current bet as an index into the machine's ValidBets list and shows that bet
 * in a UI text. Initialize must run before any other member, because it stores the machine that
 * CurrentBet and the bet-changing methods read. Every change to the index redraws the text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ZenteNix.Neon
{
	public class BetController : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private Text _text = null;

		[SerializeField]
		private string _format = null;

		[SerializeField]
		private int _defaultMinBetMaxLevel = 3;

		[SerializeField]
		private string _minBetMaxLevelConfigKey = "InitialBet.MinBetMaxLevel";

		[SerializeField]
		private double _defaultInitialBetWalletPercent = 5.0;

		[SerializeField]
		private string _initialBetWalletPercentConfigKey = "InitialBet.WalletPercent";

		#endregion
		#region Fields

		private int _currentBetIndex;
		private Machine _machine;

		#endregion
		#region Public API

		public int CurrentBet
		{
			// Reads the stored machine, so calling it before Initialize fails.
			get { return _machine.ValidBets[_currentBetIndex]; }
		}

		public void Initialize(Machine machine)
		{
			_machine = machine;
			// Players at or below the configured level (default 3) start at the lowest bet. Higher
			// levels get a bet sized to their wallet.
			if(Player.Instance.Progression.Experience.Level <=
				RuntimeConfiguration.Instance.GetIntValue(_minBetMaxLevelConfigKey, _defaultMinBetMaxLevel))
			{
				_currentBetIndex = 0;
			}
			else
			{
				var percent = RuntimeConfiguration.Instance.GetDoubleValue(
					_initialBetWalletPercentConfigKey, _defaultInitialBetWalletPercent);
				// With 2000 coins at 5 percent, the target is 100.
				var targetBet = (int) (Player.Instance.Wallet.Coins * percent / 100);
				// Stops at the first index whose next bet exceeds the target, or at the last
				// index. With bets 10, 50, 200 and a target of 100, it stops at index 1 (50). If
				// the second bet already exceeds the target, index 0 is kept.
				for (int i = 0; i < machine.ValidBets.Count; i += 1)
				{
					if(i == machine.ValidBets.Count - 1 || machine.ValidBets[i + 1] > targetBet)
					{
						_currentBetIndex = i;
						break;
					}
				}
			}
			UpdateBetDisplay();
		}

		public void MaximizeBet()
		{
			// Index 0 is the fallback when the wallet covers no bet. The loop scans from the top
			// for the highest bet the wallet can pay.
			_currentBetIndex = 0;
			var walletBalance = Player.Instance.Wallet.Coins;
			for (int i = _machine.ValidBets.Count - 1; i >= 0; i -= 1)
			{
				if(walletBalance >= _machine.ValidBets[i])
				{
					_currentBetIndex = i;
					break;
				}
			}

			UpdateBetDisplay();
		}

		public void IncrementBet()
		{
			// The index is clamped at both ends, so repeated presses stop at the last or first
			// bet.
			_currentBetIndex = Math.Min(_currentBetIndex + 1, _machine.ValidBets.Count - 1);
			UpdateBetDisplay();
		}

		public void DecrementBet()
		{
			_currentBetIndex = Math.Max(_currentBetIndex - 1, 0);
			UpdateBetDisplay();
		}

		#endregion
		#region Implementation

		private void UpdateBetDisplay()
		{
			_text.text = string.Format(_format, CurrentBet);
		}

		#endregion
	}
}
