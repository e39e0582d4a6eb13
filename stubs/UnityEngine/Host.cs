// Stand-in for the Unity player loop, the screen and the touch screen: the host registers scene
// builders, runs frames on a simulated clock, lists what is visible and delivers pointer events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class EngineHost
	{
		public const float FrameTime = 1 / 30f;
		public static readonly Vector2 ScreenSize = new Vector2(1280, 720);
		internal const string DontDestroyScene = "DontDestroyOnLoad";
		public static string ResourcesPath = "Resources";
		public static bool quit;
		public static readonly List<Exception> errors = new List<Exception>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Action> pending = new List<Action>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		internal static string sceneName, activeScene;
		internal static int building;

		public static void RegisterScene(string name, Action builder) { builders[name] = builder; }

		/// Destroys everything and sets the clock back to zero, as a new start of the program.
		public static void Reset() {
			foreach (var g in Roots().ToList()) Object.Destroy(g);
			coroutines.Clear();
			pending.Clear();
			errors.Clear();
			Time.time = Time.unscaledTime = 0;
			Time.frameCount = 0;
			Time.timeScale = 1;
			quit = false;
			sceneName = activeScene = null;
		}

		internal static IEnumerable<GameObject> Roots() { return objects.Where(g => g.transform.parent == null).ToList(); }

		internal static void Build(string name) {
			sceneName = name;
			building++;
			builders[name]();
			sceneName = activeScene;
			EndBuild();
		}

		internal static void EndBuild() {
			if (--building > 0) return;
			var list = deferred.ToList();
			deferred.Clear();
			foreach (var b in list) Awaken(b);
		}

		internal static void Awaken(MonoBehaviour b) {
			if (building > 0) deferred.Add(b);
			else if (!b.awoken && b.gameObject.activeInHierarchy) {
				b.awoken = true;
				Call(b, "Awake");
			}
		}

		internal static void Error(Exception ex) {
			if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
			errors.Add(ex);
			Console.Error.WriteLine(ex);
		}

		static object Call(MonoBehaviour b, string method) {
			for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
				var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { return m.Invoke(b, null); } catch (Exception ex) { Error(ex); return null; }
			}
			return null;
		}

		/// One frame: pending scene loads, Start, Update, then the coroutines.
		public static void Frame() {
			Time.unscaledDeltaTime = FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.unscaledTime += FrameTime;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			var actions = pending.ToList();
			pending.Clear();
			foreach (var a in actions) a();
			foreach (var b in components.OfType<MonoBehaviour>().ToList())
				if (b.awoken && !b.started && b.isActiveAndEnabled) {
					b.started = true;
					if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
				}
			foreach (var b in components.OfType<MonoBehaviour>().ToList())
				if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
			foreach (var c in coroutines.ToList())
				if (!c.done) c.Step();
			coroutines.RemoveAll(c => c.done);
		}

		public static void Run(float seconds) {
			for (float t = 0; t < seconds && !quit; t += FrameTime) Frame();
		}

		// ===== the screen =====

		static Vector2 Position(Transform t) {
			var p = Vector2.zero;
			for (; t != null; t = t.parent) p = p + (Vector2)t.localPosition;
			return p;
		}

		static bool OnScreen(GameObject g) {
			var p = Position(g.transform);
			var size = ((RectTransform)g.transform).sizeDelta;
			return Mathf.Abs(p.x) - size.x / 2 < ScreenSize.x / 2 && Mathf.Abs(p.y) - size.y / 2 < ScreenSize.y / 2;
		}

		/// Active, on the screen, and every CanvasGroup above it with alpha above 0.
		static IEnumerable<GameObject> VisibleObjects() {
			var list = new List<GameObject>();
			foreach (var root in Roots()) Walk(root, list);
			return list;
		}

		static void Walk(GameObject g, List<GameObject> list) {
			var group = g.GetComponent<CanvasGroup>();
			if (!g.activeInHierarchy || group != null && group.alpha <= 0) return;
			if (OnScreen(g)) list.Add(g);
			foreach (Transform child in g.transform) Walk(child.gameObject, list);
		}

		static int Depth(Transform t) { return t.parent == null ? 0 : 1 + Depth(t.parent); }

		static string Describe(GameObject g) {
			var parts = new List<string>();
			foreach (var c in g.components) {
				if (c is Graphic g0 && !g0.enabled) continue;
				float alpha = c is Graphic gr ? gr.color.a * gr.rendererAlpha : 1;
				if (alpha <= 0) continue;
				string a = alpha < 1 ? string.Format(" alpha {0:0.00}", alpha) : "";
				var at = g.transform.localPosition.x != 0 || g.transform.localPosition.y != 0 ? string.Format(" at {0:0} {1:0}", g.transform.localPosition.x, g.transform.localPosition.y) : "";
				if (c is Image image && image.sprite != null) parts.Add("[image " + image.sprite.name + at + a + "]");
				else if (c is Image plain)
					parts.Add(string.Format("[colour {0:0.00} {1:0.00} {2:0.00}{3}]", plain.color.r, plain.color.g, plain.color.b, a));
				else if (c is RawImage raw && raw.texture != null) parts.Add("[image " + raw.texture.name + a + "]");
				else if (c is Text text && text.text.Length > 0) {
					var colour = text.color.r + text.color.g + text.color.b < 3 ? string.Format(" colour {0:0.00} {1:0.00} {2:0.00}", text.color.r, text.color.g, text.color.b) : "";
					parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"" + colour + a);
				}
				else if (c is Toggle toggle) parts.Add("[toggle " + (toggle.isOn ? "on" : "off") + (toggle.IsInteractable() ? "" : ", can't press") + "]");
				else if (c is Slider slider) parts.Add(string.Format("[slider {0:0.##} of {1:0.##}{2}]", slider.value, slider.maxValue, slider.IsInteractable() ? "" : ", can't press"));
				else if (c is CanvasGroup group && group.alpha < 1) parts.Add(string.Format("[alpha {0:0.00}]", group.alpha));
				else if (c is Button button) parts.Add(button.IsInteractable() ? "[button]" : "[button, can't press]");
			}
			return parts.Count == 0 ? null : new string(' ', Depth(g.transform) * 2) + g.name + ": " + string.Join(" ", parts);
		}

		/// What the player sees and hears, a line for each visible thing.
		public static string Look() {
			var sb = new StringBuilder();
			foreach (var g in VisibleObjects()) {
				var line = Describe(g);
				if (line != null) sb.AppendLine(line);
			}
			foreach (var source in components.OfType<AudioSource>().Where(s => s.Audible))
				sb.AppendLine(string.Format("sound {0}: {1} volume {2:0.00}", source.name, source.clip.name, source.volume));
			return sb.ToString();
		}

		// ===== the touch screen =====

		/// The topmost visible object named so, or showing that text, that takes taps.
		public static GameObject Find(string nameOrText) {
			return VisibleObjects().Where(g => g.name == nameOrText || g.components.OfType<Text>().Any(t => t.text == nameOrText))
				.LastOrDefault(TakesTaps);
		}

		static bool TakesTaps(GameObject g) {
			for (var t = g.transform; t != null; t = t.parent) {
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && !group.blocksRaycasts) return false;
			}
			return true;
		}

		static void Send<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class {
			for (var t = target.transform; t != null; t = t.parent) {
				var handlers = t.gameObject.components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
				if (handlers.Count == 0) continue;
				foreach (var h in handlers) call(h, data);
				return;
			}
		}

		static GameObject Target(string name) {
			var g = Find(name);
			if (g == null) Console.WriteLine("There is no \"" + name + "\" to touch.");
			return g;
		}

		static void Press(GameObject g, PointerEventData data, float seconds) {
			Send<IPointerDownHandler>(g, data, (h, d) => h.OnPointerDown(d));
			Run(seconds);
			Send<IPointerUpHandler>(g, data, (h, d) => h.OnPointerUp(d));
			if (data.eligibleForClick) Send<IPointerClickHandler>(g, data, (h, d) => h.OnPointerClick(d));
		}

		public static bool Tap(string name) {
			var g = Target(name);
			if (g != null) Press(g, new PointerEventData(), FrameTime);
			return g != null;
		}

		public static bool Hold(string name) {
			var g = Target(name);
			if (g != null) Press(g, new PointerEventData(), 1.5f);
			return g != null;
		}

		/// Drags across the object by dx pixels in a few steps, with no click at the end.
		public static bool Drag(string name, float dx) {
			var g = Target(name);
			if (g == null) return false;
			var data = new PointerEventData();
			Send<IPointerDownHandler>(g, data, (h, d) => h.OnPointerDown(d));
			Send<IBeginDragHandler>(g, data, (h, d) => h.OnBeginDrag(d));
			for (int i = 0; i < 5; i++) {
				data.delta = new Vector2(dx / 5, 0);
				data.position = data.position + data.delta;
				Send<IDragHandler>(g, data, (h, d) => h.OnDrag(d));
				Frame();
			}
			Send<IEndDragHandler>(g, data, (h, d) => h.OnEndDrag(d));
			Send<IPointerUpHandler>(g, data, (h, d) => h.OnPointerUp(d));
			return true;
		}

		/// Puts a finger on the slider and drags it to the value.
		public static bool Slide(string name, float value) {
			var g = Target(name);
			var slider = g == null ? null : g.GetComponentInParent<Slider>();
			if (slider == null) return false;
			var width = ((RectTransform)slider.transform).rect.width;
			var data = new PointerEventData { position = new Vector2(((slider.value - slider.minValue) / (slider.maxValue - slider.minValue) - 0.5f) * width, 0) };
			Send<IPointerDownHandler>(slider.gameObject, data, (h, d) => h.OnPointerDown(d));
			data.position = new Vector2(((value - slider.minValue) / (slider.maxValue - slider.minValue) - 0.5f) * width, 0);
			Send<IDragHandler>(slider.gameObject, data, (h, d) => h.OnDrag(d));
			Frame();
			Send<IPointerUpHandler>(slider.gameObject, data, (h, d) => h.OnPointerUp(d));
			return true;
		}
	}
}
