using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title's gallery: a GalleryItem for each line of the gallery data; an item's press opens the
/// popup with its images.
/// </summary>
public class GalleryWindow : MonoBehaviour {
	public ScrollRect scrollRect;
	public GalleryItem itemPrototype;
	public Sprite noFlagSprite;
	public GalleryPopup popup;

	// 開くたびにフラグを読み直して項目を作る
	public void ResetPosition () {
		scrollRect.ResetItems (itemPrototype, "gallery", "Gallery", (item, data) => item.Initialize (data, noFlagSprite));
	}

	public void OnPressItem (GalleryItem item) {
		if (popup.Initialize (item)) {
			popup.Show ();
		}
	}
}
