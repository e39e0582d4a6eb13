/*
 * Sets up one gallery thumbnail from a row of text columns. When pressed, it passes itself to the
 * onPress listeners, which then read its popup sprite names and pan speeds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GalleryItem : MonoBehaviour {
	public Image thumbnailImage;
	public Button button;
	public int flagId;
	public string[] popupSpriteNames;
	public int popupMoveX;
	public int popupMoveY;
	public UnityGalleryItemPressEvent onPress;

	// ギャラリーデータの初期化
	public void Initialize (string[] dataParams, Sprite noFlagSprite) {
		// Column 0 is the unlock flag: a negative id skips the flag check. An unset flag shows
		// noFlagSprite, disables the button and leaves the popup fields unassigned. int.Parse
		// throws on a non-numeric column.
		flagId = int.Parse (dataParams [0].Trim ());
		if (flagId >= 0 && !FlagManager.Instance.GetGlobalFlag (flagId)) {
			thumbnailImage.sprite = noFlagSprite;
			button.enabled = false;
			return;
		}

		thumbnailImage.sprite = ResourceManager.LoadSprite (dataParams [1].Trim ());
		// Three popup slots are always allocated. Missing columns 3 and 4 leave their slots null,
		// and blank columns 5 and 6 keep the current pan speeds.
		popupSpriteNames = new string[3];
		popupSpriteNames [0] = dataParams[2].Trim ();
		if (dataParams.Length >= 4) {
			popupSpriteNames [1] = dataParams[3].Trim ();
		}
		if (dataParams.Length >= 5) {
			popupSpriteNames [2] = dataParams[4].Trim ();
		}
		if (dataParams.Length >= 6 && !Utility.IsNullOrWhiteSpace (dataParams [5])) {
			popupMoveX = int.Parse (dataParams [5].Trim ());
		}
		if (dataParams.Length >= 7 && !Utility.IsNullOrWhiteSpace (dataParams [6])) {
			popupMoveY = int.Parse (dataParams [6].Trim ());
		}
	}

	public void OnPress () {
		onPress.Invoke (this);
	}

	// UnityEvent<GalleryItem>クラス定義( サムネイルがクリックされたときに実行する ) 
	[System.Serializable] public class UnityGalleryItemPressEvent : UnityEvent<GalleryItem> {}
}
