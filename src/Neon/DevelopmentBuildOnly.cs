/*
 * Deactivates its GameObject on Awake in any non-development build.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class DevelopmentBuildOnly : MonoBehaviour
	{
		private void Awake()
		{
			if (!Debug.isDebugBuild)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
