/*
 * SetSprite loads the base and decal images, orders the sprite among its siblings by priority and
 * fades it in. MoveSprite and FadeSprite tween position, angle and alpha from their current
 * values. Each new tween stops the one running, and its end values are kept so a save records
 * where the sprite is heading. Load rebuilds the sprite through SetSprite and then tweens to the
 * saved values in 0 ms.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A character sprite. A decal sprite is drawn over its base sprite. Transparency is 0-255 (opaque),
/// angles in degrees, counts in ms.
/// </summary>
public class SpriteObject : MonoBehaviour {
	public Image baseImage;
	public Image decalImage;
	public CanvasGroup canvasGroup;
	public ShakeObject shakeObject;

	public bool IsEnable { get; private set; }
	private string spriteName;
	/// <summary>
	/// originX and originY are the pixel of the image placed at the object's position; priority
	/// sets the drawing order among sibling sprites.
	/// </summary>
	private int originX, originY, priority;
	private Coroutine coroutine;
	// セーブするのは変化の行き着く先
	private Vector3 targetPosition;
	private float targetAngle;
	private int targetTransparency;

	public void SetSprite (Dictionary<string, string> decals, string sprite, int positionX, int positionY, int positionZ, int originPositionX, int originPositionY, int angle, int transparency, int priority, int count) {
		IsEnable = true;
		spriteName = sprite;
		originX = originPositionX;
		originY = originPositionY;
		this.priority = priority;
		SortByPriority ();
		string baseSprite;
		// decals maps a decal sprite name to its base sprite name; a name not in it is a plain
		// sprite drawn alone.
		if (decals.TryGetValue (sprite, out baseSprite)) {
			SetImage (baseImage, baseSprite);
			SetImage (decalImage, sprite);
		} else {
			SetImage (baseImage, sprite);
			SetImage (decalImage, null);
		}
		transform.localPosition = new Vector3 (positionX, positionY, positionZ);
		transform.localEulerAngles = new Vector3 (0, 0, angle);
		canvasGroup.alpha = 0;
		// Position and angle are already set above, so only alpha moves, from 0 to transparency
		// over count ms.
		Tween (transform.localPosition, angle, transparency, 0, count);
	}

	// スプライトの中では優先度の高いものほど手前 (後) に描く
	void SortByPriority () {
		var sprites = transform.parent.GetComponentsInChildren<SpriteObject> ();
		// The sibling slots the sprites already use are handed out again by priority, so other
		// children keep their places. Example: sprites at slots 2, 5 and 7 with priorities 3, 1
		// and 2 end up as priority 1 at 2, priority 2 at 5 and priority 3 at 7. OrderBy is stable,
		// so equal priorities keep their current order.
		var indexes = sprites.Select (s => s.transform.GetSiblingIndex ()).OrderBy (i => i).ToArray ();
		var ordered = sprites.OrderBy (s => s.priority).ToArray ();
		for (int i = 0; i < ordered.Length; i++) {
			ordered [i].transform.SetSiblingIndex (indexes [i]);
		}
	}

	void SetImage (Image image, string sprite) {
		image.sprite = sprite == null ? null : ResourceManager.LoadSprite (sprite);
		image.enabled = image.sprite != null;
		image.SetNativeSize ();
		// Shifting the image by minus the origin puts that pixel of the image at the object's
		// position.
		image.rectTransform.anchoredPosition = new Vector2 (-originX, -originY);
	}

	// styleOfMovements: 0 等速, 1 加速, 2 減速
	public void MoveSprite (int positionX, int positionY, int positionZ, int angle, int transparency, int styleOfMovements, int styleOfRotating, int count) {
		Tween (new Vector3 (positionX, positionY, positionZ), angle, transparency, styleOfMovements, count);
	}

	void Tween (Vector3 position, float angle, int transparency, int style, int count, bool release = false) {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		targetPosition = position;
		targetAngle = angle;
		targetTransparency = transparency;
		// Transparency 255 maps to alpha 1.
		coroutine = StartCoroutine (TweenCoroutine (position, angle, transparency / 255f, style, count / 1000f, release));
	}

	IEnumerator TweenCoroutine (Vector3 position, float angle, float alpha, int style, float time, bool release) {
		var fromPosition = transform.localPosition;
		var fromAngle = transform.localEulerAngles.z;
		var fromAlpha = canvasGroup.alpha;
		yield return Utility.Tween (time, rate => {
			// Ease curves: at rate 0.5, style 1 gives 0.25 and style 2 gives 0.75; any other style
			// is linear.
			rate = style == 1 ? rate * rate : style == 2 ? rate * (2 - rate) : rate;
			transform.localPosition = Vector3.Lerp (fromPosition, position, rate);
			transform.localEulerAngles = new Vector3 (0, 0, Mathf.Lerp (fromAngle, angle, rate));
			canvasGroup.alpha = Mathf.Lerp (fromAlpha, alpha, rate);
		});
		if (release) {
			Release ();
		}
	}

	// フェードアウトしてから解放する
	public void FadeSprite (int count) {
		// Keeps position and angle and fades alpha to 0; release makes the coroutine call Release
		// when the tween ends.
		Tween (transform.localPosition, transform.localEulerAngles.z, 0, 0, count, true);
	}

	public void Release () {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		IsEnable = false;
		spriteName = null;
		canvasGroup.alpha = 0;
		baseImage.sprite = null;
		decalImage.sprite = null;
	}

	public void Save (BinaryWriter bw) {
		bw.Write (spriteName);
		bw.Write (targetPosition.x);
		bw.Write (targetPosition.y);
		bw.Write (targetPosition.z);
		bw.Write (originX);
		bw.Write (originY);
		bw.Write (targetAngle);
		bw.Write (targetTransparency);
		bw.Write (priority);
	}

	public void Load (BinaryReader br, Dictionary<string, string> decals) {
		var sprite = br.ReadString ();
		var position = new Vector3 (br.ReadSingle (), br.ReadSingle (), br.ReadSingle ());
		int x = br.ReadInt32 (), y = br.ReadInt32 ();
		var angle = br.ReadSingle ();
		var transparency = br.ReadInt32 ();
		// Priority is read here, after the other fields, matching the order Save wrote them.
		// SetSprite gets zero position, angle, alpha and count; the 0 ms tween below then sets the
		// saved values.
		SetSprite (decals, sprite, 0, 0, 0, x, y, 0, 0, br.ReadInt32 (), 0);
		Tween (position, angle, transparency, 0, 0);
	}
}
