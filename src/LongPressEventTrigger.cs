using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Press events: onBeginPress when the finger goes down, onLongPress once it has stayed down for
/// longPressTime (the click that would follow is then dropped), onPress on a click, onRelease
/// when the finger goes up.
/// </summary>
public class LongPressEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	public float longPressTime = 1f;
	public UnityEvent onBeginPress = new UnityEvent ();
	public UnityEvent onPress = new UnityEvent ();
	public UnityEvent onLongPress = new UnityEvent ();
	public UnityEvent onRelease = new UnityEvent ();

	private PointerEventData pressEventData;
	private float pressTime;

	// 一時停止中も長押しを判定する
	void Update () {
		if (pressEventData != null && pressEventData.eligibleForClick && Time.unscaledTime - pressTime >= longPressTime) {
			pressEventData.eligibleForClick = false;
			onLongPress.Invoke ();
		}
	}

	public void OnPointerDown (PointerEventData eventData) {
		pressEventData = eventData;
		pressTime = Time.unscaledTime;
		onBeginPress.Invoke ();
	}

	public void OnPointerUp (PointerEventData eventData) {
		pressEventData = null;
		onRelease.Invoke ();
	}

	public void OnPointerClick (PointerEventData eventData) {
		onPress.Invoke ();
	}
}
