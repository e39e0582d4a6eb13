/*
 * Runs the settings window. It gathers the ConfigItems present when Start runs. Its reset button
 * restores ConfigManager and then reloads each gathered item, so the controls show the restored
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigWindow : MonoBehaviour {
	public ScrollRect scrollRect;
	public Image alreadyReadColor;
	private RectTransform _rectTransform;
	public RectTransform rectTransform { get { _rectTransform = _rectTransform ?? transform as RectTransform; return _rectTransform; } }
	private ConfigItem[] configItems;

	private void Start () {
		configItems = FindObjectsOfType<ConfigItem> ();
	}

	public void OnChangeAlreadyReadColor () {
		ConfigManager.Instance.UpdateAlreadyReadColor ();
		alreadyReadColor.color = ConfigManager.Instance.alreadyReadColor;
	}

	public void ResetPosition () {
		// A normalized position of 1 is the top of the scroll content.
		scrollRect.verticalNormalizedPosition = 1.0f;
		ActiveToggleSlider.Reset ();
	}

	public void OnPressInitialize () {
		ConfigManager.Instance.Initialize ();
		foreach (var configItem in configItems) {
			configItem.Initialize ();
		}
	}
}
