using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// One symbol of a machine, named by Key in the reels' slots; a joker fits any symbol of a
	/// payout's pattern.
	/// </summary>
	[System.Serializable]
	public class Symbol
	{
		#region Serialized Fields

		[SerializeField]
		private string _key = null;

		[SerializeField]
		private bool _joker = false;

		[SerializeField]
		private Sprite _mainImage = null;

		[SerializeField]
		private Sprite _blurImage = null;

		#endregion
		#region Public API

		public string Key { get { return _key; } }
		public bool Joker { get { return _joker; } }
		public Sprite MainImage { get { return _mainImage; } }
		public Sprite BlurImage { get { return _blurImage; } }

		#endregion
	}
}
