using UnityEngine;

namespace ZenteNix.UnityUtilities
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// Gives rect the anchors, pivot and offsets of target, so that under a parent covering the
        /// same area as target's it covers the area target covers.
        /// </summary>
        public static void StretchIn(this RectTransform rect, RectTransform target)
        {
            rect.anchorMin = target.anchorMin;
            rect.anchorMax = target.anchorMax;
            rect.pivot = target.pivot;
            rect.offsetMin = target.offsetMin;
            rect.offsetMax = target.offsetMax;
        }
    }
}
