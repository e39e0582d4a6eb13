using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The title's replay list: a ReplayItem for each line of the replay data; an item's press plays its
/// script in replay mode.
/// </summary>
public class ReplayWindow : MonoBehaviour {
	public ScrollRect scrollRect;
	public ReplayItem itemPrototype;
	public Sprite noFlagSprite;

	public void ResetPosition () {
		itemPrototype.gameObject.SetActive (false);
		foreach (var item in scrollRect.content.GetComponentsInChildren<ReplayItem> ()) {
			Destroy (item.gameObject);
		}
		var lines = ResourceManager.LoadExData ("replay");
		for (int i = 0; i < lines.Length; i++) {
			var item = Instantiate (itemPrototype, scrollRect.content);
			item.name = "Replay" + (i + 1);
			item.gameObject.SetActive (true);
			item.Initialize (lines [i].Split (','), noFlagSprite);
		}
		scrollRect.verticalNormalizedPosition = 1;
	}

	public void OnPressItem (ReplayItem item) {
		StateManager.Instance.mode = StateManager.MODE.REPLAY;
		StateManager.Instance.replayScript = item.scriptName;
		SceneManager.LoadScene ("GameMain", true);
	}
}
