/*
 * An asset that maps machine ids to a lobby controller prefab and an art prefab, and builds a
 * lobby entry for a given id.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;
using ZenteNix.UnityUtilities;

namespace ZenteNix.Neon
{
	[CreateAssetMenu]
	public class LobbyMachineProvider : ScriptableObject
	{
		#region Serialized Fields

		[SerializeField]
		private Mapping[] _mappings = null;

		#endregion
		#region Nested Classes

		[System.Serializable]
		public class Mapping
		{
			#region Serialized Fields

			[SerializeField]
			private string _id = null;

			[SerializeField]
			private LobbyMachineController _controllerPrefab = null;

			[SerializeField]
			private LobbyMachineArt _art = null;

			#endregion
			#region Public API

			public string Id
			{
				get { return _id; }
			}

			public LobbyMachineController ControllerPrefab
			{
				get { return _controllerPrefab; }
			}

			public LobbyMachineArt Art
			{
				get { return _art; }
			}

			#endregion
		}

		#endregion
		#region Public API
		
		public bool HasMapping(string id)
		{
			return _mappings.Any(x => x.Id == id);
		}

		public GameObject InstantiateMachine(string id, GameObject parent, int requiredLevel, UnityAction onInteract)
		{
			// Uses the first mapping with a matching id. An unknown id throws ArgumentException.
			var mapping = _mappings.FirstOrDefault(x => x.Id == id);
			if (mapping == null)
				throw new ArgumentException("No matching machine with id " + id);
			var controller = mapping.ControllerPrefab.InstantiateChild(parent);
			// Art is assigned before RequiredLevel because setting the level triggers a refresh
			// that reads the art's object lists.
			controller.LockedState.Art = mapping.Art.InstantiateChild(controller.ArtContainer);
			controller.LockedState.RequiredLevel = requiredLevel;
			controller.Launched.AddListener(onInteract);
			return controller.gameObject;
		}
		
		#endregion
	}
}
