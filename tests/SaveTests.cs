/*
 * Drives the running game through its save, load, quick save and resume paths. Results are read
 * from the screen text that EngineHost.Look returns and from the save and state managers. Tests
 * that restart pass the folder from Play.Title back in, so saves made before the restart are still
 * there afterwards. Slot labels map to save indexes one lower, so "001" is index 0 and "100" is
 * index 99.
 */
using UnityEngine;
using Xunit;

public class SaveTests
{
	/// <summary>
	/// Opens the save list with two leftward drags that pass through the log screen, saves to the
	/// named slot, then drags back the same way so the main window is in front again.
	/// </summary>
	static void SaveToSlot(string slot) {
		EngineHost.Drag("MainWindow", -300);
		EngineHost.Drag("LOG", -300);
		Play.Tap(slot);
		EngineHost.Drag("SAVE", 300);
		EngineHost.Drag("LOG", 300);
		Play.Run(0.5f);
	}

	[Fact]
	public void SaveThenLoadFromTheTitleBringsBackThatMoment() {
		var dir = Play.Title();
		Game.Start(dir);
		Game.TapUntil("おはよう！\n今日はいい天気だね…どこかへ出かけようか。");
		SaveToSlot("001");
		Game.TapUntil("ねえ、どっちに行く？");
		Play.Tap("Menu");
		Play.Tap("Title");
		Play.Tap("Yes");
		Play.Run(2);

		// The load list must show the slot's screenshot. Loading it must bring back that message,
		// background, music and log, but nothing said after the save.
		Play.Tap("Load");
		Assert.Contains("Screenshot: [image bg/room + chara/yuki]", EngineHost.Look());
		Play.Tap("001");
		Play.Run(2);
		Assert.Equal("おはよう！\n今日はいい天気だね…どこかへ出かけようか。", Game.Message);
		var look = EngineHost.Look();
		Assert.Contains("BG: [image bg/room]", look);
		Assert.Contains("sound BGMIntro0: sound/daily_intro", look);
		EngineHost.Drag("MainWindow", -300);
		look = EngineHost.Look();
		Assert.Contains("Header: \"LOG\"", look);
		Assert.True(look.IndexOf("朝。") < look.IndexOf("どこかへ出かけようか"));
		Assert.DoesNotContain("ねえ", look);
	}

	[Fact]
	public void LongPressDeletesASlotAfterYesAndKeepsItAfterNo() {
		Game.Start();
		SaveToSlot("001");
		EngineHost.Drag("MainWindow", 300);
		EngineHost.Drag("CONFIG", 300);
		Assert.Contains("Header: \"LOAD\"", EngineHost.Look());
		// A long press asks first: No must leave index 0 filled, and Yes must clear it along with
		// its screenshot.
		EngineHost.Hold("001");
		Play.Tap("No");
		Assert.NotNull(SaveDataManager.Instance.GetSaveData(0));
		EngineHost.Hold("001");
		Play.Tap("Yes");
		Assert.Null(SaveDataManager.Instance.GetSaveData(0));
		Assert.DoesNotContain("Screenshot", EngineHost.Look());
	}

	[Fact]
	public void QuickSaveThenQuickLoad() {
		Game.Start();
		Game.TapUntil("おはよう！\n今日はいい天気だね…");
		Play.Tap("QuickSave");
		Assert.Contains("クイックセーブしました", EngineHost.Look());
		Game.TapUntil("ねえ、どっちに行く？");
		// Holding quick save is expected only to show its description, so the message stays
		// unchanged.
		EngineHost.Hold("QuickSave");
		Assert.Contains("QuickSaveDescription: ", EngineHost.Look());
		Assert.Equal("ねえ、どっちに行く？", Game.Message);
		Play.Tap("QuickLoad");
		Play.Run(1);
		Assert.Equal("おはよう！\n今日はいい天気だね…", Game.Message);
		Assert.DoesNotContain("Decal", EngineHost.Look());
		Game.TapUntil("おはよう！\n今日はいい天気だね…どこかへ出かけようか。");
		EngineHost.Drag("MainWindow", -300);
		var look = EngineHost.Look();
		Assert.Contains("Header: \"LOG\"", look);
		// Quick load must not log a second copy of text that was logged before the quick save.
		Assert.Single(look.Split('\n'), line => line.Contains("今日はいい天気だね…どこかへ出かけようか。"));
	}

	[Fact]
	public void StartWithSuspendDataAsksAndYesResumes() {
		var dir = Play.Title();
		Game.Start(dir);
		Game.TapUntil("おはよう！\n今日はいい天気だね…");
		Play.Title(dir);
		Play.Tap("Start");
		Assert.Contains("中断データがあります。", EngineHost.Look());
		Play.Tap("Yes");
		Play.Run(1);
		Assert.Equal("おはよう！\n今日はいい天気だね…", Game.Message);
		var look = EngineHost.Look();
		Assert.Contains("Base: [image chara/yuki]", look);
		Assert.DoesNotContain("Sprite1: [alpha", look);
		Assert.Contains("WaitIcon: \"▼\"", look);

		Game.TapUntil("ねえ、どっちに行く？");
		Play.Tap("MainWindow");
		Play.Title(dir);
		Play.Tap("Start");
		Play.Tap("Yes");
		Play.Run(1);
		Play.Tap("公園");
		Play.Run(2);
		Assert.Equal("やあ、二人とも。", Game.Message);
	}

	[Fact]
	public void AnEmptySlotCannotBePressedInTheLoadWindow() {
		Play.Title();
		Play.Tap("Load");
		Play.Tap("002");
		Play.Run(1);
		Assert.Contains("Start", EngineHost.Look());
		Assert.Equal(StateManager.MODE.DEFAULT, StateManager.Instance.mode);
	}

	[Fact]
	public void SaveInSlot100ReachedByScrollingAndTheLoadListOpensThere() {
		var dir = Play.Title();
		Game.Start(dir);
		EngineHost.Drag("MainWindow", -300);
		EngineHost.Drag("LOG", -300);
		// A long vertical drag scrolls the save list until slot 100 can be tapped. After the
		// restart the load list must open there, with neither 001 nor 101 in view.
		EngineHost.Drag("001", 0, 20000);
		Play.Tap("100");
		Play.Title(dir);
		Play.Tap("Load");
		var look = EngineHost.Look();
		Assert.Contains("SlotId: \"100\"", look);
		Assert.DoesNotContain("\"001\"", look);
		Assert.DoesNotContain("\"101\"", look);
		EngineHost.Drag("100", 0, -20000);
		Assert.Contains("SlotId: \"001\"", EngineHost.Look());
		EngineHost.Drag("001", 0, 20000);
		EngineHost.Hold("100");
		Play.Tap("Yes");
		Assert.Null(SaveDataManager.Instance.GetSaveData(99));
	}
}
