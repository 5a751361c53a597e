/*
 * Disables screen sleep on Awake; the global setting stays after this object is gone.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class KeepScreenOn : MonoBehaviour
	{
		private void Awake()
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
}
