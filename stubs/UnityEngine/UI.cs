// Stand-in for Unity's UI, events and event system: the state of each control; the host's pointer
// calls (Host.cs) deliver the events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public class CanvasRenderer
	{
		readonly UI.Graphic graphic;
		internal CanvasRenderer(UI.Graphic graphic) { this.graphic = graphic; }
		public void SetAlpha(float alpha) => graphic.rendererAlpha = alpha;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		internal float rendererAlpha = 1;
		internal Color tint = Color.white;
		public RectTransform rectTransform => (RectTransform)transform;
		public CanvasRenderer canvasRenderer => new CanvasRenderer(this);
		/// Cross-fades reach their end value at once.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => rendererAlpha = alpha;
		/// <summary>
		/// Unity's CrossFadeColor keeps the current alpha when useAlpha is false and fades over the
		/// duration; this stub ignores both and sets the whole colour at once.
		/// </summary>
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => tint = targetColor;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 28;
		/// <summary>
		/// Unity also copies the Text's wrap and overflow settings; this stub leaves them at Wrap
		/// and Truncate, so Populate always wraps.
		/// </summary>
		public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { fontSize = fontSize, generationExtents = extents };
	}

	public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public bool interactable = true;
		public Graphic targetGraphic;
		public bool IsInteractable() {
			for (var t = transform; t != null; t = t.parent) {
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && !group.interactable) return false;
			}
			return interactable && isActiveAndEnabled;
		}
		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) onClick.Invoke(); }
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;
		public bool isOn {
			get => on;
			set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
		}
		public void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
	}

	public class Slider : Selectable, IDragHandler
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue;
		public float maxValue = 1;
		public bool wholeNumbers;
		float current;
		public float value {
			get => current;
			set {
				var v = Mathf.Clamp(wholeNumbers ? (float)Math.Round(value) : value, minValue, maxValue);
				if (v == current) return;
				current = v;
				onValueChanged.Invoke(v);
			}
		}
		/// The pointer's x is local to the slider: its left edge is minValue, its right edge maxValue.
		public override void OnPointerDown(PointerEventData eventData) => OnDrag(eventData);
		public virtual void OnDrag(PointerEventData eventData) {
			if (!IsInteractable()) return;
			var width = ((RectTransform)transform).rect.width;
			value = minValue + (eventData.position.x / width + 0.5f) * (maxValue - minValue);
		}
	}

	public class ScrollRect : MonoBehaviour, IDragHandler
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public class ScrollRectEvent : UnityEvent<Vector2> { }
		public RectTransform content;
		public RectTransform viewport;
		/// <summary>
		/// Unity uses movementType to clamp the content or let it spring back; this stub stores it
		/// but never reads it, and OnDrag always clamps.
		/// </summary>
		public MovementType movementType;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();

		/// The content hangs from the viewport's top edge: its y is how far it is scrolled down.
		RectTransform View => viewport ?? (RectTransform)transform;
		float Range => content.rect.height - View.rect.height;
		float Scrolled => content.anchoredPosition.y - View.rect.height / 2;
		public float verticalNormalizedPosition {
			get => Range > 0 ? 1 - Scrolled / Range : (Scrolled > 0 ? 0 : 1);
			set {
				content.anchoredPosition = new Vector2(content.anchoredPosition.x, View.rect.height / 2 + (1 - value) * Mathf.Max(Range, 0));
				onValueChanged.Invoke(new Vector2(0, value));
			}
		}
		/// A drag up shows what lies below, up to the content's end.
		public void OnDrag(PointerEventData data) {
			if (Range > 0) verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition - data.delta.y / Range);
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		protected List<Delegate> calls = new List<Delegate>();
		public void RemoveAllListeners() => calls.Clear();

		/// A copy for Instantiate: a listener whose target is inside the copied tree points at the copy.
		internal UnityEventBase Rebind(Dictionary<Object, Object> map) {
			// Unity's Instantiate carries over only the listeners saved with the object and drops
			// those added by AddListener; this stub copies every listener.
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach (var d in calls)
				copy.calls.Add(d.Target is Object o && map.TryGetValue(o, out var target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d);
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => calls.Add(call);
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}

	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in calls.ToArray()) call(arg0, arg1); }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Vector2 delta;
		public bool eligibleForClick = true;
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public enum EventTriggerType { BeginDrag, Drag, EndDrag }

	public class EventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData eventData) {
			foreach (var entry in triggers) if (entry.eventID == id) entry.callback.Invoke(eventData);
		}
		public void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
		public void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
		public void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
	}
}
