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

	// 開くたびにフラグを読み直して項目を作る
	public void ResetPosition () {
		scrollRect.ResetItems (itemPrototype, "replay", "Replay", (item, data) => item.Initialize (data, noFlagSprite));
	}

	public void OnPressItem (ReplayItem item) {
		StateManager.Instance.mode = StateManager.MODE.REPLAY;
		StateManager.Instance.replayScript = item.scriptName;
		SceneManager.LoadScene ("GameMain", true);
	}
}
