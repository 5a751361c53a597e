/*
 * Instantiates a prefab as a child of a configured parent, either on request or automatically on
 * Awake or Start. Awake takes precedence when both flags are set, so it spawns once.
 */
using ZenteNix.UnityUtilities;

using UnityEngine;

namespace ZenteNix.Neon
{
	public class PrefabSpawner : MonoBehaviour
	{
		[SerializeField]
		private GameObject _prefab;

		[SerializeField]
		private bool _onAwake;

		[SerializeField]
		private bool _onStart;

		[SerializeField]
		private GameObject _spawnParent;

		private void Awake()
		{
			if (_onAwake)
			{
				Spawn();
			}
		}

		private void Start()
		{
			if (!_onAwake && _onStart)
			{
				Spawn();
			}
		}

		public void Spawn()
		{
			GameObjectUtils.InstantiateChild(_prefab, _spawnParent);
		}
	}
}
