using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Shows the wallet's coins, less the coins still counting up in animations: those are in the
	/// wallet already but appear step by step.
	/// </summary>
	public class CoinAmountDisplay : MonoBehaviour
	{
		[SerializeField]
		private Text _text;

		[SerializeField]
		private string _format = "{0:N0}";

		private readonly List<CoinCountAnimator> _animators = new List<CoinCountAnimator>();
		private Wallet _wallet;

		/// <summary>
		/// Credits amount to the wallet now; the shown number follows the animator's steps.
		/// </summary>
		public void ModifyCoinsAnimated(int amount, string source, CoinCountAnimator animator)
		{
			_animators.Add(animator);
			animator.DeltaApplied += (sender, e) => Refresh();
			animator.Finished += (sender, e) =>
			{
				_animators.Remove(animator);
				Refresh();
			};

			Player.Instance.Wallet.ModifyDeltaCoins(amount, source);
		}

		private void Start()
		{
			_wallet = Player.Instance.Wallet;
			_wallet.CoinsChanged += OnCoinsChanged;
			Refresh();
		}

		private void OnDestroy()
		{
			if (_wallet != null)
			{
				_wallet.CoinsChanged -= OnCoinsChanged;
			}
		}

		// Sent by SceneManager before the old scene goes: a count whose scene is leaving ends at once.
		private void OnSceneChanged()
		{
			foreach (var animator in _animators.ToArray())
			{
				animator.Cancel();
			}
		}

		private void OnCoinsChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			_text.text = string.Format(_format, Player.Instance.Wallet.Coins - _animators.Sum(x => x.RemainingCoins));
		}
	}
}
