/*
 * Keeps a bounded list of message entries and shows it through a recycling InfiniteScroll. Each
 * change resizes the content to itemScale per entry and jumps to the bottom. OnUpdateItem fills or
 * hides each recycled row by its index. Save writes a count followed by each entry, and Load reads
 * them back in that order.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class LogWindow : MonoBehaviour, IInfiniteScrollSetup {
	public InfiniteScroll scroll;
	private ScrollRect scrollRect;
	public RectTransform contentRect;
	private RectTransform _rectTransform;
	public RectTransform rectTransform { get { _rectTransform = _rectTransform ?? transform as RectTransform; return _rectTransform; } }
	private bool isInitialized;
	private int max;
	public int maxLog = 100;
	private List<MessageData> logList = new List<MessageData>();

	// ログに追加
	public void AddLog (MessageData messageData) {
		logList.Add (messageData);
		// With maxLog 100, adding the 101st entry drops the oldest, leaving 100.
		if (logList.Count > maxLog) {
			logList.RemoveAt (0);
		}
		UpdateLogWindow ();
	}

	public void AddLogMessage (string message) {
		// Appends to the newest entry; on an empty log the text is discarded.
		if (logList.Count == 0) {
			return;
		}
		logList [logList.Count - 1].message += message;
		UpdateLogWindow ();
	}

	public void OnPostSetupItems () {
		isInitialized = true;
		scroll.onUpdateItem.AddListener (OnUpdateItem);
		scrollRect = scroll.GetComponentInParent<ScrollRect> ();
		scrollRect.movementType = ScrollRect.MovementType.Elastic;
		UpdateLogWindow ();
	}

	public void UpdateLogWindow () {
		max = logList.Count;
		var size = contentRect.sizeDelta;
		// Example: 30 entries with itemScale 100 give a content height of 3000.
		size.y = scroll.itemScale * max;
		contentRect.sizeDelta = size;
		ResetPosition ();
	}

	public void ResetPosition () {
		// scrollRect is assigned only in OnPostSetupItems, so earlier updates just resize the
		// content. Position 0 is the bottom, where the newest entry sits.
		if (!isInitialized) {
			return;
		}
		scrollRect.verticalNormalizedPosition = 0;
		scroll.ForceUpdate ();
	}

	public void OnUpdateItem (int itemCount, GameObject obj) {
		if (itemCount < 0 || itemCount >= max) {
			// 範囲外のアイテムは非表示にする
			obj.SetActive (false);
		} else {
			obj.SetActive (true);
			var logItem = obj.GetComponentInChildren<LogItem> ();
			logItem.UpdateItem (logList.Count > itemCount ? logList [itemCount] : null);
		}
	}

	// セーブデータへの保存
	public void Save (BinaryWriter bw) {
		bw.Write (logList.Count);
		foreach (var messageData in logList) {
			messageData.Save (bw);
		}
	}

	// セーブデータからロード
	public void Load (BinaryReader br) {
		logList.Clear ();
		var length = br.ReadInt32 ();
		for (int i = 0; i < length; i++) {
			var logData = new MessageData ();
			logData.Load (br);
			logList.Add (logData);
		}
		UpdateLogWindow ();
	}
}
