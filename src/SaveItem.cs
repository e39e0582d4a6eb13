/*
 * One save slot row. UpdateItem fills its texts and screenshot from a slot's data. The press
 * handlers then tint targetGraphic and raise onPress or onLongPress with the slot index. An empty
 * slot in the load window ignores all press input. After a completed press the pressed tint stays
 * until ResetPress clears it, and both UpdateItem and the owning list call ResetPress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utage;

public class SaveItem : MonoBehaviour {

	int slotId;
	SaveData saveData;

	public Text slotIdText;
	public Text dateText;
	public Text sceneNameText;
	public Text nameText;
	public Text messageText;

	public RawImage ssImage;

	[Serializable]
	public class UnitySaveItemPressEvent : UnityEvent<int>
	{
	}

	public UnitySaveItemPressEvent onPress;
	public UnitySaveItemPressEvent onLongPress;

	public Color normalColor;
	public Color pressedColor;
	public float fadeDuration;

	bool isBeginPress;
	bool isPress;
	bool isLongPress;

	public Graphic targetGraphic;

	bool pressInteractable;

	public void UpdateItem(int slotId, SaveData saveData, bool isLoadWindow)
	{
		this.slotId = slotId;
		this.saveData = saveData;

		// Shown one-based and zero-padded: slot 0 displays "001" and slot 99 displays "100".
		slotIdText.text = (slotId + 1).ToString("D3");

		//SaveDataがnullの時に押下できないようにする
		pressInteractable = true;

		if (saveData == null) {
			dateText.text = string.Empty;
			sceneNameText.text = string.Empty;
			nameText.text = string.Empty;
			messageText.text = string.Empty;
			ssImage.enabled = false;

			// Pressing an empty slot stays allowed for saving; only the load window blocks it.
			if (isLoadWindow) {
				pressInteractable = false;
			}
		} else {
			dateText.text = saveData.date.ToString("yyyy/M/d H:mm");
			sceneNameText.text = saveData.sceneName;
			nameText.text = saveData.name;
			messageText.text = saveData.message;
			ssImage.enabled = true;
			ssImage.texture = saveData.ss;
            // Keeps the set width and scales the height by the screenshot's aspect ratio: a width
            // of 200 with a 1280x720 image gives 200x112.5.
            ssImage.rectTransform.sizeDelta = new Vector2(saveData.ss.width, saveData.ss.height) * ssImage.rectTransform.sizeDelta.x / saveData.ss.width;
		}

		ResetPress();
	}

	public void OnBeginPress()
	{
		if (!pressInteractable) return;
		isBeginPress = true;
		targetGraphic.CrossFadeColor(pressedColor, fadeDuration, true, true);
	}

	public void OnPress()
	{
		if (!pressInteractable) return;
        isPress = true;

		if (onPress != null) {
			onPress.Invoke(slotId);
		}
	}

	public void OnLongPress()
	{
		if (!pressInteractable) return;
        isLongPress = true;

		if (onLongPress != null) {
			onLongPress.Invoke(slotId);
		}
	}

	public void OnCancelPress()
	{
		if (!pressInteractable) return;
		// Once a press or long press has fired, the pressed tint is kept so the chosen slot stays
		// highlighted.
		if (!isPress && !isLongPress) {
			targetGraphic.CrossFadeColor(normalColor, fadeDuration, true, true);
		}
	}

	public void ResetPress()
	{
		isBeginPress = false;
		isPress = false;
		isLongPress = false;
		// Zero duration snaps the color back at once.
		targetGraphic.CrossFadeColor(normalColor, 0f, true, true);
	}
}
