/*
 * Places the pages in a ring around the current index and shifts every page by the finger's drag.
 * When a drag ends past the threshold, the index steps by one with wrap-around, the pages are laid
 * out again and the action is given the new index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pages side by side, one screen wide, in a loop: a swipe moves one page. The action gets the new
/// page's index (0 is the first page).
/// </summary>
public class FixedLoopScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public List<RectTransform> items = new List<RectTransform> ();
	public float itemWidth = 1280;
	// ページを変えるのに必要なドラッグの距離
	public float threshold = 100;
	/// <summary>
	/// Index of the page shown in the centre; ChangeItem keeps it between 0 and items.Count - 1.
	/// </summary>
	private int currentIndex;
	/// <summary>
	/// Horizontal finger travel since the drag began, added to each page's x while dragging; reset
	/// to 0 at the start and at the end of each drag.
	/// </summary>
	private float dragDistance;
	private Action<int> onItemChanged;

	void Start () {
		Layout ();
	}

	public void SetItemChangedAction (Action<int> action) {
		onItemChanged = action;
	}

	public void RemoveItem (RectTransform item) {
		items.Remove (item);
		item.gameObject.SetActive (false);
		Layout ();
	}

	public bool IsCurrentItem (RectTransform item) {
		return items.IndexOf (item) == currentIndex;
	}

	public bool SetCurrentItem (RectTransform item) {
		var index = items.IndexOf (item);
		if (index < 0) {
			return false;
		}
		ChangeItem (index);
		return true;
	}

	public void OnBeginDrag (PointerEventData eventData) {
		dragDistance = 0;
	}

	public void OnDrag (PointerEventData eventData) {
		dragDistance += eventData.delta.x;
		Layout ();
	}

	public void OnEndDrag (PointerEventData eventData) {
		var distance = dragDistance;
		dragDistance = 0;
		if (Mathf.Abs (distance) < threshold) {
			Layout ();
			return;
		}
		// 左へのスワイプで次のページ
		ChangeItem (currentIndex + (distance < 0 ? 1 : -1));
	}

	void ChangeItem (int index) {
		// Adding items.Count before the modulo wraps a step past either end: with 5 pages, index
		// -1 becomes 4 and index 5 becomes 0.
		currentIndex = (index + items.Count) % items.Count;
		Layout ();
		if (onItemChanged != null) {
			onItemChanged (currentIndex);
		}
	}

	void Layout () {
		for (int i = 0; i < items.Count; i++) {
			// offset is the page's distance to the right of the current page; pages more than half
			// the count away move to the left instead. With 5 pages and current 0, page 4 gets
			// offset 4, then -1, and sits just left of page 0.
			int offset = (i - currentIndex + items.Count) % items.Count;
			if (offset > items.Count / 2) {
				offset -= items.Count;
			}
			items [i].anchoredPosition = new Vector2 (offset * itemWidth + dragDistance, 0);
		}
	}
}
