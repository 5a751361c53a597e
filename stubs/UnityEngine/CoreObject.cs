// Stand-in for Unity's engine: object model (Object, GameObject, components, transforms, behaviours).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	public class Object
	{
		internal bool dead;
		string nm = "";

		public string name
		{
			get { var c = this as Component; return (object)c != null && (object)c.go != null ? c.go.name : nm; }
			set { var c = this as Component; if ((object)c != null && (object)c.go != null) c.go.name = value; else nm = value; }
		}

		// Unity's "fake null": a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool x = (object)a == null || a.dead, y = (object)b == null || b.dead;
			return x || y ? x && y : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object => Engine.Instantiate(original, parent);
		public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add(new KeyValuePair<Object, double>(obj, Engine.t + t));
		public static void DestroyImmediate(Object obj) => Engine.Kill(obj);
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) =>
			Engine.All().Where(g => g.activeInHierarchy).SelectMany(g => g.comps).FirstOrDefault(type.IsInstanceOfType);
	}

	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal SceneData scene; // set on live scene roots only; prefab assets have none
		internal bool dying, act = true;
		public string tag = "Untagged";
		public Transform transform { get; internal set; }

		public GameObject(string name, params Type[] components) : this(name, new Transform())
		{
			Engine.Reparent(transform, null);
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, Transform t) { this.name = name; transform = t; t.go = this; comps.Add(t); }

		public bool activeSelf => act;
		public bool activeInHierarchy => !dying && act && ((object)transform.p == null ? scene != null : transform.p.go.activeInHierarchy);
		internal bool Chain => act && ((object)transform.p == null || transform.p.go.Chain);
		public void SetActive(bool value) { if (act == value) return; act = value; Engine.Sync(this); }

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return Engine.SwapTransform(this, type);
			foreach (RequireComponent a in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(a.m_Type0) == null) AddComponent(a.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			comps.Add(c);
			var m = c as MonoBehaviour;
			if ((object)m != null) Engine.Born(m);
			return c;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
			Engine.Tree(this).Where(g => includeInactive || g.Chain).SelectMany(g => g.comps.OfType<T>()).ToArray();

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Engine.Msg(this, methodName, value, options, false);
		public void SendMessage(string methodName, SendMessageOptions options) => Engine.Msg(this, methodName, null, options, false);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => Engine.Msg(this, methodName, parameter, options, true);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Engine.Msg(this, methodName, null, options, true);

		public static GameObject FindWithTag(string tag) => Engine.All().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject
		{
			get
			{
				if (dead) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
				return go;
			}
		}
		public Transform transform => gameObject.transform;
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, parameter, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform p;
		internal List<Transform> kids = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal Transform() { }
		public Transform parent { get { return p; } set { Engine.Reparent(this, value); } }
		public Transform root => (object)p == null ? this : p.root;
		public void SetParent(Transform parent) => Engine.Reparent(this, parent);
		public void SetParent(Transform parent, bool worldPositionStays) => Engine.Reparent(this, parent);
		public int childCount => kids.Count;
		public Transform GetChild(int index) => kids[index];
		internal List<Transform> Siblings => (object)p != null ? p.kids : go.scene != null ? go.scene.roots : new List<Transform>();
		public int GetSiblingIndex() => Siblings.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			var s = Siblings;
			s.Remove(this);
			s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

		internal void CopyFrom(Transform s)
		{
			localPosition = s.localPosition; localRotation = s.localRotation; localScale = s.localScale;
			var a = this as RectTransform; var b = s as RectTransform;
			if ((object)a != null && (object)b != null)
			{
				a.anchorMin = b.anchorMin; a.anchorMax = b.anchorMax; a.anchoredPosition = b.anchoredPosition;
				a.sizeDelta = b.sizeDelta; a.pivot = b.pivot;
			}
		}
	}

	// Plain stored values; rect only resolves stretched anchors against the parent's rect.
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), anchoredPosition,
			sizeDelta = new Vector2(100, 100), pivot = new Vector2(.5f, .5f);

		internal RectTransform() { }
		public Vector3 anchoredPosition3D
		{
			get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
		}
		public Vector2 offsetMin
		{
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set
			{
				var o = value - offsetMin;
				sizeDelta -= o;
				anchoredPosition += new Vector2(o.x * (1 - pivot.x), o.y * (1 - pivot.y));
			}
		}
		public Vector2 offsetMax
		{
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
			set
			{
				var o = value - offsetMax;
				sizeDelta += o;
				anchoredPosition += new Vector2(o.x * pivot.x, o.y * pivot.y);
			}
		}
		Vector2 ParentSize { get { var r = p as RectTransform; return (object)r == null ? new Vector2(0, 0) : r.Size; } }
		Vector2 Size
		{
			get
			{
				var ps = ParentSize;
				return new Vector2(sizeDelta.x + ps.x * (anchorMax.x - anchorMin.x), sizeDelta.y + ps.y * (anchorMax.y - anchorMin.y));
			}
		}
		public Rect rect { get { var s = Size; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var ps = ParentSize;
			if (axis == Axis.Horizontal) sizeDelta.x = size - ps.x * (anchorMax.x - anchorMin.x);
			else sizeDelta.y = size - ps.y * (anchorMax.y - anchorMin.y);
		}
	}

	public class Behaviour : Component
	{
		internal bool en = true;
		public bool enabled
		{
			get { return en; }
			set { if (en == value) return; en = value; var m = this as MonoBehaviour; if ((object)m != null) Engine.SyncOne(m); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enabledLive, pending;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCo(this, routine, null, null);
		public Coroutine StartCoroutine(string methodName)
		{
			var mi = Engine.Find(GetType(), methodName, 0);
			if (mi == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return Engine.StartCo(this, (IEnumerator)mi.Invoke(this, null), methodName, null);
		}
		public void StopCoroutine(string methodName) => Engine.Stop(c => ReferenceEquals(c.owner, this) && c.name == methodName);
		public void StopCoroutine(IEnumerator routine) => Engine.Stop(c => ReferenceEquals(c.owner, this) && c.routine == routine);
		public void StopCoroutine(Coroutine routine) => Engine.Stop(c => c == routine);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var s = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Call(s, "Awake");
			Engine.Call(s, "OnEnable");
			return s;
		}
	}
}
