/*
 * Extension helpers for the UI and message text. Show, Hide, FadeAlpha and Tween only build
 * coroutines, so nothing moves until the caller runs them with StartCoroutine. ResetItems rebuilds
 * a ScrollRect's list from a data file. SetKinsoku repeatedly lays the text out with a
 * TextGenerator and inserts line breaks. ApplyRules loads its replacement table once and keeps it
 * in a static field for every later call.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class Utility {
	// 行頭禁則文字: 行の先頭に来てはいけない文字
	const string kinsokuChars = "。、，．・：；？！ー－～…‥）」』】〕〉》｝］ぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ々,.:;?!)]}";

	/// <summary>
	/// Filled on the first ApplyRules call. Each line must contain a comma; only the first two
	/// fields are used.
	/// </summary>
	static string[][] rules;

	// CanvasGroupを表示する (タイムスケールに依らない)
	public static IEnumerator Show (this CanvasGroup canvasGroup, float time = 0.2f, bool ignoreTimeScale = true, Action onComplete = null) {
		// Taps are accepted as soon as the fade starts, not when it ends.
		canvasGroup.blocksRaycasts = true;
		canvasGroup.interactable = true;
		return Fade (canvasGroup, 1, time, ignoreTimeScale, onComplete);
	}

	// CanvasGroupを非表示にする。非表示の間はタップを受け付けない
	public static IEnumerator Hide (this CanvasGroup canvasGroup, float time = 0.2f, bool ignoreTimeScale = true, Action onComplete = null) {
		// Taps are blocked at once, while the group is still visibly fading out.
		canvasGroup.blocksRaycasts = false;
		canvasGroup.interactable = false;
		return Fade (canvasGroup, 0, time, ignoreTimeScale, onComplete);
	}

	static IEnumerator Fade (CanvasGroup canvasGroup, float to, float time, bool ignoreTimeScale, Action onComplete) {
		float from = canvasGroup.alpha;
		// The fade starts from the current alpha, so an interrupted fade carries on from where it
		// stopped. With a time of 0 or less the loop is skipped, and the target alpha and
		// onComplete come on the first step.
		for (float t = 0; t < time; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) {
			canvasGroup.alpha = Mathf.Lerp (from, to, t / time);
			yield return null;
		}
		canvasGroup.alpha = to;
		if (onComplete != null) {
			onComplete ();
		}
	}

	// time秒かけて、毎フレーム進み具合(0-1)をapplyに渡す。最後は1
	public static IEnumerator Tween (float time, Action<float> apply) {
		// This uses scaled time, so it stalls while timeScale is 0. At 30 fps, time 0.2 passes
		// about 0, 0.17 … 0.83 and then 1.
		for (float t = 0; t < time; t += Time.deltaTime) {
			apply (t / time);
			yield return null;
		}
		apply (1);
	}

	// Graphicの透明度を変化させる (秒)
	public static IEnumerator FadeAlpha (this Graphic graphic, float to, float time) {
		float from = graphic.color.a;
		// from is read when FadeAlpha is called, not when the coroutine first runs, because this
		// method is not itself an iterator.
		return Tween (time, rate => graphic.color = graphic.color.Alpha (Mathf.Lerp (from, to, rate)));
	}

	// データの各行から項目を作り直す。項目の名前は name と行番号
	public static void ResetItems<T> (this ScrollRect scrollRect, T itemPrototype, string dataName, string name, Action<T, string[]> initialize) where T : Component {
		itemPrototype.gameObject.SetActive (false);
		// The prototype was deactivated just above, so this search for active children skips it
		// and it survives.
		foreach (var item in scrollRect.content.GetComponentsInChildren<T> ()) {
			UnityEngine.Object.Destroy (item.gameObject);
		}
		var lines = ResourceManager.LoadExData (dataName);
		for (int i = 0; i < lines.Length; i++) {
			var item = UnityEngine.Object.Instantiate (itemPrototype, scrollRect.content);
			// Names are 1-based: name "Item" gives Item1, Item2 and so on.
			item.name = name + (i + 1);
			item.gameObject.SetActive (true);
			initialize (item, lines [i].Split (','));
		}
		scrollRect.verticalNormalizedPosition = 1;
	}

	// 禁則処理: 行頭に禁則文字が来る場合、前の文字から改行する
	public static string SetKinsoku (string text, TextGenerationSettings settings) {
		var generator = new TextGenerator ();
		// Each pass inserts at most one break and lays the text out again, and the number of
		// passes is capped at the text length.
		for (int n = 0; n < text.Length; n++) {
			generator.Populate (text, settings);
			// Finds the first line that starts with a banned character and does not follow an
			// explicit newline.
			var line = generator.lines.Find (l => l.startCharIdx > 1 && l.startCharIdx < text.Length
				&& text [l.startCharIdx - 1] != '\n' && kinsokuChars.IndexOf (text [l.startCharIdx]) >= 0);
			// When nothing matches, Find returns a default line whose startCharIdx is 0.
			if (line.startCharIdx == 0) {
				break;
			}
			// 前の文字も禁則文字なら、さらに前から改行する
			int position = line.startCharIdx - 1;
			// Example: for "ABCDE。" wrapped before "。", position is on "E", so the result is
			// "ABCD\nE。".
			while (position > 1 && kinsokuChars.IndexOf (text [position]) >= 0) {
				position--;
			}
			text = text.Insert (position, "\n");
		}
		return text;
	}

	public static bool IsNullOrWhiteSpace (string value) {
		return string.IsNullOrWhiteSpace (value);
	}

	public static Color Alpha (this Color color, float alpha) {
		color.a = alpha;
		return color;
	}

	public static Vector2 Add (this Vector2 vector, float x, float y) {
		return new Vector2 (vector.x + x, vector.y + y);
	}

	// rulesデータ (置き換え前, 置き換え後) をメッセージに適用する
	public static string ApplyRules (this string text) {
		if (rules == null) {
			rules = Array.ConvertAll (ResourceManager.LoadExData ("rules"), line => line.Split (','));
		}
		// Rules run in file order, so a later rule also sees the text produced by earlier ones.
		foreach (var rule in rules) {
			text = text.Replace (rule [0].Trim (), rule [1].Trim ());
		}
		return text;
	}
}
