using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads each scene additively and unloads the one it loaded before, so the Manager scene stays.
/// With fade, the screen fades to black first.
/// </summary>
public class SceneManager : MonoBehaviour {
	private static SceneManager instance;

	public CanvasGroup fadeCanvasGroup;
	public float fadeTime = 0.5f;
	private string currentScene;

	void Awake () {
		instance = this;
	}

	public static void LoadScene (string sceneName) {
		LoadScene (sceneName, false);
	}

	public static void LoadScene (string sceneName, bool fade) {
		if (fade) {
			instance.StartCoroutine (instance.FadeAndLoad (sceneName));
		} else {
			instance.Load (sceneName);
		}
	}

	IEnumerator FadeAndLoad (string sceneName) {
		yield return fadeCanvasGroup.Show (fadeTime);
		yield return Load (sceneName);
		yield return fadeCanvasGroup.Hide (fadeTime);
	}

	AsyncOperation Load (string sceneName) {
		// メニューやダイアログで止めた時間を戻す
		Time.timeScale = 1;
		if (currentScene != null) {
			UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync (currentScene);
		}
		currentScene = sceneName;
		return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync (sceneName, LoadSceneMode.Additive);
	}
}
