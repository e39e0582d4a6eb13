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
			get => this is Component c ? c.gameObject.name : objectName;
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

		public static void DontDestroyOnLoad(Object o) {
			// A Component argument throws InvalidCastException in this stub, unlike Unity, which
			// also accepts a component.
			var t = ((GameObject)o).transform;
			while (t.parent != null) t = t.parent;
			t.gameObject.scene = EngineHost.DontDestroyScene;
		}

		/// <summary>
		/// The object goes at once and no OnDestroy is called, unlike Unity, which destroys after
		/// the current Update loop and calls OnDestroy.
		/// </summary>
		public static void Destroy(Object o) {
			if (o is GameObject g) {
				g.transform.SetParent(null);
				foreach (var t in g.GetComponentsInChildren<Transform>(true)) {
					foreach (var c in t.gameObject.components) Forget(c);
					t.gameObject.destroyed = true;
					EngineHost.objects.Remove(t.gameObject);
				}
			} else if (o is Component c) {
				Forget(c);
				c.gameObject.components.Remove(c);
			}
		}

		static void Forget(Component c) {
			(c as MonoBehaviour)?.StopAllCoroutines();
			EngineHost.components.Remove(c);
			c.destroyed = true;
		}

		public static T[] FindObjectsOfType<T>() where T : Object => EngineHost.components.Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();

		/// Copies the object tree; references and event listeners into the tree point at the copies.
		public static T Instantiate<T>(T original, Transform parent) where T : Object {
			var map = new Dictionary<Object, Object>();
			EngineHost.building++;
			Clone(((Component)(Object)original).gameObject, parent, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			EngineHost.EndBuild();
			return (T)map[original];
		}

		static void Clone(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var g = new GameObject(source.name) { active = source.active };
			g.transform.SetParent(parent);
			map[source] = g;
			map[source.transform] = g.transform;
			foreach (var c in source.components.Skip(1)) map[c] = g.AddComponent(c.GetType());
			foreach (Transform child in source.transform) Clone(child.gameObject, g.transform, map);
		}

		/// Unity's rule: public and [SerializeField] fields of the game's types; the stand-in's own state.
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map) {
			for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.Attributes.HasFlag(FieldAttributes.NotSerialized) && (type.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField))))
						f.SetValue(to, Remap(f.GetValue(from), map));
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (value is Object[] a) {
				var copy = (Object[])a.Clone();
				for (int i = 0; i < a.Length; i++) copy[i] = (Object)Remap(a[i], map);
				return copy;
			}
			return value is Events.UnityEventBase e ? e.Rebind(map) : value;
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
			// Every new object gets a RectTransform here, unlike Unity, which gives a plain
			// Transform.
			AddComponent(typeof(RectTransform));
		}

		public Transform transform => (Transform)components[0];
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// No OnEnable or OnDisable is called in this stub, unlike Unity.
		/// </summary>
		public void SetActive(bool value) {
			if (active == value) return;
			active = value;
			foreach (var b in GetComponentsInChildren<MonoBehaviour>(true))
				if (value) EngineHost.Awaken(b);
				else b.StopAllCoroutines();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type);
			c.owner = this;
			components.Add(c);
			EngineHost.components.Add(c);
			if (c is MonoBehaviour b) EngineHost.Awaken(b);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			if (!includeInactive && !activeInHierarchy) return new T[0];
			return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}
		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parent)
				if (t.GetComponent<T>() is T c) return c;
			return default(T);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;
		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public T GetComponent<T>() => owner.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here, so changing it calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled = true;
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) {
				Console.Error.WriteLine("Coroutine couldn't be started because " + name + " is inactive");
				return null;
			}
			var c = new Coroutine { owner = this };
			c.stack.Push(routine);
			EngineHost.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() { foreach (var c in EngineHost.coroutines) if (c.owner == this) c.done = true; }
	}

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		[NonSerialized] Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		public Transform parent { get => parentTransform; set => SetParent(value); }
		public void SetParent(Transform p) {
			parentTransform?.children.Remove(this);
			parentTransform = p;
			p?.children.Add(this);
		}
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		/// <summary>
		/// A root object has no parent here, so this throws, unlike Unity, which gives its index
		/// among the scene's roots.
		/// </summary>
		public int GetSiblingIndex() => parentTransform.children.IndexOf(this);
		public void SetSiblingIndex(int index) {
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(index, this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
		public Vector2 anchoredPosition {
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		/// <summary>
		/// Always centred, ignoring pivot and anchors, unlike Unity.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
	}

	public class YieldInstruction { }

	/// Runs as Unity does: to the first yield at once; a nested wait that is already over goes on in the same frame.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal bool done;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		Func<bool> wait;

		internal void Step() {
			try {
				while (!done) {
					if (wait != null && !wait()) return;
					wait = null;
					if (stack.Count == 0) { done = true; return; }
					var e = stack.Peek();
					if (!e.MoveNext()) { stack.Pop(); continue; }
					int frame = Time.frameCount;
					float end = e.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
					if (e.Current is IEnumerator nested) stack.Push(nested);
					else if (e.Current is Coroutine c) wait = () => c.done;
					else if (e.Current is AsyncOperation op) wait = () => op.isDone;
					else {
						wait = () => Time.frameCount > frame && Time.time >= end;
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
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float end;
		public WaitForSecondsRealtime(float time) { end = Time.unscaledTime + time; }
		public override bool keepWaiting => Time.unscaledTime < end;
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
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
		/// <summary>
		/// Follows the unscaled frame clock, unlike Unity, where it comes from the audio system.
		/// </summary>
		public static double dspTime => Time.unscaledTime;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	/// Scenes are built by the builders the host registers, at the start of the next frame.
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Later(op => {
			if (mode == LoadSceneMode.Single) {
				Unload(g => g.scene != EngineHost.DontDestroyScene);
				EngineHost.activeScene = sceneName;
			}
			EngineHost.Build(sceneName);
		});

		public static AsyncOperation UnloadSceneAsync(string sceneName) => Later(op => Unload(g => g.scene == sceneName));

		static void Unload(Func<GameObject, bool> which) {
			foreach (var g in EngineHost.Roots().Where(which)) Object.Destroy(g);
		}

		static AsyncOperation Later(Action<AsyncOperation> action) {
			var op = new AsyncOperation();
			EngineHost.pending.Add(() => { action(op); op.isDone = true; });
			return op;
		}
	}
}
