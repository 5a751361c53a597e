/*
 * Destroys its own GameObject after a delay, either on Awake, on Start or on request.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class SelfDestruct : MonoBehaviour
	{
		[SerializeField]
		private bool _onAwake;

		[SerializeField]
		private bool _onStart;

		[SerializeField]
		private float _delay;

		public void DestroySelf(float delay = -1)
		{
			// Any negative argument, including the default -1, uses the serialized delay. For
			// example, DestroySelf() with _delay 2 destroys after two seconds.
			delay = (delay >= 0) ? delay : (_delay);

			Destroy(gameObject, delay);
		}

		private void Awake()
		{
			if (_onAwake)
			{
				DestroySelf();
			}
		}

		private void Start()
		{
			if (_onStart && !_onAwake)
			{
				DestroySelf();
			}
		}
	}
}
