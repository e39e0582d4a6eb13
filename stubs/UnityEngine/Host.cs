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

		public static void RegisterScene(string name, Action builder) => builders[name] = builder;

		/// Destroys everything and sets the clock back to zero, as a new start of the program.
		public static void Reset() {
			foreach (var g in Roots()) Object.Destroy(g);
			coroutines.Clear();
			pending.Clear();
			errors.Clear();
			Time.time = Time.unscaledTime = Time.frameCount = 0;
			Time.timeScale = 1;
			quit = false;
			sceneName = activeScene = null;
		}

		internal static List<GameObject> Roots() => objects.Where(g => g.transform.parent == null).ToList();

		/// While a scene is built (or a tree copied) Awake waits, as a scene file's fields are all set first.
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

		/// As Unity, an exception in a script is printed and the game goes on; tests read the list.
		internal static void Error(Exception ex) {
			errors.Add(ex.InnerException ?? ex);
			Console.Error.WriteLine(ex.InnerException ?? ex);
		}

		static object Call(MonoBehaviour b, string method) {
			for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
				var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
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

		// ===== the screen: 1280 x 720, centred on 0 =====

		static bool OnScreen(GameObject g) {
			var p = Vector2.zero;
			for (var t = g.transform; t != null; t = t.parent) p = p + (Vector2)t.localPosition;
			var size = ((RectTransform)g.transform).sizeDelta;
			return Mathf.Abs(p.x) - size.x / 2 < 640 && Mathf.Abs(p.y) - size.y / 2 < 360;
		}

		/// Active, on the screen, and every CanvasGroup above it with alpha above 0.
		static List<GameObject> VisibleObjects() {
			var list = new List<GameObject>();
			foreach (var root in Roots()) Walk(root, list);
			return list;
		}

		static void Walk(GameObject g, List<GameObject> list) {
			if (!g.activeInHierarchy || g.GetComponent<CanvasGroup>()?.alpha <= 0) return;
			if (OnScreen(g)) list.Add(g);
			foreach (Transform child in g.transform) Walk(child.gameObject, list);
		}

		static string Rgb(Color c) => string.Format("{0:0.00} {1:0.00} {2:0.00}", c.r, c.g, c.b);

		static string Describe(GameObject g) {
			var parts = new List<string>();
			foreach (var c in g.components) {
				float alpha = c is Graphic gr ? (gr.enabled ? gr.color.a * gr.rendererAlpha : 0) : 1;
				if (alpha <= 0) continue;
				string a = alpha < 1 ? string.Format(" alpha {0:0.00}", alpha) : "";
				var p = g.transform.localPosition;
				string at = p.x != 0 || p.y != 0 ? string.Format(" at {0:0} {1:0}", p.x, p.y) : "";
				if (c is Image image) parts.Add(image.sprite != null ? "[image " + image.sprite.name + at + a + "]" : "[colour " + Rgb(image.color) + a + "]");
				else if (c is RawImage raw && raw.texture != null) parts.Add("[image " + raw.texture.name + a + "]");
				else if (c is Text text && text.text.Length > 0)
					parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"" + (text.color.r + text.color.g + text.color.b < 3 ? " colour " + Rgb(text.color) : "") + a);
				else if (c is Toggle toggle) parts.Add("[toggle " + (toggle.isOn ? "on" : "off") + (toggle.IsInteractable() ? "]" : ", can't press]"));
				else if (c is Slider slider) parts.Add(string.Format("[slider {0:0.##} of {1:0.##}{2}]", slider.value, slider.maxValue, slider.IsInteractable() ? "" : ", can't press"));
				else if (c is CanvasGroup group && group.alpha < 1) parts.Add(string.Format("[alpha {0:0.00}]", group.alpha));
				else if (c is Button button) parts.Add(button.IsInteractable() ? "[button]" : "[button, can't press]");
			}
			var depth = 0;
			for (var t = g.transform.parent; t != null; t = t.parent) depth++;
			return parts.Count == 0 ? null : new string(' ', depth * 2) + g.name + ": " + string.Join(" ", parts);
		}

		/// What the player sees and hears, a line for each visible thing.
		public static string Look() {
			var sb = new StringBuilder();
			foreach (var line in VisibleObjects().Select(Describe).Where(l => l != null)) sb.AppendLine(line);
			foreach (var s in components.OfType<AudioSource>().Where(s => s.Audible))
				sb.AppendLine(string.Format("sound {0}: {1} volume {2:0.00}", s.name, s.clip.name, s.volume));
			return sb.ToString();
		}

		// ===== the touch screen =====

		/// The topmost visible object named so, or showing that text, under no group that blocks taps.
		public static GameObject Find(string nameOrText) {
			return VisibleObjects().LastOrDefault(g => (g.name == nameOrText || g.components.OfType<Text>().Any(t => t.text == nameOrText))
				&& g.GetComponentsInParentGroups().All(group => group.blocksRaycasts));
		}

		static IEnumerable<CanvasGroup> GetComponentsInParentGroups(this GameObject g) {
			for (var t = g.transform; t != null; t = t.parent)
				if (t.GetComponent<CanvasGroup>() is CanvasGroup group) yield return group;
		}

		/// The event goes to the nearest object at or above the target with handlers for it.
		static void Send<T>(GameObject target, PointerEventData data, Action<T> call) where T : class {
			for (var t = target.transform; t != null; t = t.parent) {
				var handlers = t.gameObject.components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
				if (handlers.Count == 0) continue;
				handlers.ForEach(call);
				return;
			}
		}

		static GameObject Target(string name) {
			var g = Find(name);
			if (g == null) Console.WriteLine("There is no \"" + name + "\" to touch.");
			return g;
		}

		/// Down, up and (unless a handler took it away) a click, seconds apart.
		static bool Press(string name, float seconds) {
			var g = Target(name);
			if (g == null) return false;
			var data = new PointerEventData();
			Send<IPointerDownHandler>(g, data, h => h.OnPointerDown(data));
			Run(seconds);
			Send<IPointerUpHandler>(g, data, h => h.OnPointerUp(data));
			if (data.eligibleForClick) Send<IPointerClickHandler>(g, data, h => h.OnPointerClick(data));
			return true;
		}

		public static bool Tap(string name) => Press(name, FrameTime);

		public static bool Hold(string name) => Press(name, 1.5f);

		/// Drags across the object by dx pixels right and dy up in five steps, with no click at the end.
		public static bool Drag(string name, float dx, float dy = 0) {
			var g = Target(name);
			if (g == null) return false;
			var data = new PointerEventData { delta = new Vector2(dx / 5, dy / 5) };
			Send<IPointerDownHandler>(g, data, h => h.OnPointerDown(data));
			Send<IBeginDragHandler>(g, data, h => h.OnBeginDrag(data));
			for (int i = 0; i < 5; i++) {
				data.position = data.position + data.delta;
				Send<IDragHandler>(g, data, h => h.OnDrag(data));
				Frame();
			}
			Send<IEndDragHandler>(g, data, h => h.OnEndDrag(data));
			Send<IPointerUpHandler>(g, data, h => h.OnPointerUp(data));
			return true;
		}

		/// Puts a finger on the slider where its handle is and drags it to the value.
		public static bool Slide(string name, float value) {
			var slider = Target(name)?.GetComponentInParent<Slider>();
			if (slider == null) return false;
			Vector2 At(float v) => new Vector2(((v - slider.minValue) / (slider.maxValue - slider.minValue) - 0.5f) * ((RectTransform)slider.transform).sizeDelta.x, 0);
			var data = new PointerEventData { position = At(slider.value) };
			Send<IPointerDownHandler>(slider.gameObject, data, h => h.OnPointerDown(data));
			data.position = At(value);
			Send<IDragHandler>(slider.gameObject, data, h => h.OnDrag(data));
			Frame();
			Send<IPointerUpHandler>(slider.gameObject, data, h => h.OnPointerUp(data));
			return true;
		}
	}
}
