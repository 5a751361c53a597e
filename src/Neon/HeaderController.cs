using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// The persistent header (tagged "Header"): the player's coins and the button back to the lobby.
	/// </summary>
	public class HeaderController : MonoBehaviour
	{
		[SerializeField]
		private GameObject _lobbyButton;

		[SerializeField]
		private CoinAmountDisplay _coinAmountDisplay;

		public bool LobbyButtonVisible
		{
			get { return _lobbyButton.activeSelf; }
			set { _lobbyButton.SetActive(value); }
		}

		public CoinAmountDisplay CoinAmountDisplay
		{
			get { return _coinAmountDisplay; }
		}
	}
}
