/*
 * Decides whether a lobby machine is locked by comparing the player's level with a required level,
 * and shows the matching locked, expanded-hint or unlocked visuals. Art must be set before
 * RequiredLevel is assigned or Start runs, since every refresh reads its object lists. Setting
 * RequiredLevel, Locked or Expanded redraws at once. While locked, a tap expands the hint, which
 * contracts again after a delay. The state follows level changes through the experience event
 * until it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace ZenteNix.Neon
{
	public class LobbyMachineLockedState : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField]
		private TextElement[] _levelTexts = null;

		[SerializeField]
		private GameObject _passiveState = null;

		[SerializeField]
		private GameObject _expandedState = null;

		[SerializeField]
		private GameObject[] _unlockedObjects = null;

		[SerializeField]
		private GameObject[] _lockedObjects = null;

		[SerializeField]
		private int _requiredLevel;

		[SerializeField]
		private float _expandRevertDelay = 4;

		#endregion
		#region Fields

		private bool _locked = false;
		private bool _expanded = false;

		#endregion
		#region Public API

		public LobbyMachineArt Art { get; set; }

		public int RequiredLevel
		{
			get { return _requiredLevel; }
			set
			{
				_requiredLevel = value;
				CheckLocked(Player.Instance.Progression.Experience.Level);
			}
		}

		public bool Locked
		{
			get { return _locked; }
			set
			{
				_locked = value;
				Refresh();
			}
		}

		public bool Expanded
		{
			get { return _expanded; }
			set
			{
				_expanded = value;
				if(value)
				{
					// The coroutine is started by name so that StopCoroutine with the same name
					// can cancel a pending contract when the hint is closed early.
					StartCoroutine("DelayedContract");
				}
				else
				{
					StopCoroutine("DelayedContract");
				}
				Refresh();
			}
		}

		public bool TryInteract()
		{
			if(_locked)
			{
				Expanded = !Expanded;
				return true;
			}
			return false;
		}
		
		#endregion
		#region Nested Classes
		
		[System.Serializable]
		public class TextElement
		{
			#region Serialized Fields

			[SerializeField]
			private Text _text = null;

			[SerializeField]
			private string _format = "{0}";

			#endregion
			#region Public API

			public int Level
			{
				set { _text.text = string.Format(_format, value); }
			}

			#endregion
		}
		
		#endregion
		#region Implementation

		void CheckLocked(int level)
		{
			// The machine unlocks one level before the required one. With a required level of 5, a
			// player at level 4 sees it unlocked, and a player at level 3 sees it locked.
			Locked = level < _requiredLevel - 1;
		}

		void Refresh()
		{
			foreach (var levelText in _levelTexts)
			{
				levelText.Level = _requiredLevel;
			}
			_passiveState.SetActive(_locked && !_expanded);
			_expandedState.SetActive(_locked && _expanded);

			foreach (var art in Art.UnlockedObjects)
			{
				art.SetActive(!_locked);
			}

			foreach (var art in Art.LockedObjects)
			{
				art.SetActive(_locked);
			}
		}

		IEnumerator DelayedContract()
		{
			yield return new WaitForSeconds(_expandRevertDelay);
			// Setting the value through the property also refreshes the visuals.
			Expanded = false;
		}

		void Start()
		{
			CheckLocked(Player.Instance.Progression.Experience.Level);
			Player.Instance.Progression.Experience.ProgressChanged += OnLevelProgressChanged;
		}

		void OnDestroy()
		{
			Player.Instance.Progression.Experience.ProgressChanged -= OnLevelProgressChanged;
		}

		private void OnLevelProgressChanged(object sender, LevelableStat.ProgressChangedEventArgs e)
		{
			// Progress that stays within the same level is ignored.
			if (e.NewLevel != e.OldLevel)
			{
				CheckLocked(e.NewLevel);
			}
		}

		#endregion
	}
}
