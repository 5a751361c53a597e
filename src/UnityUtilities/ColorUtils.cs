using System;
using UnityEngine;

namespace ZenteNix.UnityUtilities
{
    public static class ColorUtils
    {
        /// <summary>
        /// Generates a random color.
        /// </summary>
        /// <param name="rng">An optional <see cref="System.Random"/> object to use. Needed if you call GetRandom in succession to get a different color each time.</param>
        public static Color GetRandom(System.Random rng = null)
        {
            // A new Random per call is seeded from the clock, so calls in quick succession can
            // return the same color.
            if(rng == null) rng = new System.Random();

            // Alpha is always fully opaque.
            return new Color((float)rng.NextDouble(), (float)rng.NextDouble(), (float)rng.NextDouble(), 1.0f);
        }

	    /// <param name="a">Color a.</param>
	    /// <param name="b">Color b.</param>
	    /// <param name="t">Percentage to lerp for each channel</param>
	    public static Color Lerp(Color a, Color b, Vector4 t)
	    {
		    // Each channel uses its own factor: x for red, y for green, z for blue, w for alpha;
		    // Mathf.Lerp clamps each to 0..1.
		    return new Color(Mathf.Lerp(a.r, b.r, t.x), Mathf.Lerp(a.g, b.g, t.y), Mathf.Lerp(a.b, b.b, t.z), Mathf.Lerp(a.a, b.a, t.w));
	    }
    }
}
