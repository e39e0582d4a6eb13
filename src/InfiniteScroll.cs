using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A scroll list that makes only as many items as fit, copies of the item template, and reuses them
/// as the list scrolls: onUpdateItem gets each item's index in the list (which can lie outside the
/// data) and the item to fill. Sits on the ScrollRect's content.
/// </summary>
public class InfiniteScroll : MonoBehaviour {
	public RectTransform itemPrototype;
	public int instantiateItemCount = 6;
	public float itemScale = 100;
	public List<RectTransform> itemList = new List<RectTransform> ();
	public OnItemPositionChange onUpdateItem = new OnItemPositionChange ();

	[Serializable]
	public class OnItemPositionChange : UnityEvent<int, GameObject> {}

	private RectTransform content;
	private ScrollRect scrollRect;
	private int firstIndex = int.MinValue;

	void Start () {
		content = (RectTransform)transform;
		itemPrototype.gameObject.SetActive (false);
		for (int i = 0; i < instantiateItemCount; i++) {
			var item = Instantiate (itemPrototype, transform);
			item.gameObject.SetActive (true);
			itemList.Add (item);
		}
		scrollRect = GetComponentInParent<ScrollRect> ();
		scrollRect.onValueChanged.AddListener (position => UpdateItems (false));
		GetComponentInParent<IInfiniteScrollSetup> ().OnPostSetupItems ();
	}

	public void ForceUpdate () {
		UpdateItems (true);
	}

	// 先頭の項目が変わった時だけ項目を入れ替える
	void UpdateItems (bool force) {
		var viewport = scrollRect.transform as RectTransform;
		var index = Mathf.FloorToInt ((content.anchoredPosition.y - viewport.rect.height / 2) / itemScale);
		if (!force && index == firstIndex) {
			return;
		}
		firstIndex = index;
		for (int i = 0; i < itemList.Count; i++) {
			itemList [i].anchoredPosition = new Vector2 (0, -(index + i + 0.5f) * itemScale);
			onUpdateItem.Invoke (index + i, itemList [i].gameObject);
		}
	}
}
