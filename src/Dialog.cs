/*
 * Shows a Yes/No question and stops game time while it is open. ShowYN keeps both answers and the
 * current time scale, then fades the window in. Either button puts the kept scale back, fades the
 * window out and runs its answer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Yes/No window of the Manager scene. Time stands still while it is open.
/// </summary>
public class Dialog : MonoBehaviour {
	public static Dialog Current { get; private set; }

	public CanvasGroup canvasGroup;
	public Text messageText;
	private Action onYes;
	private Action onNo;
	private float timeScale;

	void Awake () {
		Current = this;
	}

	public void ShowYN (string message, Action onYes, Action onNo) {
		messageText.text = message;
		this.onYes = onYes;
		this.onNo = onNo;
		// The kept value is what Close puts back, so a scale of 0.5 is 0.5 again after the answer,
		// not 1.
		timeScale = Time.timeScale;
		Time.timeScale = 0;
		StartCoroutine (canvasGroup.Show ());
	}

	public void OnPressYes () {
		Close (onYes);
	}

	public void OnPressNo () {
		Close (onNo);
	}

	void Close (Action action) {
		Time.timeScale = timeScale;
		StartCoroutine (canvasGroup.Hide ());
		if (action != null) {
			action ();
		}
	}
}
