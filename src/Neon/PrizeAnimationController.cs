/*
 * Base for prize animations. Show runs as a coroutine over a spin's result and reels, and
 * MachineDisplay waits for it to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZenteNix.Neon
{
    public abstract class PrizeAnimationController : MonoBehaviour
    {
        public abstract IEnumerator Show(SpinResult result, ICollection<ReelDisplay> reels);
    }
}
