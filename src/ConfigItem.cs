/*
 * Binds one settings control, chosen by its id string, to a ConfigManager value. Initialize copies
 * the stored value into the slider, and for the three volume ids also into the mute toggle. The
 * change handlers write edits back and request a global save. Values are stored as fractions of
 * the slider's maximum: a stored 0.5 on a slider with maxValue 10 shows as 5, and dragging to 8
 * stores 0.8.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConfigItem : MonoBehaviour {
	private bool isInitialized;
	public string id;
	public Slider slider;
	public Image sliderHandle;
	public Toggle toggle;
	/// <summary>
	/// Setting slider.value and toggle.isOn raises their change callbacks, so Initialize runs while
	/// isInitialized is still false and the flag is raised a frame later. The callbacks fired by
	/// this startup load therefore neither write the same values back nor request a save.
	/// </summary>
	private IEnumerator Start () {
		yield return null;
		Initialize ();
		yield return null;
		isInitialized = true;
	}

	/// <summary>
	/// An id matching no case leaves the controls untouched. When ConfigWindow calls this after a
	/// reset, isInitialized is already true, so the callbacks it raises also write the values back
	/// and request saves.
	/// </summary>
	public void Initialize () {
		switch (id) {
		case "message_speed":
			slider.value = ConfigManager.Instance.messageSpeed * slider.maxValue;
			break;
		case "auto_message_speed":
			slider.value = ConfigManager.Instance.autoModeMessageSpeed * slider.maxValue;
			break;
		case "auto_forwarding_speed":
			slider.value = ConfigManager.Instance.autoModeTextForwardingSpeed * slider.maxValue;
			break;
		case "already_color_r":
			slider.value = ConfigManager.Instance.alreadyReadColorR * slider.maxValue;
			break;
		case "already_color_g":
			slider.value = ConfigManager.Instance.alreadyReadColorG * slider.maxValue;
			break;
		case "already_color_b":
			slider.value = ConfigManager.Instance.alreadyReadColorB * slider.maxValue;
			break;
		case "message_window_a":
			slider.value = ConfigManager.Instance.textBoxTransparency * slider.maxValue;
			break;
		case "master_volume":
			slider.value = ConfigManager.Instance.GetMasterVolumeRaw () * slider.maxValue;
			toggle.isOn = ConfigManager.Instance.GetMasterVolumeMute ();
			break;
		case "bgm_volume":
			slider.value = ConfigManager.Instance.GetBGMVolumeRaw () * slider.maxValue;
			toggle.isOn = ConfigManager.Instance.GetBGMVolumeMute ();
			break;
		case "se_volume":
			slider.value = ConfigManager.Instance.GetSEVolumeRaw () * slider.maxValue;
			toggle.isOn = ConfigManager.Instance.GetSEVolumeMute ();
			break;
		}
	}

	/// <summary>
	/// Reads slider.value rather than the parameter. Ids with no case return before the save
	/// request.
	/// </summary>
	public void OnChangeSliderValue (float value) {
		if (!isInitialized) {
			return;
		}
		switch (id) {
		case "message_speed":
			ConfigManager.Instance.messageSpeed = slider.value / slider.maxValue;
			break;
		case "auto_message_speed":
			ConfigManager.Instance.autoModeMessageSpeed = slider.value / slider.maxValue;
			break;
		case "auto_forwarding_speed":
			ConfigManager.Instance.autoModeTextForwardingSpeed = slider.value / slider.maxValue;
			break;
		case "already_color_r":
			ConfigManager.Instance.alreadyReadColorR = slider.value / slider.maxValue;
			break;
		case "already_color_g":
			ConfigManager.Instance.alreadyReadColorG = slider.value / slider.maxValue;
			break;
		case "already_color_b":
			ConfigManager.Instance.alreadyReadColorB = slider.value / slider.maxValue;
			break;
		case "message_window_a":
			ConfigManager.Instance.textBoxTransparency = slider.value / slider.maxValue;
			break;
		case "master_volume":
			ConfigManager.Instance.SetMasterVolume (slider.value / slider.maxValue);
			break;
		case "bgm_volume":
			ConfigManager.Instance.SetBGMVolume (slider.value / slider.maxValue);
			break;
		case "se_volume":
			ConfigManager.Instance.SetSEVolume (slider.value / slider.maxValue);
			break;
		default:
			return;
		}
		SaveDataManager.Instance.RequestSaveGlobalData ();
	}

	public void OnChangeToggleValue (bool value) {
		if (!isInitialized) {
			return;
		}
		switch (id) {
		case "master_volume":
			ConfigManager.Instance.SetMasterVolumeMute (toggle.isOn);
			break;
		case "bgm_volume":
			ConfigManager.Instance.SetBGMVolumeMute (toggle.isOn);
			break;
		case "se_volume":
			ConfigManager.Instance.SetSEVolumeMute (toggle.isOn);
			break;
		default:
			return;
		}
		// Muting (value true) greys the handle and locks the slider; unmuting restores a white
		// handle and an editable slider.
		if (sliderHandle != null) {
			sliderHandle.color = value ? Color.gray.Alpha (0.3f) : Color.white;
		}
		slider.interactable = !value;
		ActiveToggleSlider.Reset ();
		SaveDataManager.Instance.RequestSaveGlobalData ();
	}
}
