/*
 * Renders one log entry. Awake captures the message box's text settings with wrapping on and
 * vertical overflow allowed, and Utility.SetKinsoku lays the message out with them. A null entry
 * blanks both texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogItem : MonoBehaviour {
	public Text nameText;
	public Text messageText;
	private TextGenerationSettings tgs;
	private RenderTexture renderTexture;

	private void Awake () {
		tgs = messageText.GetGenerationSettings (messageText.rectTransform.rect.size);
		tgs.horizontalOverflow = HorizontalWrapMode.Wrap;
		tgs.verticalOverflow = VerticalWrapMode.Overflow;
	}

	public void UpdateItem (MessageData messageData) {
		if (messageData == null) {
			nameText.text = string.Empty;
			messageText.text = string.Empty;
		} else {
			nameText.text = messageData.name;
			messageText.text = Utility.SetKinsoku (messageData.message, tgs);
		}
	}
}
