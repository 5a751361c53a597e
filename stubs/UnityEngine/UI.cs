// Stand-in for Unity's engine: events, UI components (Text, Image, Button), Canvas, Animator, audio and sprites.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		// A call set up in a scene or prefab: a method without arguments on a target object. Kept as data
		// so that a cloned prefab's calls point into the clone.
		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] List<UnityAction> _listeners = new List<UnityAction>();

		public void AddPersistentListener(Object target, string methodName)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		public void AddListener(UnityAction call) { Listeners.Add(call); }

		// Like Unity: persistent calls first (skipping destroyed targets), then runtime listeners.
		public void Invoke()
		{
			foreach (PersistentCall c in m_PersistentCalls.ToArray())
			{
				if (c.target == null) continue;
				MethodInfo m = c.target.GetType().GetMethod(c.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m == null) throw new MissingMethodException(c.target.GetType().Name, c.methodName);
				try { m.Invoke(c.target, null); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
			foreach (UnityAction a in Listeners.ToArray()) a();
		}

		// A clone made without the constructor has no runtime list.
		List<UnityAction> Listeners { get { return _listeners ?? (_listeners = new List<UnityAction>()); } }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;

		// Unity's meaning: the interactable flag (no canvas groups here); activity is checked by the event handlers.
		public bool IsInteractable() { return interactable; }
		protected bool IsActive() { return enabled && gameObject.activeInHierarchy; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			if (IsActive() && IsInteractable()) onClick.Invoke();
		}
	}
}

namespace UnityEngine
{
	public class Canvas : MonoBehaviour { }

	// Records each parameter call, e.g. "SetTrigger(Idle)", "SetBool(AutoSpin, true)".
	public class Animator : MonoBehaviour
	{
		[NonSerialized] public readonly List<string> Calls = new List<string>();
		public void SetTrigger(string name) { Calls.Add("SetTrigger(" + name + ")"); }
		public void SetBool(string name, bool value) { Calls.Add("SetBool(" + name + ", " + (value ? "true" : "false") + ")"); }
	}

	public class AudioClip : Object
	{
		public float length;
		public static AudioClip Create(string name, float length) { return new AudioClip { name = name, length = length }; }
	}

	// Records "Play(clip)", "Stop", "PlayOneShot(clip)".
	public class AudioSource : MonoBehaviour
	{
		public AudioClip clip;
		public bool loop;
		[NonSerialized] public readonly List<string> Calls = new List<string>();

		public void Play() { Calls.Add("Play(" + (clip != null ? clip.name : "") + ")"); }
		public void Stop() { Calls.Add("Stop"); }
		public void PlayOneShot(AudioClip clip) { Calls.Add("PlayOneShot(" + (clip != null ? clip.name : "") + ")"); }
	}

	// A blank placeholder image with a name.
	public class Sprite : Object
	{
		public static Sprite Create(string name) { return new Sprite { name = name }; }
	}
}
