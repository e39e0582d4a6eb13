/*
 * Loads an animation's frames by probing numbered sprite names until one is missing, then loops
 * them on its Image from a coroutine. Initialize always clears the previous animation first, and
 * ClearObject stops the loop and hides the image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the frames name_0, name_1, ... in a loop, each shown for count ms.
/// </summary>
public class AnimationObject : MonoBehaviour {
	public Image image;

	public bool IsEnable { get; private set; }
	private Coroutine coroutine;

	public void Initialize (string animationName, int positionX, int positionY, int positionZ, int angle, bool invert, int count) {
		ClearObject ();
		var frames = new List<Sprite> ();
		// The frames are looked up as animationName_0, _1 and so on, and the loop stops at the
		// first name for which LoadSprite returns null. If there is no _0 sprite, the object stays
		// cleared and disabled.
		for (Sprite sprite; (sprite = ResourceManager.LoadSprite (animationName + "_" + frames.Count)) != null;) {
			frames.Add (sprite);
		}
		if (frames.Count == 0) {
			return;
		}
		IsEnable = true;
		image.enabled = true;
		transform.localPosition = new Vector3 (positionX, positionY, positionZ);
		transform.localEulerAngles = new Vector3 (0, 0, angle);
		transform.localScale = new Vector3 (invert ? -1 : 1, 1, 1);
		// Count is in milliseconds and is raised to at least 1, so a count of 100 shows each frame
		// for 0.1 s and 0 gives 0.001 s.
		coroutine = StartCoroutine (Play (frames, Mathf.Max (count, 1) / 1000f));
	}

	IEnumerator Play (List<Sprite> frames, float interval) {
		for (int i = 0; ; i = (i + 1) % frames.Count) {
			image.sprite = frames [i];
			image.SetNativeSize ();
			yield return new WaitForSeconds (interval);
		}
	}

	public void ClearObject () {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		IsEnable = false;
		image.enabled = false;
	}
}
