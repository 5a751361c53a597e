/*
 * Instantiates prefabs under the scene manager's top-most layer, or under the first Canvas found
 * when no SceneManager exists. It works like DialogSpawner apart from the target layer.
 */
using System;

using ZenteNix.UnityUtilities;

using UnityEngine;

namespace ZenteNix.Neon
{
	public class TopMostSpawner : MonoBehaviour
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

			var layer = (sceneManager != null)
				? sceneManager.TopMostLayer
				: FindObjectOfType<Canvas>().transform;

			var instance = Instantiate(prefab);
			// Passing false keeps the prefab's local layout relative to the layer rather than its
			// world placement.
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
			// Awake spawning takes precedence, so enabling both flags still spawns only once.
			if (!_onAwake && _onStart)
			{
				Spawn();
			}
		}
	}
}
