using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// One reel's strip of slots, in stop-index order.
	/// </summary>
	[System.Serializable]
	public class Reel
	{
		#region Serialized Fields

		[SerializeField]
		private Slot[] _slots = null;

		#endregion
		#region Public API

		public Slot[] Slots { get { return _slots; } }

		#endregion
		#region Nested Classes

		/// <summary>
		/// Names a symbol by its Key; an empty key is a blank.
		/// </summary>
		[System.Serializable]
		public class Slot
		{
			[SerializeField]
			private string _keyReference = null;

			public string KeyReference { get { return _keyReference; } }
		}

		#endregion
	}
}
