/*
 * Each frame, Update lengthens the shown text at an interval taken from ConfigManager, and calls
 * game.OnCompleteDisplayText once the whole text is out. SetMessage starts a new message and
 * AddMessage lengthens the one being typed. OnPressNext either finishes the typing or tells the
 * caller it may move on.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Types the message out at the configured speed. While typing it is a skippable wait: a press shows
/// the whole text. Read text is drawn in the read colour.
/// </summary>
public class MessageWindow : MonoBehaviour, ISkippableWait {
	public GameMainContoller game;
	public Image windowImage;
	public Text nameText;
	public Text messageText;
	public ShakeObject shakeObject;
	public bool isAuto;

	private MessageData currentMessageData = new MessageData ();
	public MessageData CurrentMessageData { get { return currentMessageData; } }
	private int displayLength;
	private float displayTime;
	private bool isDisplaying;

	void Update () {
		if (!isDisplaying) {
			return;
		}
		// 1文字の表示間隔: 速度1で一度に全て、速度0で0.1秒
		var speed = isAuto ? ConfigManager.Instance.autoModeMessageSpeed : ConfigManager.Instance.messageSpeed;
		// Example: speed 0.5 gives 0.05 s per character, about one every three frames at 60 fps.
		// Speed 1 gives an interval of 0, and the loop below then runs until the whole text is
		// out.
		var interval = (1 - speed) * 0.1f;
		displayTime += Time.deltaTime;
		// Several characters can appear in one frame when the frame took longer than the interval;
		// the leftover time carries over to the next frame.
		while (isDisplaying && displayTime >= interval) {
			displayTime -= interval;
			displayLength++;
			if (displayLength >= currentMessageData.message.Length) {
				CompleteDisplayText ();
			}
		}
		UpdateText ();
	}

	void UpdateText () {
		nameText.text = currentMessageData.name;
		// Min keeps Substring in range after AddMessage or Load has changed the text.
		messageText.text = currentMessageData.message.Substring (0, Mathf.Min (displayLength, currentMessageData.message.Length));
		messageText.color = currentMessageData.alreadyRead ? ConfigManager.Instance.alreadyReadColor : Color.white;
	}

	void CompleteDisplayText () {
		isDisplaying = false;
		displayLength = currentMessageData.message.Length;
		UpdateText ();
		game.OnCompleteDisplayText ();
	}

	// ログとは別のデータを持つ
	public void SetMessage (MessageData messageData) {
		// A copy, so later changes made by AddMessage don't reach the caller's MessageData.
		currentMessageData = new MessageData { name = messageData.name, message = messageData.message, alreadyRead = messageData.alreadyRead };
		displayLength = 0;
		displayTime = 0;
		isDisplaying = true;
		UpdateText ();
	}

	// 今のメッセージに追加する
	public void AddMessage (string message) {
		currentMessageData.message += message;
		// displayLength is kept, so typing goes on from where it stopped into the added text.
		isDisplaying = true;
	}

	public void ClearMessage () {
		currentMessageData = new MessageData ();
		isDisplaying = false;
		displayLength = 0;
		UpdateText ();
	}

	public void ApplyConfigData () {
		windowImage.color = windowImage.color.Alpha (ConfigManager.Instance.textBoxTransparency);
		UpdateText ();
	}

	// 文字を拡大してから元の大きさに戻す (倍率%, ms)
	public void SpringText (int magnification, int count) {
		// Example: 150 and 300 start the text at 1.5 times its size and bring it back to 1 over
		// 0.3 s.
		StartCoroutine (Spring (magnification / 100f, count / 1000f));
	}

	IEnumerator Spring (float magnification, float time) {
		return Utility.Tween (time, rate => {
			var scale = Mathf.Lerp (magnification, 1, rate);
			messageText.transform.localScale = new Vector3 (scale, scale, 1);
		});
	}

	public bool IsSkippableWait () {
		return isDisplaying;
	}

	public bool OnPressNext () {
		if (isDisplaying) {
			CompleteDisplayText ();
			// false: the press was used to finish the text, and the caller should not advance yet.
			return false;
		}
		return true;
	}

	public void Save (BinaryWriter bw) {
		currentMessageData.Save (bw);
	}

	public void Load (BinaryReader br) {
		currentMessageData = new MessageData ();
		currentMessageData.Load (br);
		// 表示し終えたものとして扱い、待機アイコンを出す
		isDisplaying = true;
		displayLength = currentMessageData.message.Length;
		UpdateText ();
	}
}
