// Stand-in for the Unity engine (plain, headless): the frame loop, lifecycle messages, coroutines, Destroy and Instantiate.
// Engine itself is the stand-in-only entry that lets a host run frames, press a key, post work to the main thread and build prefabs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object wait;
		internal int waitFrame;
		internal float resumeTime;
		internal bool done;
	}

	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> timedDestroy = new List<KeyValuePair<float, Object>>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static bool endOfFrame;

		public static void Post(Action action) { posted.Enqueue(action); }

		public static void PressKey(KeyCode key) { lock (pressed) pressed.Add(key); }

		public static GameObject Prefab(string name)
		{
			var go = new GameObject(name);
			go.prefab = true;
			return go;
		}

		public static IEnumerable<GameObject> Roots()
		{
			foreach (GameObject go in objects.ToArray()) if (go.IsLive && go.transform.parent == null) yield return go;
		}

		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			// Unity caps Time.deltaTime at Time.maximumDeltaTime. This stub passes any step length
			// through, scaled only by timeScale.
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			keysDown.Clear();
			lock (pressed) { keysDown.UnionWith(pressed); pressed.Clear(); }
			SceneManagement.SceneManager.LoadPending();

			while (pendingStart.Count > 0)
			{
				MonoBehaviour[] starting = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (MonoBehaviour mb in starting)
				{
					if (mb.started || !mb.isActiveAndEnabled || !mb.gameObject.IsLive) continue;
					mb.started = true;
					object r = Call(mb, "Start");
					if (r is IEnumerator e) StartCoroutine(mb, e);
				}
			}

			for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action a); n--)
			{
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			// Only Update runs each frame here. Unlike Unity, this stub never sends FixedUpdate or
			// LateUpdate.
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "Update");
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && !(c.wait is WaitForEndOfFrame) && Ready(c)) Advance(c);

			for (int i = timedDestroy.Count - 1; i >= 0; i--)
				if (timedDestroy[i].Key <= Time.time) { pendingDestroy.Add(timedDestroy[i].Value); timedDestroy.RemoveAt(i); }
			while (pendingDestroy.Count > 0)
			{
				Object[] dying = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in dying) DestroyNow(o);
			}

			endOfFrame = true;
			foreach (Coroutine c in coroutines.ToArray()) if (!c.done && c.wait is WaitForEndOfFrame && c.waitFrame <= Time.frameCount) Advance(c);
			endOfFrame = false;
			coroutines.RemoveAll(c => c.done);
		}

		// Destroys every object and drops all queued work: a fresh engine for the next test or start.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			pendingStart.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			timedDestroy.Clear();
			while (posted.TryDequeue(out _)) { }
			lock (pressed) pressed.Clear();
			keysDown.Clear();
			Time.timeScale = 1;
			Application.ClearHandlers();
			SceneManagement.SceneManager.Clear();
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in objects.ToArray()) if (go.IsLive) yield return go;
		}

		internal static List<Object> FindAll(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found;
		}

		internal static object Call(MonoBehaviour mb, string message)
		{
			MethodInfo m = Method(mb.GetType(), message);
			if (m == null) return null;
			try
			{
				return m.Invoke(mb, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		static MethodInfo Method(Type type, string message)
		{
			string key = type.FullName + "." + message;
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			methods[key] = m;
			return m;
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is MonoBehaviour mb) || !c.gameObject.IsLive) return;
			behaviours.Add(mb);
			if (c.gameObject.activeInHierarchy) Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.enabled && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.enableCalled = true;
				Call(mb, "OnEnable");
				if (!mb.started) pendingStart.Add(mb);
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.enabled) Wake(mb);
			else Sleep(mb);
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (!go.IsLive) return;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
				if (nowActive) Wake(mb);
				else
				{
					Sleep(mb);
					StopCoroutines(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (!obj) return;
			if (t > 0) timedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
			else if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				go.transform.Link(null);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Sleep(mb);
					StopCoroutines(mb);
					if (mb.awoken) Call(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
				c.destroyed = true;
				if (!(c is Transform)) c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines) if (ReferenceEquals(c.owner, owner)) c.done = true;
		}

		static bool Ready(Coroutine c)
		{
			if (c.waitFrame >= Time.frameCount) return false;
			switch (c.wait)
			{
				case WaitForSeconds _: return Time.time >= c.resumeTime;
				case Coroutine inner: return inner.done;
				default: return true;
			}
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					c.stack.Push(nested);
					continue;
				}
				Wait(c, y);
				return;
			}
		}

		static void Wait(Coroutine c, object y)
		{
			c.wait = y;
			c.waitFrame = Time.frameCount;
			if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
			if (y is WaitForEndOfFrame && endOfFrame) c.waitFrame = Time.frameCount + 1;
		}

		// Instantiate: clones the object's tree with its components; references inside the tree point at the clone.
		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map);
			foreach (GameObject go in Tree(copy))
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && copy.IsLive) behaviours.Add(mb);
			if (copy.IsLive) WakeTree(copy);
			return (Object)map[original];
		}

		static void WakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
			foreach (Transform child in go.transform.children.ToArray()) WakeTree(child.gameObject);
		}

		static IEnumerable<GameObject> Tree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.children.ToArray())
				foreach (GameObject g in Tree(child.gameObject)) yield return g;
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { active = source.active };
			map[source] = copy;
			map[source.transform] = copy.transform;
			Transform from = source.transform, to = copy.transform;
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.localEulerAngles = from.localEulerAngles;
			((RectTransform)to).sizeDelta = ((RectTransform)from).sizeDelta;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var clone = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(copy);
				copy.components.Add(clone);
				map[c] = clone;
			}
			foreach (Transform child in from.children) CloneTree(child.gameObject, map).transform.Link(to);
			return copy;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (t == typeof(Behaviour) && f.Name != "m_Enabled") continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					bool serialized = engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					if (!serialized) continue;
					f.SetValue(to, Map(f.GetValue(from), map));
				}
			}
		}

		static object Map(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (value is Events.UnityEventBase ev) return ev.Clone(d => MapDelegate(d, map));
			Type type = value.GetType();
			if (type.IsArray)
			{
				var array = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(Map(item, map));
				return list;
			}
			if (type.IsClass && (type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(type) && !(type.Namespace ?? string.Empty).StartsWith("System"))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, type, map);
				return copy;
			}
			return value;
		}

		static Delegate MapDelegate(Delegate d, Dictionary<object, object> map)
		{
			object target = d.Target;
			if (target == null) return d;
			object mapped;
			if (target is Object o)
				mapped = Map(o, map);
			else
			{
				mapped = RuntimeHelpers.GetUninitializedObject(target.GetType());
				foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					f.SetValue(mapped, Map(f.GetValue(target), map));
			}
			return ReferenceEquals(mapped, target) ? d : Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
		}
	}
}
