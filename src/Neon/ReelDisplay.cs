/*
 * Renders one reel as a circular strip of slot views and animates it to a stop index. Initialize
 * builds one SlotDisplay per configured slot, with null for blank slots, and lays the slots out
 * once the first frame's layout is done. MachineDisplay plans each spin with GetIdealPassCount and
 * GetSpinTime, then runs SpinToIndex. SpinToIndex plays an optional windup curve, a constant-speed
 * loop that counts passes over the target, and an optional winddown curve, and records the stop
 * for the next plan. UpdateSlotPositions places visible slots around a fractional centre index,
 * tilting and shrinking them toward the edges.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenteNix.Neon
{
    public class ReelDisplay : MonoBehaviour
    {
        /// <summary>
        /// Number of slot heights the parent rect is divided into. It also sets how far from the
        /// centre slots stay visible.
        /// </summary>
        [SerializeField]
        private float _numVisibleSlots;

        [SerializeField]
        private float _slotsPerSecond;

        [SerializeField]
        private float _idealSpinTime;

        [SerializeField]
        private float _maxEdgeAngle;

        [SerializeField]
        private float _minEdgeScale;

        [SerializeField]
        private AnimationCurve _windup;

        [SerializeField]
        private AnimationCurve _winddown;

        [SerializeField]
        private SlotDisplay _slotPrefab;

        [SerializeField]
        private RectTransform _slotsParent;

        [SerializeField]
        private string _windupSfxName;

        [SerializeField]
        private string _spinSfxName;

        [SerializeField]
        private string _winddownSfxName;

        [SerializeField]
        private int _minSpinPasses = 2;

        /// <summary>
        /// Number of slots before the target to which a fast finish jumps.
        /// </summary>
        [SerializeField]
        private float _fastFinishOffset = 5f;

        private List<SlotDisplay> _slots = new List<SlotDisplay>();
        /// <summary>
        /// Where the previous spin stopped. Travel distances and the start of the next spin are
        /// measured from it.
        /// </summary>
        private int _lastSpinToIndex;
        /// <summary>
        /// Set by FastFinishCurrentSpin and consumed once by the constant-speed loop in
        /// SpinToIndex.
        /// </summary>
        private bool _fastFinishSpin;

        private AudioSource _spinSfx;

        public float IdealSpinTime { get { return _idealSpinTime; } }
        public IList<SlotDisplay> Slots { get { return _slots; } }
        public bool FastFinishAvailable { get; private set; }

        public void Initialize(Reel reelConfig, ICollection<Symbol> symbols)
        {
            foreach (var slot in reelConfig.Slots)
            {
                if (!string.IsNullOrEmpty(slot.KeyReference))
                {
                    SlotDisplay slotDisplay = ZenteNix.UnityUtilities.GameObjectUtils.InstantiateChild(_slotPrefab, _slotsParent.gameObject);
                    // First throws if no symbol has the slot's key.
                    slotDisplay.Initialize(symbols.First(x => x.Key == slot.KeyReference));
                    _slots.Add(slotDisplay);
                }
                else
                {
                    // A null placeholder keeps _slots aligned with the reel config, so stop
                    // indices index _slots directly. Layout skips these placeholders.
                    _slots.Add(null);
                }
            }

            StartCoroutine(DelayedFirstSlotUpdate());
        }

        private IEnumerator DelayedFirstSlotUpdate()
        {
            // Waits until the end of the frame so _slotsParent.rect has its laid-out size before
            // the first layout.
            yield return new WaitForEndOfFrame();
            UpdateSlotPositions(0);
        }

        public int GetIdealPassCount(int index, float minimumSpinTime = 0)
        {
            // Travel wraps around the ring. E.g. with 20 slots, going from 5 to 3 is 20 - 5 + 3 =
            // 18 slots.
            int slotsToTravel = (index >= _lastSpinToIndex) ? (index - _lastSpinToIndex) : _slots.Count - _lastSpinToIndex + index;
            // Stopping where the reel already is counts as one full revolution, not as zero
            // travel.
            if (slotsToTravel == 0)
            {
                slotsToTravel = _slots.Count;
            }

            int passes = 0;
            float nextTime = slotsToTravel / _slotsPerSecond;
            float nextDeviation = Mathf.Abs(_idealSpinTime - nextTime);

            float currentTime;
            float currentDeviation;
            // Adds full revolutions while each one brings the time closer to _idealSpinTime, or
            // while the minimum time is not yet reached. E.g. 18 slots at 10 per second with ideal
            // time 3 and 20 slots: 1.8s (off by 1.2), then 3.8s (off by 0.8), then 5.8s (off by
            // 2.8), so the loop stops at 2 passes.
            do
            {
                ++passes;
                currentTime = nextTime;
                currentDeviation = nextDeviation;

                nextTime = currentTime + _slots.Count / _slotsPerSecond;
                nextDeviation = Mathf.Abs(_idealSpinTime - nextTime);
            } while (nextDeviation < currentDeviation || currentTime < minimumSpinTime);

            // Never plans fewer than _minSpinPasses, even when fewer would land nearer the ideal
            // time.
            return System.Math.Max(passes, _minSpinPasses);
        }

        /// <summary>
        /// Gives only the constant-speed phase, excluding windup and winddown. It uses the same
        /// travel rule as GetIdealPassCount, so in the example above 2 passes take (18 + 20) / 10 =
        /// 3.8s.
        /// </summary>
        public float GetSpinTime(int index, int passes)
        {
            int slotsToTravel = (index >= _lastSpinToIndex) ? (index - _lastSpinToIndex) : _slots.Count - _lastSpinToIndex + index;
            if (slotsToTravel == 0)
            {
                slotsToTravel = _slots.Count;
            }

            return (slotsToTravel + ((passes - 1) * _slots.Count)) / _slotsPerSecond;
        }

        public IEnumerator SpinToIndex(int index, int passes)
        {
            // A fast finish can be requested from the very start, including during windup, but
            // only takes effect once the constant-speed loop runs.
            FastFinishAvailable = true;
            if (_windup != null && _windup.keys.Length > 1)
            {
                if (!string.IsNullOrEmpty(_windupSfxName))
                {
                    AudioManager.Instance.PlayOneShot(_windupSfxName);
                }
                float windupStartTime = Time.time;
                float windupEndTime = windupStartTime + _windup.keys[_windup.length - 1].time;
                float lastEvaluation = 0;
                while (Time.time < windupEndTime)
                {
                    float currentEvaluation = _windup.Evaluate(Time.time - windupStartTime);

                    // The blur equals the curve's speed as a fraction of full spin speed, so it is
                    // 1 while the windup moves at _slotsPerSecond.
                    UpdateSlotPositions(_lastSpinToIndex + currentEvaluation, (currentEvaluation - lastEvaluation) / Time.deltaTime / _slotsPerSecond);
                    lastEvaluation = currentEvaluation;
                    yield return 0;
                }
            }

            // Stops any looping sound left from an earlier spin before starting a new one.
            if (_spinSfx != null)
            {
                _spinSfx.Stop();
                GameObject.Destroy(_spinSfx.gameObject);
            }

            if (!string.IsNullOrEmpty(_spinSfxName))
            {
                _spinSfx = AudioManager.Instance.Play(_spinSfxName);
                _spinSfx.loop = true;
            }

            float currentIndex = _lastSpinToIndex;
            while (passes > 0)
            {
                yield return 0;

                float lastIndex = currentIndex;
                currentIndex += (Time.deltaTime * _slotsPerSecond);

                // Jumps to _fastFinishOffset slots before the target and leaves one pass to run.
                // E.g. target 3, offset 5, 20 slots: newIndex is -2, wrapped to 18. The reel then
                // runs from 18 through the wrap to 3.
                if (_fastFinishSpin)
                {
                    _fastFinishSpin = false;
                    FastFinishAvailable = false;
                    passes = 1;
                    float newIndex = index - _fastFinishOffset;
                    if (newIndex < 0)
                    {
                        newIndex += _slots.Count;
                    }

                    lastIndex = currentIndex = newIndex;
                    UpdateSlotPositions(currentIndex, 1);
                }

                bool looped = false;
                // Wrapping from a position before the target means the target was crossed in the
                // same step, so a pass is counted here.
                while (currentIndex >= _slots.Count)
                {
                    looped = true;
                    currentIndex -= _slots.Count;

                    if (lastIndex < index)
                    {
                        passes--;
                    }
                }

                UpdateSlotPositions(currentIndex, 1);

                // Counts a pass when this frame's step crosses the target, or lands at or past it
                // right after wrapping.
                if ((lastIndex < index && currentIndex >= index) || (looped && currentIndex >= index))
                {
                    passes--;
                }
            }

            // Snaps exactly onto the target, removing any overshoot from the last frame step.
            UpdateSlotPositions(index, 1);

            if (_spinSfx != null)
            {
                _spinSfx.Stop();
                GameObject.Destroy(_spinSfx.gameObject);
            }

            // Once the loop has ended the stop is committed, so further fast-finish requests have
            // no effect.
            FastFinishAvailable = false;
            if (_winddown != null && _winddown.keys.Length > 1)
            {
                if (!string.IsNullOrEmpty(_winddownSfxName))
                {
                    AudioManager.Instance.PlayOneShot(_winddownSfxName);
                }
                float winddownStartTime = Time.time;
                float winddownEndTime = winddownStartTime + _winddown.keys[_winddown.length - 1].time;
                // Seeds the last value one full-speed frame behind. If the curve starts at 0, the
                // first frame's blur is 1, matching the loop's speed.
                float lastEvaluation = -1 * _slotsPerSecond * Time.deltaTime;
                while (Time.time < winddownEndTime)
                {
                    float currentEvaluation = _winddown.Evaluate(Time.time - winddownStartTime);

                    UpdateSlotPositions(index + currentEvaluation, (currentEvaluation - lastEvaluation) / Time.deltaTime / _slotsPerSecond);
                    lastEvaluation = currentEvaluation;
                    yield return 0;
                }
            }

            // Called without a blur amount, so blur resets to 0 and the stopped symbols show
            // sharp.
            UpdateSlotPositions(index);
            _lastSpinToIndex = index;
        }

        public void FastFinishCurrentSpin()
        {
            _fastFinishSpin |= FastFinishAvailable;
        }

        /// <summary>
        /// Positions every visible slot around a fractional centre. The distance in each direction
        /// around the ring is halved and compared with floor((visible + 1) / 2). E.g. with 20
        /// slots, centre 3 and 3 visible: slot 5 has distances 1 and 9, so it sits one slot height
        /// above the centre. A slot more than 2 away in both directions is hidden.
        /// </summary>
        private void UpdateSlotPositions(float centerIndex, float blurAmount = 0)
        {
            float maxVisibleSlotMargin = Mathf.Floor((_numVisibleSlots + 1) / 2);
            Rect rect = _slotsParent.rect;

            for (int i = 0; i < _slots.Count; ++i)
            {
                if (_slots[i] != null)
                {
                    float indexDistCW = ((i < centerIndex) ? i + (_slots.Count - centerIndex) : i - (centerIndex)) / 2f;
                    float indexDistCCW = ((i < centerIndex) ? (centerIndex - i) : centerIndex + (_slots.Count - i)) / 2f;
                    if (indexDistCW > maxVisibleSlotMargin && indexDistCCW > maxVisibleSlotMargin)
                    {
                        _slots[i].Visible = false;
                    }
                    else
                    {
                        _slots[i].Visible = true;

                        // A negative blurAmount leaves each slot's blur as it was.
                        if (blurAmount >= 0)
                        {
                            _slots[i].BlurAmount = blurAmount;
                        }

                        RectTransform slotRect = _slots[i].GetComponent<RectTransform>();
                        slotRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height / _numVisibleSlots);
                        slotRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);

                        Vector2 newSlotAnchorPos = slotRect.anchoredPosition;
                        // The shorter direction wins. One direction places the slot above the
                        // centre (positive y), the other below it.
                        if (indexDistCW <= indexDistCCW)
                        {
                            newSlotAnchorPos.y = indexDistCW * (rect.height / _numVisibleSlots);
                        }
                        else
                        {
                            newSlotAnchorPos.y = -1 * indexDistCCW * (rect.height / _numVisibleSlots);
                        }

                        slotRect.anchoredPosition = newSlotAnchorPos;

                        // Skips the tilt and scale maths while the rect has no height, to avoid
                        // dividing by zero before layout.
                        if (rect.height != 0)
                        {
                            // Tilt grows linearly with height. E.g. a slot at half the rect height
                            // gets the full _maxEdgeAngle, and its scale falls from 1 at the
                            // centre to _minEdgeScale there.
                            float rotationAngle = _maxEdgeAngle * 2 * newSlotAnchorPos.y / (rect.height);
                            slotRect.localRotation = Quaternion.Euler(rotationAngle, 0, 0);

                            float squishScale = Mathf.Lerp(1, _minEdgeScale, Mathf.Abs(newSlotAnchorPos.y) / (rect.height / 2));
                            slotRect.localScale = new Vector3(squishScale, squishScale, 1);
                        }
                        else
                        {
                            slotRect.localRotation = Quaternion.identity;
                            slotRect.localScale = Vector3.one;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops and removes the looping spin sound so it does not keep playing after the reel is
        /// disabled mid-spin.
        /// </summary>
        private void OnDisable()
        {
            if (_spinSfx != null)
            {
                _spinSfx.Stop();
                GameObject.Destroy(_spinSfx.gameObject);
            }
        }
    }
}
