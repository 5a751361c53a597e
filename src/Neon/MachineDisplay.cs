/*
 * Drives the slot machine screen. Spin and HoldSpin turn button presses into one of three actions:
 * fast-finishing reels that are still running, cancelling auto-spin, or requesting a new spin.
 * NextSpin raises a spin request as the Spun event, optionally after an ad. A handler then
 * supplies a SpinResult to SpinToResult, which plans per-reel pass counts so reels stop in
 * sequence, runs all reel coroutines together, updates the win text and header coin count-up,
 * plays any prize animation, and re-arms spinning. _spinAvailable blocks new spins while one is in
 * progress, and with AutoSpin on each finished spin immediately requests the next.
 */
using ZenteNix.Collections;
using ZenteNix.Unity.Economy;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ZenteNix.Neon
{
    public class MachineDisplay : MonoBehaviour
    {
        [SerializeField]
        private bool _logDebug;
        [SerializeField]
        private ReelDisplay[] _reels;
        [SerializeField]
        private Text _winText;
        [SerializeField]
        private string _winTextFormat;
        [SerializeField]
        private Button _spinButton;
        [SerializeField]
        private OutOfCoinsDialogController _outOfCoinsDialog;
        [SerializeField]
        private Animator _reelsAnimator;
        [SerializeField]
        private AdDisplayPoint _adDisplay;

        /// <summary>
        /// Extra full revolutions added to the last reel when a spin is flagged exciting.
        /// </summary>
        [SerializeField]
        private int _nearMissAdditionalPasses = 3;

        /// <summary>
        /// Count-up speed in coins per second is the bet times this value.
        /// </summary>
        [SerializeField]
        private float _coinCountUpMultiplier = 2f;

        [SerializeField]
        private string _adPlacementName = "InGame";

        private CoinAmountDisplay _headerCoins;
        private CoinCountAnimator _currentCoinAnimation;

        /// <summary>
        /// False from the start of SpinToResult until it finishes. Spin and HoldSpin only request a
        /// spin while this is true.
        /// </summary>
        private bool _spinAvailable = true;

        private bool _autoSpin;

        private bool _ignoreNextSpin;

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check even when nobody
        /// subscribes.
        /// </summary>
        public event System.EventHandler Spun = (a, b) => { };

        public bool AutoSpin
        {
            get
            {
                return _autoSpin;
            }
            set
            {
                _autoSpin = value;
                // Requires the spin button to carry an Animator, since the bool is set without a
                // null check.
                _spinButton.GetComponent<Animator>().SetBool("AutoSpin", value);
            }
        }

        /// <summary>
        /// Pairs reels with machineSpec.Reels by index, so the spec needs at least as many reels as
        /// _reels.
        /// </summary>
        public void Initialize(Machine machineSpec)
        {
            for (int i = 0; i < _reels.Length; ++i)
            {
                _reels[i].Initialize(machineSpec.Reels[i], machineSpec.Symbols);
            }

            _winText.text = string.Format(_winTextFormat, 0);

            var headerController = ZenteNix.UnityUtilities.GameObjectUtils.FindWithTag<HeaderController>("Header");
            _headerCoins = (headerController != null) ? headerController.CoinAmountDisplay : null;
        }

        /// <summary>
        /// Begins a new spin of the machine.
        /// </summary>
        public void Spin()
        {
            if (_ignoreNextSpin) // Clicks made from holding the button shouldn't immediately advance to the next spin
            {
                _ignoreNextSpin = false;
                return;
            }

            // If the user pushes the spin button if the machine is on auto-spin, stop the machine
            if (AutoSpin)
            {
                AutoSpin = false;
                return;
            }

            // While any reel can still be hurried, a press skips the rest of the spin animation on
            // every reel instead of starting a new spin.
            if (_reels.Any(x => x.FastFinishAvailable))
            {
                foreach (var r in _reels)
                {
                    r.FastFinishCurrentSpin();
                }
            }
            else if (_spinAvailable)
            {
                NextSpin();
            }
        }

        /// <summary>
        /// Starts spinning the machine automatically.
        /// </summary>
        public void HoldSpin()
        {
            if (!AutoSpin && _spinAvailable)
            {
                AutoSpin = true;
                // The press that started the hold also produces a click, and this flag makes Spin
                // drop exactly that one click.
                _ignoreNextSpin = true;
                NextSpin();
            }
        }

        /// <summary>
        /// Plays one spin to a result already decided elsewhere, then reports the winnings. The
        /// coin animator may be null, in which case the win text is set at once. isExciting
        /// lengthens the last reel and triggers anticipation animations.
        /// </summary>
        public IEnumerator SpinToResult(SpinResult result, CoinCountAnimator animator, bool isExciting)
        {
            if (_logDebug)
            {
                Debug.Log(string.Format("{0}: {1}", result.Symbols.Select(x => (x != null) ? x.Key : "blank").StringJoin(", "), result.Winnings));
            }

            _spinAvailable = false;
            if (animator != null && _headerCoins != null)
            {
                _currentCoinAnimation = animator;
                animator.Display = _headerCoins;
                // Clears the reference once counting ends, so NextSpin only cancels an animation
                // that is still running.
                animator.Finished += (sender, e) =>
                {
                    _currentCoinAnimation = null;
                };

                _headerCoins.ModifyCoinsAnimated(result.Winnings, "Win", animator);
            }

            int[] passCounts = new int[_reels.Length];
            float[] spinTimes = new float[_reels.Length];
            for (int i = 0; i < passCounts.Length; ++i)
            {
                // Each reel must spin at least as long as the previous one plus the difference in
                // their ideal times, so reels stop left to right. E.g. if reel 0 spins 1.5s and
                // the ideal times are 1.0 and 1.3, reel 1 must spin at least 1.8s.
                float minimumSpinTime = (i == 0) ? 0f : spinTimes[i - 1] + (_reels[i].IdealSpinTime - _reels[i - 1].IdealSpinTime);
                passCounts[i] = _reels[i].GetIdealPassCount(result.StopIndices[i], minimumSpinTime);
                spinTimes[i] = _reels[i].GetSpinTime(result.StopIndices[i], passCounts[i]);
            }

            if (isExciting)
            {
                // Added after the timing pass, so spinTimes excludes these passes and the last
                // reel runs noticeably longer than the others.
                passCounts[passCounts.Length - 1] += _nearMissAdditionalPasses;
            }

            var spinRoutines = new ZenteNix.UnityUtilities.MultiCoroutine(_reels.Select((x, i) => x.SpinToIndex(result.StopIndices[i], passCounts[i])).ToArray(), this);

            spinRoutines.CoroutineFinished += (sender, e) =>
            {
                // Fires when only one reel is still spinning, i.e. when the lengthened last reel
                // is on its own.
                if (isExciting && (sender as ZenteNix.UnityUtilities.MultiCoroutine).Remaining == 1)
                {
                    _reelsAnimator.SetTrigger("Anticipation");
                }
            };

            yield return StartCoroutine(spinRoutines.StartAll());

            if (isExciting)
            {
                _reelsAnimator.SetTrigger("Idle");
            }

            if (animator != null)
            {
                _winText.text = string.Format(_winTextFormat, 0);
                int current = 0;
                // Accumulates each applied increment so the win text counts up in step with the
                // header coins.
                animator.DeltaApplied += (sender, e) =>
                {
                    current += e.Value;
                    _winText.text = string.Format(_winTextFormat, current);
                };

                // The count-up runs on the header's MonoBehaviour, so its lifetime follows the
                // header object rather than this one.
                _headerCoins.StartCoroutine(animator.Animate());
            }
            else
            {
                _winText.text = string.Format(_winTextFormat, result.Winnings);
            }

            if (result.Payout != null && result.Payout.WinAnimation != null)
            {
                // The button stays disabled for the whole prize animation, and _spinAvailable is
                // still false until after it finishes.
                _spinButton.interactable = false;
                PrizeAnimationController winAnimation = ZenteNix.UnityUtilities.GameObjectUtils.InstantiateChild(result.Payout.WinAnimation, gameObject);
                yield return StartCoroutine(winAnimation.Show(result, _reels));

                _spinButton.interactable = true;
            }

            _spinAvailable = true;

            // Auto-spin chains the next spin only after the prize animation and re-arming above.
            if (AutoSpin)
            {
                NextSpin();
            }
        }

        /// <summary>
        /// Stops auto-spin, then opens the out-of-coins dialog and records an analytics event. The
        /// dialog is offered the coin packages that cover the missing coins.
        /// </summary>
        public IEnumerator NotEnoughCoins(int bet)
        {
            if (AutoSpin)
            {
                AutoSpin = false;
            }

            if (_outOfCoinsDialog != null)
            {
                var dialog = DialogSpawner.Spawn(_outOfCoinsDialog);
                
                EventTracker.Instance.SendEvent("OutOfCoinsScreen", new Dictionary<string, object>
                {
                    {"Source", "OutOfCoins"}
                });

                if (EconomyPackages.Instance != null)
                {
                    int coinDeficit = bet - Player.Instance.Wallet.Coins;
                    CoinPackage[] orderedPackages = EconomyPackages.Instance.CoinPackages.OrderBy(x => x.Coins).ToArray();
                    // Drops the smaller packages but always keeps the largest. E.g. with packages
                    // of 100, 500 and 1000: a deficit of 300 offers 500 and 1000, while a deficit
                    // of 5000 offers only 1000.
                    dialog.CoinPackages = orderedPackages.SkipWhile((x, i) => i < orderedPackages.Length - 1 && x.Coins < coinDeficit).ToArray();
                }
                else
                {
                    dialog.CoinPackages = new CoinPackage[0];
                }
            }

            yield break;
        }

        /// <summary>
        /// Cancels any coin count-up still running, then asks for a spin. When an ad placement's
        /// requirements are met, Spun is raised in the ad's callback whether or not the ad
        /// succeeded.
        /// </summary>
        private void NextSpin()
        {
            if (_currentCoinAnimation != null)
            {
                _currentCoinAnimation.Cancel();
            }

            AdDisplayRequirements.Placement placement = (AdDisplayRequirements.Instance != null) ? AdDisplayRequirements.Instance.GetPlacement(_adPlacementName) : null;
            if (placement != null && placement.RequirementsMet)
            {
                _adDisplay.Show(placement, succeeded => Spun(this, System.EventArgs.Empty));
            }
            else
            {
                Spun(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null when there is no header or nothing was won, and SpinToResult then shows the
        /// winnings directly. E.g. a bet of 10 with multiplier 2 counts 20 coins per second, so 100
        /// winnings take 5 seconds.
        /// </summary>
        public CoinCountAnimator GetCoinCountAnimator(SpinResult result)
        {
            if (_headerCoins != null && result.Winnings > 0)
            {
                return new CoinCountAnimator()
                {
                    CoinsPerSecond = result.Bet * _coinCountUpMultiplier,
                    RemainingCoins = result.Winnings
                };
            }

            return null;
        }
    }
}
