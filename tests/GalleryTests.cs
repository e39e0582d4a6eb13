/*
 * Checks the gallery and replay screens by tapping named objects, running time forward and
 * matching the text of EngineHost.Look, with global flag 101 unlocking the items used. The first
 * three tests start from ClearedTitle, which gives a title drawn after global flag 100 is set.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class GalleryTests
{
	/// <summary>
	/// The second Play.Title call is given what the first one returned, and it draws the title
	/// again once flag 100 has been set.
	/// </summary>
	static string ClearedTitle() {
		var dir = Play.Title();
		FlagManager.Instance.SetGlobalFlag(100);
		Play.Run(0.1f);
		return Play.Title(dir);
	}

	[Fact]
	public void ALockedItemShowsThePlaceholderAndOpensOnceItsFlagIsSet() {
		ClearedTitle();
		Play.Tap("Gallery");
		// While flag 101 is unset, Gallery3 can't be pressed, shows ui/noflag in place of thumb3,
		// and a tap on it opens no popup.
		var look = EngineHost.Look();
		Assert.Contains("Gallery3: [button, can't press]", look);
		Assert.Contains("Thumbnail: [image ui/noflag]", look);
		Assert.DoesNotContain("thumb3", look);
		Play.Tap("Gallery3");
		Assert.DoesNotContain("PopupImage", EngineHost.Look());

		FlagManager.Instance.SetGlobalFlag(101);
		Play.Tap("Close");
		Play.Tap("Gallery");
		Assert.Contains("Gallery3: [button]", EngineHost.Look());
		Play.Tap("Gallery3");
		Assert.Contains("PopupImage: [image gallery/cg3]", EngineHost.Look());
	}

	[Fact]
	public void ThePopupStepsThroughImagesPansAWideOneAndClosesAfterTheLast() {
		ClearedTitle();
		Play.Tap("Gallery");
		Play.Tap("Gallery1");
		foreach (var image in new[] { "cg1a", "cg1b", "cg1c" }) {
			Play.Run(0.3f);
			Assert.Contains("PopupImage: [image gallery/" + image + "]", EngineHost.Look());
			Play.Tap("PopupImage");
		}
		Play.Run(0.3f);
		Assert.DoesNotContain("PopupImage", EngineHost.Look());

		// cg2 opens at x 640. A tap starts a pan that is in the 200s after one second, and a
		// second tap during the pan does not close the popup. Once the pan has ended at -640, a
		// tap closes it.
		Play.Tap("Gallery2");
		Assert.Contains("PopupImage: [image gallery/cg2 at 640 0]", EngineHost.Look());
		Play.Tap("PopupImage");
		Play.Run(1);
		Assert.Matches(@"cg2 at 2\d\d 0", EngineHost.Look());
		Play.Tap("PopupImage");
		Assert.Contains("PopupImage: [image gallery/cg2 at ", EngineHost.Look());
		Play.Run(3);
		Assert.Contains("cg2 at -640 0", EngineHost.Look());
		Play.Tap("PopupImage");
		Play.Run(0.3f);
		Assert.DoesNotContain("PopupImage", EngineHost.Look());
	}

	[Fact]
	public void AReplayPlaysItsScriptWithoutSavesAndReturnsToTheTitle() {
		var dir = ClearedTitle();
		Play.Tap("Replay");
		Assert.Contains("Replay1: [button, can't press]", EngineHost.Look());
		FlagManager.Instance.SetGlobalFlag(101);
		Play.Tap("Close");
		Play.Tap("Replay");
		Play.Tap("Replay1");
		Play.Run(2);
		Assert.Equal(StateManager.MODE.REPLAY, StateManager.Instance.mode);
		Assert.Equal("やあ、二人とも。", Game.Message);
		// Replay mode greys out QuickSave, QuickLoad and the menu's Save at alpha 0.50.
		var look = EngineHost.Look();
		Assert.Contains("QuickSave: \"QuickSave\" alpha 0.50 [button, can't press]", look);
		Assert.Contains("QuickLoad: \"QuickLoad\" alpha 0.50 [button, can't press]", look);
		Play.Tap("Menu");
		Assert.Contains("Save: \"Save\" alpha 0.50 [button, can't press]", EngineHost.Look());
		Play.Tap("Close");
		// A tap past the last line ends the replay: the title returns, the mode goes back to
		// DEFAULT and slot -1 stays empty.
		Game.TapUntil("また会えたね。");
		Play.Tap("MainWindow");
		Play.Run(3);
		Assert.Contains("Start: \"Start\" [button]", EngineHost.Look());
		Assert.Equal(StateManager.MODE.DEFAULT, StateManager.Instance.mode);
		Assert.Null(SaveDataManager.Instance.GetSaveData(-1));
	}

	[Fact]
	public void AChoiceInAReplayLeavesTheSuspendDataAlone() {
		Play.Title();
		// The replay script is written to disk first and then started directly in REPLAY mode, and
		// reaching its choice must not create slot -1.
		File.WriteAllText(Path.Combine(EngineHost.ResourcesPath, "scripts", "replaychoice.txt"), "SetSelectItem \"A\", *a\nShowSelect\n*a\nSetMessage \"\", \"a\"\n");
		StateManager.Instance.mode = StateManager.MODE.REPLAY;
		StateManager.Instance.replayScript = "replaychoice";
		SceneManager.LoadScene("GameMain", true);
		Play.Run(1);
		Assert.NotNull(EngineHost.Find("A"));
		Assert.Null(SaveDataManager.Instance.GetSaveData(-1));
	}
}
