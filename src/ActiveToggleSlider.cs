using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A slider that takes drags only after a tap has made it the active one, so a scroll over a list
/// of sliders moves none of them.
/// </summary>
public class ActiveToggleSlider : Slider, IPointerClickHandler {
	private static ActiveToggleSlider active;

	public static void Reset () {
		active = null;
	}

	public void OnPointerClick (PointerEventData eventData) {
		active = this;
	}

	public override void OnPointerDown (PointerEventData eventData) {
		if (active == this) {
			base.OnPointerDown (eventData);
		}
	}

	public override void OnDrag (PointerEventData eventData) {
		if (active == this) {
			base.OnDrag (eventData);
		}
	}
}
