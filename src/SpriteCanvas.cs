/*
 * Runs two independent coroutines on its transform and canvas group: one fades in after a scene
 * change, the other zooms. Zoom keeps the target position and scale, so Save writes where a zoom
 * will end even while it is still moving, and Load jumps straight there.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The canvas of the background and sprites: scene transitions fade the new scene in (a mask is
/// drawn as a plain fade), the screen can be zoomed to a point.
/// </summary>
public class SpriteCanvas : MonoBehaviour {
	public CanvasGroup canvasGroup;
	public ShakeObject shakeObject;
	private Coroutine fadeCoroutine;
	private Coroutine zoomCoroutine;
	private Vector2 targetPosition;
	private float targetScale = 1;

	public void ChangeSpriteCanvas (int count) {
		if (fadeCoroutine != null) {
			StopCoroutine (fadeCoroutine);
		}
		// Starts from transparent, so every change fades in from nothing over count ms.
		canvasGroup.alpha = 0;
		fadeCoroutine = StartCoroutine (canvasGroup.Show (count / 1000f, false));
	}

	public void ChangeSpriteCanvasWithMask (string mask, int styleOfMasking, int count) {
		ChangeSpriteCanvas (count);
	}

	// (x, y)を中心に倍率magnification%に拡大する
	public void EnlargeScreen (int x, int y, int magnification, int count) {
		var scale = magnification / 100f;
		// Offsetting by the point times (1 - scale) keeps (x, y) on the same spot: at (100, 50)
		// and 200%, the offset is (-100, -50), and 100 * 2 - 100 = 100.
		Zoom (new Vector2 (x, y) * (1 - scale), scale, count / 1000f);
	}

	public void ResetScreen (int count) {
		Zoom (Vector2.zero, 1, count / 1000f);
	}

	void Zoom (Vector2 position, float scale, float time) {
		if (zoomCoroutine != null) {
			StopCoroutine (zoomCoroutine);
		}
		targetPosition = position;
		targetScale = scale;
		zoomCoroutine = StartCoroutine (ZoomCoroutine (position, scale, time));
	}

	IEnumerator ZoomCoroutine (Vector2 position, float scale, float time) {
		Vector2 fromPosition = transform.localPosition;
		var fromScale = transform.localScale.x;
		return Utility.Tween (time, rate => SetZoom (Vector2.Lerp (fromPosition, position, rate), Mathf.Lerp (fromScale, scale, rate)));
	}

	void SetZoom (Vector2 position, float scale) {
		transform.localPosition = position;
		transform.localScale = new Vector3 (scale, scale, 1);
	}

	// 描画しているもの (背景とスプライト) の名前を持つ、画面の大きさのテクスチャ
	public Texture2D GetScreenShot () {
		// Only a blank texture of fixed size; its name carries the picture content for the save
		// lists.
		var ss = new Texture2D (1280, 720);
		// Images with no sprite or with zero alpha are left out.
		ss.name = string.Join (" + ", GetComponentsInChildren<Image> ().Where (i => i.sprite != null && i.color.a > 0).Select (i => i.sprite.name));
		return ss;
	}

	public void Save (BinaryWriter bw) {
		bw.Write (targetPosition.x);
		bw.Write (targetPosition.y);
		bw.Write (targetScale);
	}

	public void Load (BinaryReader br) {
		// Arguments are read left to right, matching Save's order of x, y, scale. Time 0 sets the
		// saved zoom at once, and alpha 1 skips the fade-in.
		Zoom (new Vector2 (br.ReadSingle (), br.ReadSingle ()), br.ReadSingle (), 0);
		canvasGroup.alpha = 1;
	}
}
