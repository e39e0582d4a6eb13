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
		itemPrototype.gameObject.SetActive (false);
		foreach (var item in scrollRect.content.GetComponentsInChildren<GalleryItem> ()) {
			Destroy (item.gameObject);
		}
		var lines = ResourceManager.LoadExData ("gallery");
		for (int i = 0; i < lines.Length; i++) {
			var item = Instantiate (itemPrototype, scrollRect.content);
			item.name = "Gallery" + (i + 1);
			item.gameObject.SetActive (true);
			item.Initialize (lines [i].Split (','), noFlagSprite);
		}
		scrollRect.verticalNormalizedPosition = 1;
	}

	public void OnPressItem (GalleryItem item) {
		if (popup.Initialize (item)) {
			popup.Show ();
		}
	}
}
