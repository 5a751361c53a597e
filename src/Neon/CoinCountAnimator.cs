using System;
using System.Collections;
using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Counts RemainingCoins down at CoinsPerSecond, one step a frame, raising DeltaApplied with
	/// each step's coins and Finished once at the end or on Cancel.
	/// </summary>
	public class CoinCountAnimator
	{
		public class DeltaAppliedEventArgs : EventArgs
		{
			public DeltaAppliedEventArgs(int value)
			{
				Value = value;
			}

			public int Value { get; private set; }
		}

		private bool _finished;

		public event EventHandler<DeltaAppliedEventArgs> DeltaApplied = delegate { };
		public event EventHandler Finished = delegate { };

		public float CoinsPerSecond { get; set; }
		public int RemainingCoins { get; set; }
		public CoinAmountDisplay Display { get; set; }

		public IEnumerator Animate()
		{
			float owed = 0f;
			while (RemainingCoins > 0)
			{
				yield return null;
				owed += CoinsPerSecond * Time.deltaTime;
				int step = Math.Min((int)owed, RemainingCoins);
				if (step > 0)
				{
					owed -= step;
					Apply(step);
				}
			}

			Finish();
		}

		/// <summary>
		/// Applies the rest at once and finishes; a running Animate then ends quietly.
		/// </summary>
		public void Cancel()
		{
			if (RemainingCoins > 0)
			{
				Apply(RemainingCoins);
			}

			Finish();
		}

		private void Apply(int delta)
		{
			RemainingCoins -= delta;
			DeltaApplied(this, new DeltaAppliedEventArgs(delta));
		}

		private void Finish()
		{
			if (!_finished)
			{
				_finished = true;
				Finished(this, EventArgs.Empty);
			}
		}
	}
}
