/*
 * Holds the art objects shown while a lobby machine is unlocked and those shown while it is
 * locked.
 */
using UnityEngine;

namespace ZenteNix.Neon
{
	public class LobbyMachineArt : MonoBehaviour
	{
		#region SerializedFields

		[SerializeField]
		private GameObject[] _unlockedObjects = null;

		[SerializeField]
		private GameObject[] _lockedObjects = null;

		#endregion
		#region Public API

		public GameObject[] UnlockedObjects
		{
			get { return _unlockedObjects; }
		}

		public GameObject[] LockedObjects
		{
			get { return _lockedObjects; }
		}

		#endregion
	}
}
