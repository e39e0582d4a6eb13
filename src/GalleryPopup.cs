/*
 * Shows a gallery item's popup images one press at a time. Initialize loads the first sprite. Each
 * press pans an oversized image across once if the item asks for it, otherwise crossfades to the
 * next of up to three sprites, and hides the popup when none is left. One coroutine handle blocks
 * presses while a pan or crossfade runs. The needToMove flags, set again for each new sprite,
 * decide whether a press pans or advances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GalleryPopup : MonoBehaviour {
	private RectTransform _rectTransform;
	public RectTransform rectTransform { get { _rectTransform = _rectTransform ?? transform as RectTransform; return _rectTransform; } }
	public CanvasGroup canvasGroup;
	public Image popupImage;
	public Image nextPopupImage;
	private GalleryItem item;
	private int currentId;
	private bool needToMoveX;
	private int targetMoveX;
	private bool needToMoveY;
	private int targetMoveY;
	private Coroutine coroutine;

	/// <summary>
	/// Returns false when the first sprite cannot be loaded; only the stored item and index have
	/// changed by then.
	/// </summary>
	public bool Initialize (GalleryItem item) {
		this.item = item;
		currentId = 0;
		var sprite = ResourceManager.LoadSprite (item.popupSpriteNames [currentId]);
		if (sprite == null) {
			return false;
		}
		popupImage.sprite = sprite;
		popupImage.SetNativeSize ();
		nextPopupImage.color = Color.white.Alpha (0);
		InitializeMovePosition (popupImage);
		return true;
	}

	private void InitializeMovePosition (Image target) {
		// Overflow is how far the natively sized sprite exceeds the popup's rect, and X panning
		// takes precedence over Y. Example: a 1600-wide sprite in a 1280-wide popup with
		// popupMoveX 100 gives xCount 320 and targetMoveX -160, so the image starts at x 160 and
		// pans to -160.
		var xCount = (int)(target.sprite.rect.width - rectTransform.rect.width);
		var yCount = (int)(target.sprite.rect.height - rectTransform.rect.height);

		if (item.popupMoveX != 0 && xCount > 0) {
			targetMoveX = item.popupMoveX > 0 ? -xCount / 2 : xCount / 2;
			target.rectTransform.anchoredPosition = new Vector2 (-targetMoveX, 0);
			needToMoveX = true;
			needToMoveY = false;
		} else if (item.popupMoveY != 0 && yCount > 0) {
			targetMoveY = item.popupMoveY > 0 ? -yCount / 2 : yCount / 2;
			target.rectTransform.anchoredPosition = new Vector2 (0, -targetMoveY);
			needToMoveX = false;
			needToMoveY = true;
		} else {
			target.rectTransform.anchoredPosition = Vector2.zero;
			needToMoveX = false;
			needToMoveY = false;
		}
	}

	public void Show () {
		StartCoroutine (canvasGroup.Show (0.2f));
	}

	public void Hide () {
		StartCoroutine (canvasGroup.Hide (0.2f));
	}

	public void OnPress () {
		if (coroutine != null) {
			return;
		}

		// 移動可能なら移動
		if (needToMoveX) {
			coroutine = StartCoroutine (MoveX ());
			return;
		} else if (needToMoveY) {
			coroutine = StartCoroutine (MoveY ());
			return;
		}

		// After the third sprite, or when the next name yields no sprite, the popup hides instead.
		currentId++;
		Sprite sprite = null;
		if (currentId < 3) {
			sprite = ResourceManager.LoadSprite (item.popupSpriteNames [currentId]);
		}
		if (sprite != null) {
			coroutine = StartCoroutine (CrossfadeSprite (sprite));
		} else {
			Hide ();
		}
	}

	private IEnumerator CrossfadeSprite (Sprite nextSprite) {
		nextPopupImage.color = Color.white.Alpha (0);
		nextPopupImage.sprite = nextSprite;
		nextPopupImage.SetNativeSize ();
		// Setting up the pan for the new sprite also replaces the needToMove flags, so the press
		// after the fade may pan it.
		InitializeMovePosition (nextPopupImage);
		var fadeTime = 0.2f;
		var time = Time.time;
		while (time + fadeTime > Time.time) {
			nextPopupImage.color = Color.white.Alpha ((Time.time - time) / fadeTime);
			yield return null;
		}
		// The overlay's sprite and position are copied into the main image before the overlay is
		// cleared, so the swap is not visible and any pan starts from the prepared edge.
		popupImage.sprite = nextSprite;
		popupImage.SetNativeSize ();
		popupImage.rectTransform.anchoredPosition = nextPopupImage.rectTransform.anchoredPosition;
		nextPopupImage.color = Color.white.Alpha (0);
		coroutine = null;
	}

	private IEnumerator MoveX () {
		// popupMoveX acts as a speed in units per second: at 100, the pan from 160 to -160 takes
		// about 3.2 seconds. The snap after the loop removes the last frame's overshoot.
		while (item.popupMoveX > 0 ? popupImage.rectTransform.anchoredPosition.x > targetMoveX : popupImage.rectTransform.anchoredPosition.x < targetMoveX) {
			yield return null;
			popupImage.rectTransform.anchoredPosition = popupImage.rectTransform.anchoredPosition.Add (-item.popupMoveX * Time.deltaTime, 0);
		}
		popupImage.rectTransform.anchoredPosition = new Vector2 (targetMoveX, popupImage.rectTransform.anchoredPosition.y);
		needToMoveX = false;
		coroutine = null;
	}

	private IEnumerator MoveY () {
		while (item.popupMoveY > 0 ? popupImage.rectTransform.anchoredPosition.y > targetMoveY : popupImage.rectTransform.anchoredPosition.y < targetMoveY) {
			yield return null;
			popupImage.rectTransform.anchoredPosition = popupImage.rectTransform.anchoredPosition.Add (0, -item.popupMoveY * Time.deltaTime);
		}
		popupImage.rectTransform.anchoredPosition = new Vector2 (popupImage.rectTransform.anchoredPosition.x, targetMoveY);
		needToMoveY = false;
		coroutine = null;
	}
}
