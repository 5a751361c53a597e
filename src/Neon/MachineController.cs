/*
 * Runs one slot machine. On Start it applies any configured override to the machine spec,
 * subscribes to the display's spin request, and initializes the display and the bet controller. On
 * each spin request it charges the bet, picks a result (forced debug win, rating-flow win,
 * scheduled jackpot or normal spin), updates statistics and analytics, raises Spun, then plays the
 * spin. When the wallet cannot cover the bet, it shows the shortage instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZenteNix.Neon
{
	public class MachineController : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private Machine _machineSpec = null;

		[SerializeField]
		private string _machineOverrideFormat = "MachineSpec.{0}";

		[SerializeField]
		private int _ratingFlowMinWin = 10;

		[SerializeField]
		private int _ratingFlowMaxWin = 20;

		[SerializeField]
		private int _ratingFlowMinSpins = 2;

		[SerializeField]
		private int _ratingFlowMaxSpins = 5;

		[SerializeField]
		private MachineDisplay _machineDisplay = null;

		[SerializeField]
		private BetController _betController = null;

		[SerializeField]
		private bool _forceWin = false;
		
		[SerializeField]
		private int _forcedWinMinWin = 1;
		
		[SerializeField]
		private int _forcedWinMaxWin = -1;
		
		[SerializeField]
		private bool _forceExcitingSpin = false;

		#endregion
		#region Events

		/// <summary>
		/// Starts with an empty handler, so raising the event needs no null check.
		/// </summary>
		public event EventHandler<SpunEventArgs> Spun = delegate { };

		#endregion
		#region Fields

		private Player _player;
		private readonly System.Random _rng = new System.Random();

		private int _remainingSpinsUntilRatingFlowWin;

		#endregion
		#region Methods

		void Start()
		{
			_player = Player.Instance;

			var json = RuntimeConfiguration.Instance.GetJson(
				string.Format(_machineOverrideFormat, _machineSpec.name), null);
			if (json != null)
			{
				_machineSpec.OverrideValues(json);
			}

			_machineDisplay.Spun += OnSpun;

			_machineDisplay.Initialize(_machineSpec);
			
			_betController.Initialize(_machineSpec);

			// System.Random.Next excludes its upper bound, so with 2 and 5 the countdown is 2, 3
			// or 4.
			_remainingSpinsUntilRatingFlowWin = _rng.Next(_ratingFlowMinSpins, _ratingFlowMaxSpins);
		}

		private void OnSpun(object sender, EventArgs e)
		{
			var bet = _betController.CurrentBet;
			bool isRatingFlow = false;

			if(_player.Wallet.Coins >= bet)
			{
				var assist = PlayerAssistance.Instance.GetAssist(
					new KeyValuePair<string, double>("bet", bet));
				// Read before any jackpot is redeemed this spin, so the chance below uses the
				// count as it stood.
				var jackpotsRemainingBefore = Player.Instance.JackpotSchedule.GetJackpotsRemaining(-1);
				
				_player.Wallet.ModifyDeltaCoins(-1 * bet, "Spin");

				SpinResult result = null;
				// The forced-win flag takes effect only in debug builds.
				if(_forceWin && Debug.isDebugBuild)
				{
					result = _machineSpec.ForcedWinSpin(
						bet, _rng, _forcedWinMinWin, _forcedWinMaxWin);
				}
				else
				{
					bool ratingFlowSpin = false;
					if(RatingFlow.Instance.RewardAvailable && RatingFlow.Instance.ShouldShow)
					{
						// The countdown drops only on spins where a rating reward is available and
						// should show, and it is not reset after it fires.
						if(--_remainingSpinsUntilRatingFlowWin <= 0)
						{
							ratingFlowSpin = true;
							result = _machineSpec.ForcedWinSpin(
								bet, _rng, _ratingFlowMinWin, _ratingFlowMaxWin);
							// ForcedWinSpin can return null. In that case the reward stays
							// available, the countdown stays at or below zero, and a normal spin
							// follows.
							if (result != null)
							{
								isRatingFlow = true;
								RatingFlow.Instance.RewardAvailable = false;
							}
						}
					}

					if (!ratingFlowSpin && jackpotsRemainingBefore > 0)
					{
						var points = Player.Instance.Progression.Experience.GetPointsForLevel(
							Player.Instance.Progression.Experience.Level);
						var progressToLevel = points - 
							Player.Instance.Progression.Experience.CurrentLevelProgressPoints;
						// The chance is the bet divided by the points still needed per remaining
						// jackpot. With 1000 points left to level up and 4 jackpots remaining,
						// that is 250 per jackpot, so a bet of 50 hits with chance 0.2.
						var chance = bet / ((float)progressToLevel / jackpotsRemainingBefore);
					
						if(UnityEngine.Random.Range(0.0f, 1.0f) <= chance)
						{
							var jackpotAppointment = Player.Instance.JackpotSchedule.PeekJackpot(-1);
							result = _machineSpec.ForcedWinSpin(
								bet, _rng, jackpotAppointment.MinWin, jackpotAppointment.MaxWin);
							
							// Redeemed only when a win fits its range; else it stays for a later spin.
							if (result != null)
							{
								Player.Instance.JackpotSchedule.RedeemJackpot(-1);
								EventTracker.Instance.SendEvent("Jackpot", new Dictionary<string, object>{
									{ "MinWin", jackpotAppointment.MinWin },
									{ "MaxWin", jackpotAppointment.MaxWin },
								});
							}
						}
					}

				}

				if (result == null)
				{
					result = _machineSpec.Spin(bet, assist, _rng);
				}

				// A normal spin whose normalized win falls in the rating-flow range also marks the
				// prompt, if it should show.
				isRatingFlow |= result.NormalizedWinnings >= _ratingFlowMinWin &&
					result.NormalizedWinnings <= _ratingFlowMaxWin && RatingFlow.Instance.ShouldShow;

				_player.Statistics.Spins++;
				var streak = _player.Statistics.Streak;
				// Streak counts consecutive wins upward and losses downward, and a zero win counts
				// as a loss. A win after a streak of -3 resets to 0 and then gives 1. A loss at 2
				// gives -1.
				if ((streak < 0 && result.Winnings > 0) || (streak > 0 && result.Winnings <= 0))
				{
					streak = 0;
				}
				_player.Statistics.Streak = streak + (result.Winnings > 0 ? 1 : -1);
				_player.Statistics.TotalBets += result.Bet;
				_player.Statistics.TotalWinnings += result.Winnings;
				_player.Statistics.NormalizedWinnings += result.NormalizedWinnings;
				
				EventTracker.Instance.SendEvent("Spin", new Dictionary<string, object>{
					{ "Bet", result.Bet },
					{ "RawNetWin", result.Winnings - result.Bet },
					{ "NetWin", result.NormalizedNetWinnings },
					{ "Multiplier", result.Multiplier },
					{ "Match", result.Payout != null ? result.Payout.Match : "none" },
					{ "Assist", assist },
				});

				// && binds tighter than ||, so the debug flag needs a debug build, while the
				// near-miss and spec checks each stand alone.
				var isExciting = _forceExcitingSpin && Debug.isDebugBuild
						|| result.Payout != null && result.Payout.TriggersNearMiss
						|| _machineSpec.IsExcitingSpin(result);
				
				Spun(this, new SpunEventArgs(result, assist, isExciting));
				StartCoroutine(DoSpin(result, isExciting, isRatingFlow));
			}
			else
			{
				EventTracker.Instance.SendEvent("NotEnoughCoins", new Dictionary<string, object>{
					{ "Bet", bet },
				});
				StartCoroutine(_machineDisplay.NotEnoughCoins(bet));
			}
		}

		/// <summary>
		/// Credits winnings at once only when there is no coin animation; XP is added after the
		/// reels finish, based on the spin's own bet.
		/// </summary>
		private IEnumerator DoSpin(SpinResult result, bool isExciting, bool showRatingFlow)
		{
			var coinCountAnimator = _machineDisplay.GetCoinCountAnimator(result);
			if(coinCountAnimator == null)
			{
				_player.Wallet.ModifyDeltaCoins(result.Winnings, "Win");
			}

			if(showRatingFlow)
			{
				if (coinCountAnimator != null)
				{
					// The prompt waits until the coin count animation reports that it has
					// finished.
					coinCountAnimator.Finished += (sender, e) =>
					RatingFlow.Instance.Show("InGameWin");
				}
				else
				{
					RatingFlow.Instance.Show("InGameWin");
				}
			}

			yield return StartCoroutine(_machineDisplay.SpinToResult(result,
				coinCountAnimator, isExciting));
			// The cast truncates the result: 0.5 XP per coin on a bet of 25 gives 12.
			_player.Progression.Experience.TotalProgressPoints += (int) 
				(_machineSpec.XpPerBetCoin * result.Bet);
		}

		#endregion
	}

	/// <summary>
	/// Carries the spin result, the assist value used for it, and whether the spin was treated as
	/// exciting.
	/// </summary>
	public class SpunEventArgs : EventArgs
	{
		public SpunEventArgs(SpinResult spinResult, float assist, bool isExciting)
		{
			SpinResult = spinResult;
			Assist = assist;
			IsExciting = isExciting;
		}

		#region Properties

		public SpinResult SpinResult { get; private set; }
		public float Assist { get; private set; }
		public bool IsExciting { get; private set; }

		#endregion
	}
}
