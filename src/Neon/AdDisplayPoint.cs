// Stand-in for the ad network: an ad is only logged, and counts as watched on the next frame.
using System;
using System.Collections;
using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Shows an ad for a placement, then reports whether it was shown.
	/// </summary>
	public class AdDisplayPoint : MonoBehaviour
	{
		public void Show(AdDisplayRequirements.Placement placement, Action<bool> onDone)
		{
			StartCoroutine(ShowAd(placement, onDone));
		}

		private IEnumerator ShowAd(AdDisplayRequirements.Placement placement, Action<bool> onDone)
		{
			Debug.Log("[Ad] shown " + placement.Name);
			yield return null;
			onDone(true);
		}
	}
}
