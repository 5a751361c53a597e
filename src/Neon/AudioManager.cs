using System.Linq;

using UnityEngine;

namespace ZenteNix.Neon
{
	/// <summary>
	/// Plays the serialized clips by name.
	/// </summary>
	public class AudioManager : MonoBehaviour
	{
		[SerializeField]
		private AudioClip[] _clips = new AudioClip[0];

		private AudioSource _oneShotSource;

		public static AudioManager Instance { get; private set; }

		private void Awake()
		{
			Instance = this;
		}

		public void PlayOneShot(string clipName)
		{
			var clip = GetClip(clipName);
			if (clip == null)
			{
				return;
			}

			if (_oneShotSource == null)
			{
				_oneShotSource = gameObject.AddComponent<AudioSource>();
			}

			_oneShotSource.PlayOneShot(clip);
		}

		/// <summary>
		/// Plays the clip on a new source of its own object under this one, so the caller can loop,
		/// stop and destroy it.
		/// </summary>
		public AudioSource Play(string clipName)
		{
			var source = new GameObject(clipName).AddComponent<AudioSource>();
			source.transform.SetParent(transform, false);
			source.clip = GetClip(clipName);
			source.Play();
			return source;
		}

		private AudioClip GetClip(string clipName)
		{
			var clip = _clips.FirstOrDefault(x => x != null && x.name == clipName);
			if (clip == null)
			{
				Debug.LogWarning("[AudioManager] No clip named " + clipName);
			}

			return clip;
		}
	}
}
