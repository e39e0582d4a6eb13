// Stand-in for the Unity engine's core: objects, components, the life cycle, coroutines, the clock
// and scenes. It draws nothing; EngineHost (Host.cs) runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

	public class Object
	{
		[NonSerialized] string objectName;
		[NonSerialized] internal bool destroyed;
		public string name {
			get { return this is Component c ? c.gameObject.name : objectName; }
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static void DontDestroyOnLoad(Object o) { Root(o).scene = EngineHost.DontDestroyScene; }
		static GameObject Root(Object o) {
			var t = o is Component c ? c.transform : ((GameObject)o).transform;
			while (t.parent != null) t = t.parent;
			return t.gameObject;
		}

		public static void Destroy(Object o) {
			if (!o) return;
			if (o is GameObject g) {
				g.transform.SetParent(null);
				foreach (var t in g.GetComponentsInChildren<Transform>(true)) {
					foreach (var c in t.gameObject.components) {
						(c as MonoBehaviour)?.StopAllCoroutines();
						EngineHost.components.Remove(c);
						c.destroyed = true;
					}
					t.gameObject.destroyed = true;
					EngineHost.objects.Remove(t.gameObject);
				}
			} else if (o is Component c) {
				(c as MonoBehaviour)?.StopAllCoroutines();
				c.gameObject.components.Remove(c);
				EngineHost.components.Remove(c);
			}
			o.destroyed = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return EngineHost.components.Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			var map = new Dictionary<Object, Object>();
			var source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
			EngineHost.building++;
			var copy = Clone(source, parent, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			EngineHost.EndBuild();
			return (T)map[original];
		}

		static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var g = new GameObject(source.name);
			g.active = source.active;
			g.transform.SetParent(parent);
			map[source] = g;
			map[source.transform] = g.transform;
			foreach (var c in source.components.Skip(1)) map[c] = g.AddComponent(c.GetType());
			foreach (Transform child in source.transform.children) Clone(child.gameObject, g.transform, map);
			return g;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized) continue;
					if (type.Assembly != typeof(Object).Assembly && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) {
				var copy = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
				return copy;
			}
			if (value is Events.UnityEventBase e) return e.Rebind(map);
			return value;
		}
	}

	public class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal bool active = true;
		[NonSerialized] internal string scene;

		public GameObject(string name = "GameObject") {
			this.name = name;
			scene = EngineHost.sceneName;
			EngineHost.objects.Add(this);
			AddComponent(typeof(RectTransform));
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) {
			if (active == value) return;
			active = value;
			foreach (var b in GetComponentsInChildren<MonoBehaviour>(true)) {
				if (!b.gameObject.activeInHierarchy) b.StopAllCoroutines();
				else EngineHost.Awaken(b);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type);
			c.owner = this;
			components.Add(c);
			EngineHost.components.Add(c);
			if (c is MonoBehaviour b) EngineHost.Awaken(b);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			if (!includeInactive && !activeInHierarchy) return new T[0];
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}
		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parent) {
				var c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
		public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) {
				Console.Error.WriteLine("Coroutine couldn't be started because " + name + " is inactive");
				return null;
			}
			var c = new Coroutine(this, routine);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() { foreach (var c in EngineHost.coroutines) if (c.owner == this) c.done = true; }
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public void SetParent(Transform p, bool worldPositionStays = false) {
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 anchoredPosition {
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		Func<bool> wait;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		internal void Step() {
			try {
				while (!done) {
					if (wait != null) {
						if (!wait()) return;
						wait = null;
					}
					if (stack.Count == 0) { done = true; return; }
					var e = stack.Peek();
					if (!e.MoveNext()) { stack.Pop(); continue; }
					var y = e.Current;
					int frame = Time.frameCount;
					if (y is IEnumerator nested) stack.Push(nested);
					else if (y is Coroutine c) wait = () => c.done;
					else if (y is AsyncOperation op) wait = () => op.isDone;
					else if (y is WaitForSeconds w) {
						float end = Time.time + w.seconds;
						wait = () => Time.frameCount > frame && Time.time >= end;
						return;
					} else {
						wait = () => Time.frameCount > frame;
						return;
					}
				}
			} catch (Exception ex) {
				done = true;
				EngineHost.Error(ex);
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float end;
		public WaitForSecondsRealtime(float time) { end = Time.unscaledTime + time; }
		public override bool keepWaiting { get { return Time.unscaledTime < end; } }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public static class Time
	{
		public static float timeScale = 1;
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class AudioSettings
	{
		public static double dspTime { get { return Time.unscaledTime; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
			var op = new AsyncOperation();
			EngineHost.pending.Add(() => {
				if (mode == LoadSceneMode.Single) {
					foreach (var g in EngineHost.Roots().Where(g => g.scene != EngineHost.DontDestroyScene)) Object.Destroy(g);
					EngineHost.activeScene = sceneName;
				}
				EngineHost.Build(sceneName);
				op.isDone = true;
			});
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) {
			var op = new AsyncOperation();
			EngineHost.pending.Add(() => {
				foreach (var g in EngineHost.Roots().Where(g => g.scene == sceneName)) Object.Destroy(g);
				op.isDone = true;
			});
			return op;
		}
	}
}
