/*
 * A lobby machine entry that passes a tap to its locked state first and launches only when that
 * state does not take it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZenteNix.Neon
{
	public class LobbyMachineController : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private GameObject _artContainer = null;

		[SerializeField]
		private LobbyMachineLockedState _lockedState = null;

		[SerializeField]
		private UnityEvent _launched = null;
		
		#endregion
		#region Public API

		public GameObject ArtContainer
		{
			get { return _artContainer; }
		}

		public LobbyMachineLockedState LockedState
		{
			get { return _lockedState; }
		}

		public UnityEvent Launched
		{
			get { return _launched; }
		}

		public void Interact()
		{
			// TryInteract returns true only while locked, so Launched fires only for unlocked
			// machines.
			if(!_lockedState.TryInteract())
			{
				if(_launched != null)
				{
					_launched.Invoke();
				}
			}
		}

		#endregion
	}
}
