/*
 * Fades a canvas group in and out. Play stops the coroutine it started before, so Pop, Show and
 * Hide never run against each other on the same alpha.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A balloon over the quick-save button.
/// </summary>
public class QuickSaveBalloon : MonoBehaviour {
	public CanvasGroup canvasGroup;
	public float popTime = 1.5f;
	private Coroutine coroutine;

	// 少しの間表示して隠す
	public void Pop () {
		Play (Popping ());
	}

	IEnumerator Popping () {
		yield return canvasGroup.Show ();
		// A realtime wait, so the balloon still hides while Time.timeScale is 0.
		yield return new WaitForSecondsRealtime (popTime);
		yield return canvasGroup.Hide ();
	}

	public void Show () {
		Play (canvasGroup.Show ());
	}

	public void Hide () {
		Play (canvasGroup.Hide ());
	}

	void Play (IEnumerator routine) {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		coroutine = StartCoroutine (routine);
	}
}
