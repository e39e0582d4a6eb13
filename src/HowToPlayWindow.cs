using UnityEngine;

/// <summary>
/// The how-to-play page: Show opens it, a tap on it closes it.
/// </summary>
public class HowToPlayWindow : MonoBehaviour {
	public CanvasGroup canvasGroup;

	public void Show () {
		StartCoroutine (canvasGroup.Show ());
	}

	public void OnPress () {
		StartCoroutine (canvasGroup.Hide ());
	}
}
