// Stand-in for Unity's engine: life cycle, coroutines, destruction and cloning (the state behind Host).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public abstract class CustomYieldInstruction { public abstract bool keepWaiting { get; } }
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone => done;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal bool done, nested;
		internal object wait;
		internal Coroutine waiter;
		internal int frame;
		internal double until;

		internal Coroutine() { }
		internal bool Alive => !owner.dead && owner.go.activeInHierarchy;

		// Runs to the next yield; a finished routine resumes the coroutine waiting on it at once.
		internal void Step()
		{
			for (;;)
			{
				bool more;
				try { more = routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (done) return;
				if (!more) break;
				var y = routine.Current;
				frame = Engine.frames;
				var ie = y as IEnumerator;
				if (ie != null) y = Engine.StartCo(owner, ie, null, this);
				var c = y as Coroutine;
				if (c != null)
				{
					if (c.done) continue;
					c.waiter = this;
				}
				var w = y as WaitForSeconds;
				until = w != null ? Engine.t + w.seconds : 0;
				wait = y;
				return;
			}
			done = true;
			var o = waiter;
			if (o != null && !o.done && o.wait == this && o.Alive) o.Step();
		}

		internal bool Ready(bool endOfFrame)
		{
			if (!Alive) { done = true; return false; }
			if (wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Engine.frames <= frame) return false;
			var c = wait as Coroutine;
			if (c != null) return c.done;
			var cy = wait as CustomYieldInstruction;
			if (cy != null) return !cy.keepWaiting;
			var a = wait as AsyncOperation;
			if (a != null) return a.done;
			return Engine.t >= until;
		}
	}

	internal class SceneData
	{
		internal string name;
		internal List<Transform> roots = new List<Transform>();
	}

	internal static class Engine
	{
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static double t;
		internal static float dt;
		internal static int frames;
		internal static List<SceneData> scenes = new List<SceneData>();
		internal static SceneData active, building;
		internal static Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static List<GameObject> prefabs = new List<GameObject>();
		internal static List<Coroutine> cos = new List<Coroutine>();
		internal static List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		internal static List<Action> asyncLoads = new List<Action>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), nextKeys = new HashSet<KeyCode>();
		internal static List<MonoBehaviour> pending; // components created by a running scene builder or Instantiate
		internal static GameObject pressed;
		static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
		static readonly Type[] stops = { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };
		const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static SceneData Target
		{
			get
			{
				if (building != null) return building;
				if (active == null) scenes.Add(active = new SceneData { name = "Untitled" });
				return active;
			}
		}

		internal static IEnumerable<GameObject> Tree(GameObject g)
		{
			yield return g;
			foreach (var k in g.transform.kids.ToArray())
				foreach (var x in Tree(k.go)) yield return x;
		}
		internal static IEnumerable<GameObject> All() => scenes.ToArray().SelectMany(s => s.roots.ToArray()).SelectMany(r => Tree(r.go));
		internal static List<MonoBehaviour> Live() =>
			All().Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<MonoBehaviour>()).Where(m => m.enabledLive).ToList();

		// Lifecycle methods are found by name, private and inherited ones too.
		internal static MethodInfo Find(Type type, string name, int argc)
		{
			var key = Tuple.Create(type, name, argc);
			MethodInfo mi;
			if (methods.TryGetValue(key, out mi)) return mi;
			for (var ty = type; ty != null && mi == null; ty = ty.BaseType)
				mi = ty.GetMethods(AnyMember).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc);
			return methods[key] = mi;
		}
		internal static object Invoke(MethodInfo mi, object target, object[] args)
		{
			try { return mi.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		internal static object Call(object target, string name, params object[] args)
		{
			var mi = Find(target.GetType(), name, args.Length);
			return mi == null ? null : Invoke(mi, target, args);
		}

		internal static void Born(MonoBehaviour m)
		{
			if (pending != null) { m.pending = true; pending.Add(m); }
			else SyncOne(m);
		}

		// Components created inside the action wake only after it returns (so builders can set fields first).
		internal static void Batch(Action a)
		{
			var outer = pending;
			if (outer == null) pending = new List<MonoBehaviour>();
			try { a(); }
			finally
			{
				if (outer == null)
				{
					var l = pending;
					pending = null;
					foreach (var m in l) m.pending = false;
					foreach (var g in l.Select(m => m.go.transform.root.go).Distinct().ToList()) Sync(g);
				}
			}
		}

		// Brings Awake/OnEnable/OnDisable up to date with the activation state of the hierarchy.
		internal static void Sync(GameObject g)
		{
			foreach (var c in g.comps.ToArray())
			{
				var m = c as MonoBehaviour;
				if ((object)m != null) SyncOne(m);
			}
			foreach (var k in g.transform.kids.ToArray()) Sync(k.go);
		}
		internal static void SyncOne(MonoBehaviour m)
		{
			if (m.pending || m.dead) return;
			var live = m.go.activeInHierarchy;
			if (live && !m.awoken)
			{
				m.awoken = true;
				Call(m, "Awake");
				live = m.go.activeInHierarchy && !m.dead;
			}
			if (live && m.en)
			{
				if (!m.enabledLive) { m.enabledLive = true; Call(m, "OnEnable"); }
			}
			else
			{
				if (m.enabledLive) { m.enabledLive = false; Call(m, "OnDisable"); }
				if (!live) Stop(c => ReferenceEquals(c.owner, m));
			}
		}

		internal static void Reparent(Transform tr, Transform parent)
		{
			var g = tr.go;
			tr.Siblings.Remove(tr);
			tr.p = parent;
			g.scene = null;
			if ((object)parent != null) parent.kids.Add(tr);
			else (g.scene = Target).roots.Add(tr);
			Sync(g);
		}

		internal static Component SwapTransform(GameObject g, Type type)
		{
			var old = g.transform;
			if (type.IsInstanceOfType(old)) return old;
			var n = (Transform)Activator.CreateInstance(type, true);
			n.go = g;
			n.CopyFrom(old);
			n.p = old.p;
			n.kids = old.kids;
			foreach (var k in n.kids) k.p = n;
			var s = old.Siblings;
			var i = s.IndexOf(old);
			if (i >= 0) s[i] = n;
			g.comps[g.comps.IndexOf(old)] = n;
			g.transform = n;
			old.dead = true;
			return n;
		}

		internal static void Msg(GameObject g, string name, object arg, SendMessageOptions o, bool down)
		{
			bool hit = false;
			foreach (var x in down ? Tree(g).ToList() : new List<GameObject> { g })
				if (x.activeInHierarchy)
					foreach (var m in x.comps.OfType<MonoBehaviour>().ToArray())
					{
						var mi = Find(m.GetType(), name, arg == null ? 0 : 1) ?? Find(m.GetType(), name, arg == null ? 1 : 0);
						if (mi == null) continue;
						hit = true;
						Invoke(mi, m, mi.GetParameters().Length == 1 ? new[] { arg } : new object[0]);
					}
			if (!hit && o == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static Coroutine StartCo(MonoBehaviour m, IEnumerator r, string name, Coroutine waiter)
		{
			if (!m.go.activeInHierarchy || m.dead)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + m.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = m, routine = r, name = name, waiter = waiter, nested = waiter != null };
			cos.Add(c);
			c.Step();
			return c;
		}
		internal static void Stop(Func<Coroutine, bool> which)
		{
			foreach (var c in cos.Where(c => !c.done && which(c)).ToList()) StopChain(c);
		}
		static void StopChain(Coroutine c)
		{
			c.done = true;
			var n = c.wait as Coroutine;
			if (n != null && n.nested && !n.done) StopChain(n);
		}
		internal static void StepCoroutines(bool endOfFrame)
		{
			foreach (var c in cos.ToArray())
				if (!c.done && c.Ready(endOfFrame)) c.Step();
			cos.RemoveAll(c => c.done);
		}

		internal static void Kill(Object o)
		{
			// Destroying a Transform silently does nothing here. Unity also refuses, but logs an
			// error telling the caller to destroy the GameObject instead.
			if ((object)o == null || o.dead || o is Transform) return;
			var g = o as GameObject;
			if ((object)g != null) { KillTree(g); return; }
			var m = o as MonoBehaviour;
			if ((object)m != null)
			{
				if (m.enabledLive) { m.enabledLive = false; Call(m, "OnDisable"); }
				Stop(c => ReferenceEquals(c.owner, m));
				if (m.awoken) Call(m, "OnDestroy");
			}
			var co = o as Component;
			if ((object)co != null) co.go.comps.Remove(co);
			o.dead = true;
		}
		static void KillTree(GameObject g)
		{
			if (g.dying) return;
			var all = Tree(g).ToList();
			foreach (var x in all) x.dying = true;
			Sync(g);
			foreach (var m in all.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToList())
				if (m.awoken) Call(m, "OnDestroy");
			g.transform.Siblings.Remove(g.transform);
			foreach (var x in all)
			{
				x.dead = true;
				foreach (var c in x.comps) c.dead = true;
			}
		}

		internal static SceneData Load(string name, bool single, bool makeActive)
		{
			Action build;
			if (!builders.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			// In single mode the other scenes are unloaded, and the new one is built and woken,
			// all within this call. Unity's SceneManager.LoadScene only completes in the following
			// frame.
			if (single) foreach (var s in scenes.ToArray()) Unload(s);
			var d = new SceneData { name = name };
			scenes.Add(d);
			if (single || makeActive || active == null) active = d;
			Batch(() =>
			{
				var outer = building;
				building = d;
				try { build(); }
				finally { building = outer; }
			});
			return d;
		}
		internal static void Unload(SceneData s)
		{
			scenes.Remove(s);
			foreach (var r in s.roots.ToArray()) KillTree(r.go);
			if (active == s) active = scenes.FirstOrDefault();
		}

		internal static T Instantiate<T>(T o, Transform parent) where T : Object
		{
			if (o == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>();
			var so = o as ScriptableObject;
			if ((object)so != null)
			{
				var n = (ScriptableObject)Activator.CreateInstance(o.GetType(), true);
				CopyFields(so, n, map);
				n.name = so.name + "(Clone)";
				Call(n, "Awake");
				Call(n, "OnEnable");
				return (T)(object)n;
			}
			var c = o as Component;
			var src = (object)c != null ? c.go : (GameObject)(object)o;
			Batch(() =>
			{
				var r = CopyTree(src, map);
				foreach (var kv in map.ToList())
					if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
				r.name = src.name + "(Clone)";
				Reparent(r.transform, parent);
			});
			return (T)map[o];
		}
		static GameObject CopyTree(GameObject s, Dictionary<object, object> map)
		{
			var g = new GameObject(s.name, (Transform)Activator.CreateInstance(s.transform.GetType(), true));
			g.transform.CopyFrom(s.transform);
			g.act = s.act;
			g.tag = s.tag;
			map[s] = g;
			map[s.transform] = g.transform;
			foreach (var c in s.comps.Where(c => !(c is Transform)))
			{
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.comps.Add(n);
				map[c] = n;
				var b = n as Behaviour;
				if ((object)b != null) b.en = ((Behaviour)c).en;
				var m = n as MonoBehaviour;
				if ((object)m != null) Born(m);
			}
			foreach (var k in s.transform.kids)
			{
				var kg = CopyTree(k.go, map);
				kg.transform.p = g.transform;
				g.transform.kids.Add(kg.transform);
			}
			return g;
		}
		// Unity's serialization rules: public or [SerializeField] fields of the script classes; engine types copy all but [NonSerialized] state.
		static void CopyFields(object s, object d, Dictionary<object, object> map)
		{
			for (var ty = s.GetType(); !stops.Contains(ty); ty = ty.BaseType)
			{
				bool eng = ty.Assembly == typeof(Object).Assembly;
				foreach (var f in ty.GetFields(AnyMember))
					if (!f.IsNotSerialized && (eng || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
						f.SetValue(d, CopyValue(f.GetValue(s), map));
			}
		}
		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			object r;
			if (v is Object) return map.TryGetValue(v, out r) ? r : v;
			var ty = v.GetType();
			if (ty.IsValueType || v is string) return v;
			// Delegate fields are copied here and retargeted to the cloned objects. Unity's
			// serializer does not copy plain delegate fields, so a Unity clone keeps the value its
			// own field initializer made.
			var dl = v as Delegate;
			if (dl != null)
				return Delegate.Combine(dl.GetInvocationList().Select(x => x.Target != null && map.TryGetValue(x.Target, out r)
					? Delegate.CreateDelegate(x.GetType(), r, x.Method) : x).ToArray());
			var a = v as Array;
			if (a != null)
			{
				var n = Array.CreateInstance(ty.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
				return n;
			}
			if (v is IList && ty.IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(ty);
				foreach (var x in (IList)v) n.Add(CopyValue(x, map));
				return n;
			}
			// Generic dictionaries are copied into the clone here. Unity's serializer skips them,
			// so a Unity clone keeps the dictionary its own initializer created.
			if (v is IDictionary && ty.IsGenericType)
			{
				var n = (IDictionary)Activator.CreateInstance(ty);
				foreach (DictionaryEntry e in (IDictionary)v) n[e.Key] = CopyValue(e.Value, map);
				return n;
			}
			// Here a class without [Serializable] is shared by reference with the clone. Unity
			// skips such fields, leaving the clone's own initial value.
			if (ty.Assembly == typeof(object).Assembly || !ty.IsSerializable && ty.Assembly != typeof(Object).Assembly) return v;
			// A serializable class is rebuilt field by field, but a null value stays null here.
			// Unity's serializer fills a null field of a serializable class with a new instance.
			var o = ty.GetConstructor(AnyMember & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(ty, true) : FormatterServices.GetUninitializedObject(ty);
			CopyFields(v, o, map);
			return o;
		}

		internal static void Send<T>(GameObject go, Action<T, PointerEventData> f) where T : class
		{
			var d = new PointerEventData { pointerPress = pressed };
			for (var tr = go.transform; (object)tr != null && tr.go.activeInHierarchy; tr = tr.p)
			{
				var hs = tr.go.comps.Where(c => c is T && (!(c is Behaviour) || ((Behaviour)c).en)).ToList();
				if (hs.Count == 0) continue;
				foreach (var h in hs)
				{
					try { f((T)(object)h, d); }
					catch (Exception e) { Debug.LogException(e); }
				}
				return;
			}
		}
	}
}
