/*
 * In non-debug builds it first checks the expansion files and stops if either path is missing. It
 * then loads the Manager scene additively while showing each logo in turn. It enters Title only
 * once ResourceManager reports initialized.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class StartupController : MonoBehaviour {

	public CanvasGroup[] fadeLogos;

	IEnumerator Start () {
		//Updateが呼ばれるまで待つ
		yield return null;

		//OBB確認
		if (!Debug.isDebugBuild) {
			var apkPath = GooglePlayDownloader.GetExpansionFilePath();
			if (apkPath == null) {
				AndroidDialog.ShowDialog(false, null, "エラーが発生しました。\nアプリケーションを終了します。", "OK", AndroidDialog.SetQuitFlag);
				yield break;
			}

			var mainPath = GooglePlayDownloader.GetMainOBBPath(apkPath);
			if (mainPath == null) {
				GooglePlayDownloader.FetchOBB();
				yield break;
			}
		}

		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Manager", LoadSceneMode.Additive);

		foreach (var fadeLogo in fadeLogos) {
			// Each logo takes six seconds: a 2s fade in, a 1s hold, a 2s fade out and a 1s gap.
			yield return Utility.Show(fadeLogo, 2f);
			yield return new WaitForSeconds(1f);
			yield return Utility.Hide(fadeLogo, 2f);
			yield return new WaitForSeconds(1f);
		}

		yield return new WaitUntil(() => ResourceManager.IsInitialized);
		
		SceneManager.LoadScene("Title");
		UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Startup");
	}
}
