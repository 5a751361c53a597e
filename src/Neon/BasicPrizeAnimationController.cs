/*
 * Plays a win celebration across all reels. It first plays an optional one-shot sound. It then
 * runs one staggered coroutine per reel, which spawns an effect on that reel and fires an animator
 * trigger on the stopped slot when that slot is highlighted or holds a joker. Each reel coroutine
 * then blocks for a set time. Show waits until every reel coroutine has finished, then destroys
 * its own object one second later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenteNix.Neon
{
    public class BasicPrizeAnimationController : PrizeAnimationController
    {
        [SerializeField]
        private float _separationDelay;

        [SerializeField]
        private GameObject _reelEffect;

        [SerializeField]
        private string _soundEffect;

        [SerializeField]
        private string _animationTriggerName = "Win";

        [SerializeField]
        private float _blockingDurationSeconds = 1f;

        [SerializeField]
        private float _noImageBlockingDurationSeconds = 0.2f;

        public override IEnumerator Show(SpinResult result, ICollection<ReelDisplay> reels)
        {
            if (!string.IsNullOrEmpty(_soundEffect))
            {
                AudioManager.Instance.PlayOneShot(_soundEffect);
            }

            // The reel coroutines run together, and Show resumes only when all have finished. The
            // index passed to each one comes from enumeration order, so the stagger follows the
            // order of the reels collection.
            yield return StartCoroutine(ZenteNix.UnityUtilities.MultiCoroutine.YieldMultiple(reels.Select((reel, index) => AnimateSingle(result, index, reel)).ToArray(), this));

            Destroy(gameObject, 1f);
        }

        private IEnumerator AnimateSingle(SpinResult result, int reelIndex, ReelDisplay reel)
        {
            // Staggers the reels, e.g. a delay of 0.1 makes reel 2 start 0.2 seconds after reel 0.
            yield return new WaitForSeconds(reelIndex * _separationDelay);
            
            ZenteNix.UnityUtilities.GameObjectUtils.InstantiateChild(_reelEffect, reel.gameObject);

            // Blank reel positions are stored as null slot displays, so slotDisplay can be null
            // here. Payout is read without a null check; MachineDisplay only calls Show when the
            // result's Payout has a WinAnimation.
            SlotDisplay slotDisplay = reel.Slots[result.StopIndices[reelIndex]];
            Symbol symbol = result.Symbols[reelIndex];
            if (slotDisplay != null && (result.Payout.SlotHighlights[reelIndex] || (symbol != null && symbol.Joker)))
            {
                Animator animator = slotDisplay.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger(_animationTriggerName);
                }
                
                yield return new WaitForSeconds(_blockingDurationSeconds);
            }
            else
            {
                // Blank or non-highlighted slots get only the short wait, so a reel without a
                // winning image finishes sooner.
                yield return new WaitForSeconds(_noImageBlockingDurationSeconds);
            } 
        }
    }
}
