/*
 * Shows the scene background using two images. A new sprite goes on nextImage and fades in over
 * the current one. It is then copied into image, and nextImage is cleared before any scroll tween
 * runs. Update wraps a looping image inside its sprite's size. All draw and fade calls first stop
 * the running coroutine and any loop. Save and Load record the name, position and loop speed so a
 * background can be restored without replaying its transition.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The background: the new one fades in over the old one (counts in ms), can loop-scroll or move
/// from one position to another. The mask of the masked forms is drawn as a plain fade.
/// </summary>
public class Background : MonoBehaviour {
	public Image image;
	public Image nextImage;
	public ShakeObject shakeObject;
	private string bgName = string.Empty;
	private Vector2 loopSpeed;
	private Vector2 targetPosition;
	private Coroutine coroutine;

	void Update () {
		if (image.sprite == null || (loopSpeed.x == 0 && loopSpeed.y == 0)) {
			return;
		}
		// Mathf.Repeat wraps the position into the range 0 to the sprite size. With a 1280-wide
		// sprite, 1300 becomes 20 and -10 becomes 1270.
		var p = image.rectTransform.anchoredPosition + loopSpeed * Time.deltaTime;
		var size = image.sprite.rect.size;
		image.rectTransform.anchoredPosition = new Vector2 (Mathf.Repeat (p.x, size.x), Mathf.Repeat (p.y, size.y));
	}

	public void DrawBG (string bg, int count) {
		DrawBGWithScroll (bg, 0, 0, 0, 0, count, 0);
	}

	public void DrawBGWithMask (string bg, string mask, int styleOfMasking, int count) {
		DrawBG (bg, count);
	}

	public void DrawBGWithLoop (string bg, int speedX, int speedY, int count) {
		DrawBG (bg, count);
		// This must come after DrawBG, because DrawBG reaches Stop, which resets loopSpeed to
		// zero.
		loopSpeed = new Vector2 (speedX, speedY);
	}

	public void DrawBGWithScroll (string bg, int initialX, int initialY, int targetX, int targetY, int fadeCount, int scrollCount) {
		Stop ();
		bgName = bg;
		targetPosition = new Vector2 (targetX, targetY);
		coroutine = StartCoroutine (Draw (ResourceManager.LoadSprite (bg), new Vector2 (initialX, initialY), targetPosition, fadeCount / 1000f, scrollCount / 1000f));
	}

	IEnumerator Draw (Sprite sprite, Vector2 from, Vector2 to, float fadeTime, float scrollTime) {
		nextImage.sprite = sprite;
		nextImage.SetNativeSize ();
		nextImage.rectTransform.anchoredPosition = from;
		nextImage.color = Color.white.Alpha (0);
		yield return nextImage.FadeAlpha (1, fadeTime);
		// The sprite moves onto image only after nextImage is fully visible, and SetImage then
		// hides nextImage. With equal from and to, as DrawBG passes, the scroll tween leaves the
		// position unchanged.
		SetImage (sprite, from);
		yield return Utility.Tween (scrollTime, rate => image.rectTransform.anchoredPosition = Vector2.Lerp (from, to, rate));
	}

	void SetImage (Sprite sprite, Vector2 position) {
		image.sprite = sprite;
		image.SetNativeSize ();
		image.color = Color.white.Alpha (sprite == null ? 0 : 1);
		image.rectTransform.anchoredPosition = position;
		nextImage.color = Color.white.Alpha (0);
	}

	void Stop () {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		loopSpeed = Vector2.zero;
	}

	public void FadeBG (int count) {
		FadeBGWithMask (null, 0, count);
	}

	public void FadeBGWithMask (string mask, int styleOfMasking, int count) {
		Stop ();
		// The mask and style arguments are not read. The fade only takes image alpha to 0 and then
		// drops its sprite, and the empty name makes Save record no background.
		bgName = string.Empty;
		nextImage.color = Color.white.Alpha (0);
		coroutine = StartCoroutine (Fade (count / 1000f));
	}

	IEnumerator Fade (float time) {
		yield return image.FadeAlpha (0, time);
		image.sprite = null;
	}

	public void Release () {
		Stop ();
		bgName = string.Empty;
		SetImage (null, Vector2.zero);
	}

	public void Save (BinaryWriter bw) {
		bw.Write (bgName);
		// ループは今の位置、スクロールは行き着く先
		var position = loopSpeed.x == 0 && loopSpeed.y == 0 ? targetPosition : image.rectTransform.anchoredPosition;
		bw.Write (position.x);
		bw.Write (position.y);
		bw.Write (loopSpeed.x);
		bw.Write (loopSpeed.y);
	}

	public void Load (BinaryReader br) {
		Stop ();
		bgName = br.ReadString ();
		// The loaded position is also stored as targetPosition, so a later Save without a loop
		// writes the same position back.
		SetImage (ResourceManager.LoadSprite (bgName), targetPosition = new Vector2 (br.ReadSingle (), br.ReadSingle ()));
		loopSpeed = new Vector2 (br.ReadSingle (), br.ReadSingle ());
	}
}
