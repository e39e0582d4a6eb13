/*
 * SetSelectItem collects the choice texts; ShowSelect then fills one button per item and passes a
 * pressed button's index to the callback. ClearSelect hides the window at once and drops the
 * items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The choices: a button for each item, labelled with its text.
/// </summary>
public class SelectWindow : MonoBehaviour {
	public CanvasGroup canvasGroup;
	public Button[] buttons;
	private List<string> items = new List<string> ();
	private Action<int> onSelect;
	private Coroutine coroutine;

	public bool IsSelectWait { get; private set; }

	void Awake () {
		for (int i = 0; i < buttons.Length; i++) {
			// Copied on each pass so each listener keeps its own index instead of sharing the loop
			// variable.
			int id = i;
			buttons [i].onClick.AddListener (() => OnPressItem (id));
		}
		ClearSelect ();
	}

	// 選択肢を追加し、そのIDを返す
	public int SetSelectItem (string text) {
		items.Add (text);
		return items.Count - 1;
	}

	public void ShowSelect (Action<int> onSelect) {
		this.onSelect = onSelect;
		IsSelectWait = true;
		for (int i = 0; i < buttons.Length; i++) {
			// Choices beyond the number of buttons get no button.
			buttons [i].gameObject.SetActive (i < items.Count);
			if (i < items.Count) {
				buttons [i].GetComponentInChildren<Text> ().text = items [i];
			}
		}
		coroutine = StartCoroutine (canvasGroup.Show ());
	}

	void OnPressItem (int id) {
		// Presses count only between ShowSelect and ClearSelect.
		if (IsSelectWait) {
			onSelect (id);
		}
	}

	public void ClearSelect () {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		items.Clear ();
		IsSelectWait = false;
		canvasGroup.alpha = 0;
		canvasGroup.blocksRaycasts = false;
	}

	public void Save (BinaryWriter bw) {
		bw.Write (IsSelectWait);
		bw.Write (string.Join ("\n", items));
	}

	public void Load (BinaryReader br) {
		// Restores the flag and the items but not the buttons or the alpha; ShowSelect has to be
		// called again to display them.
		ClearSelect ();
		IsSelectWait = br.ReadBoolean ();
		var text = br.ReadString ();
		if (text.Length > 0) {
			items.AddRange (text.Split ('\n'));
		}
	}
}
