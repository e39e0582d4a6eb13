/*
 * Drives a fixed 100-slot save/load list on an InfiniteScroll. After setup it sizes the content to
 * hold every slot, and each row is refilled with its slot's save data when the scroll requests it.
 * The list opens scrolled to the last saved slot. ResetPosition depends on OnPostSetupItems having
 * run first, because that is where scrollRect is found.
 */
using UnityEngine;
using UnityEngine.UI;
using Utage;

public class SaveWindow : MonoBehaviour, IInfiniteScrollSetup {
	public InfiniteScroll scroll;
	ScrollRect scrollRect;
	public RectTransform contentRect;
	public RectTransform viewportRect;

    int max;

	RectTransform _rectTransform;
    public RectTransform rectTransform
    {
        get { _rectTransform = _rectTransform ?? transform as RectTransform; return _rectTransform; }
    }

	public bool isLoadWindow;

	private void Awake() {
        max = 100;
    }

	public void OnPostSetupItems() {
		scroll.onUpdateItem.AddListener(OnUpdateItem);
		scrollRect = scroll.GetComponentInParent<ScrollRect>();
		scrollRect.movementType = ScrollRect.MovementType.Elastic;
		Vector2 size = contentRect.sizeDelta;
		// One item height per slot, so an itemScale of 150 gives 15000.
		size.y = scroll.itemScale * max;
		contentRect.sizeDelta = size;

		ResetPosition();
	}

	public void ResetPosition() {
		scrollRect.verticalNormalizedPosition = CulcStartPosition();
		scroll.ForceUpdate();
	}

	public void OnUpdateItem(int itemCount, GameObject obj) {
        // Indices outside 0..max-1 hide the row instead of filling it.
        if (itemCount < 0 || itemCount >= max)
        {
            obj.SetActive(false);
            return;
        }
        obj.SetActive(true);

        var item = obj.GetComponentInChildren<SaveItem>();
		item.UpdateItem(itemCount, SaveDataManager.Instance.GetSaveData(itemCount), isLoadWindow);
	}

	public void ForceUpdate() {
		scroll.ForceUpdate();
		ResetPress();
	}

	float CulcStartPosition() {
		int saveID = SaveDataManager.Instance.GetLastSaveID();

		float maxScroll = contentRect.rect.height - viewportRect.rect.height;
		// Clamped so a slot near the end can't scroll past the bottom, and a normalized value of 1
		// is the top. For example, with itemScale 150 and maxScroll 14000, slot 10 gives 1 -
		// 1500/14000 ≈ 0.89.
		float pos = Mathf.Min(saveID * scroll.itemScale, maxScroll);
		return 1f - pos / maxScroll;
	}

	public void ResetPress()
	{
		foreach (var item in scroll.itemList) {
			// The true argument includes inactive rows, so hidden items are reset too.
			var saveItem = item.GetComponentInChildren<SaveItem>(true);
			saveItem.ResetPress();
		}
	}
}
