/*
 * Instantiates prefabs under the scene manager's dialog layer, or under the first Canvas found
 * when no SceneManager exists. Spawning is either called statically or triggered by the component
 * on Awake or Start.
 */
using System;

using ZenteNix.UnityUtilities;

using UnityEngine;

namespace ZenteNix.Neon
{
	public class DialogSpawner : MonoBehaviour
	{
		[SerializeField]
		private GameObject _prefab;

		[SerializeField]
		private bool _onAwake;
		
		[SerializeField]
		private bool _onStart;

		public static GameObject Spawn(GameObject prefab)
		{
			if (prefab == null)
			{
				throw new ArgumentNullException("prefab");
			}

			var sceneManager = FindObjectOfType<SceneManager>();

			// With no SceneManager present, this needs some Canvas in the scene, because
			// FindObjectOfType returns null when it finds none.
			var layer = (sceneManager != null)
				? sceneManager.DialogLayer
				: FindObjectOfType<Canvas>().transform;

			var instance = Instantiate(prefab);
			// Passing false keeps the prefab's local position and scale relative to the layer
			// instead of preserving world placement.
			instance.transform.SetParent(layer.transform, false);

			return instance;
		}

		public static TResult Spawn<TResult>(TResult prefab) where TResult : Component
		{
			if (prefab == null)
			{
				throw new ArgumentNullException("prefab");
			}

			var builtInstanceObject = Spawn(prefab.gameObject);

			return builtInstanceObject.GetComponent<TResult>();
		}

		public void Spawn()
		{
			Spawn(_prefab);
		}

		private void Awake()
		{
			if (_onAwake)
			{
				Spawn();
			}
		}
		
		private void Start()
		{
			// _onAwake wins when both flags are set, so the component spawns only once.
			if (!_onAwake && _onStart)
			{
				Spawn();
			}
		}
	}
}
