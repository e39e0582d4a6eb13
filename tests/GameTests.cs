/*
 * Checks the game scene, its script interpreter and its wait and sound handling. Most tests start
 * the scene with Game.Start or Game.Script, drive it by tapping named objects and running time
 * forward, and assert on Game.Message or the text of EngineHost.Look. Others call script commands
 * on the returned game directly and read transforms. The Pvm test runs the interpreter alone
 * against a Recorder.
 */
using System.IO;
using System.Linq;
using System.Text;
using pvm;
using UnityEngine;
using Xunit;

public class GameTests
{
	[Fact]
	public void ScenarioTypesTextAndATapCompletesThenGoesOn() {
		Game.Start();
		// At messageSpeed 0, half a second of typing shows fewer than 8 characters.
		ConfigManager.Instance.messageSpeed = 0;
		Game.TapUntil("朝。カーテンの隙間から光が差し込んでいる。");
		Play.Tap("MainWindow");
		Play.Run(0.5f);
		Assert.StartsWith("おは", Game.Message);
		Assert.True(Game.Message.Length < 8);
		Assert.DoesNotContain("WaitIcon", EngineHost.Look());
		// A tap while the text is typing shows the rest up to the pause along with the wait icon.
		// The next tap appends the following part instead of clearing the message.
		Play.Tap("MainWindow");
		Assert.Equal("おはよう！\n今日はいい天気だね…", Game.Message);
		Assert.Contains("WaitIcon", EngineHost.Look());
		Play.Tap("MainWindow");
		Play.Run(3);
		Assert.Equal("おはよう！\n今日はいい天気だね…どこかへ出かけようか。", Game.Message);
		Assert.Contains("Base: [image chara/yuki]", EngineHost.Look());
		Assert.Contains("sound BGM0: sound/daily_loop", EngineHost.Look());
	}

	[Fact]
	public void SetWaitHoldsTheCommandsAfterIt() {
		Play.Title();
		Play.Tap("Start");
		Play.Run(0.1f);
		Assert.Equal("", Game.Message);
		Play.Run(0.5f);
		Assert.StartsWith("朝", Game.Message);
	}

	[Fact]
	public void ClearSelectItemDropsItsLabelAndAChoicePressedWhileItFadesInStaysGone() {
		Game.Script("clearselect", "SetWait 1500, false\nSetSelectItem \"A\", *a\nClearSelectItem\nSetSelectItem \"B\", *b\nShowSelect\n"
			+ "*a\nSetMessage \"\", \"a\"\n*b\nSetMessage \"\", \"b\"\n");
		while (EngineHost.Find("B") == null) EngineHost.Frame();
		Play.Tap("B");
		Play.Run(0.5f);
		Assert.Equal("b", Game.Message);
		Assert.DoesNotContain("Choice1", EngineHost.Look());
	}

	[Fact]
	public void AShakeAddsToAMoveAndEndsAtItsBase() {
		var game = Game.Start();
		game.DrawSprite(1, "chara/yuki", 0, 0, 0, 0, 0, 0, 255, 0, 0);
		game.StartShakingOfSprite(1, 200, 10, 0, 0, 0);
		game.MoveSprite(1, 200, 0, 0, 0, 255, 0, 0, 300);
		Play.Run(0.5f);
		game.TerminateShakingOfSprite(1, 400);
		Play.Run(0.1f);
		game.StartShakingOfSprite(1, 200, 10, 0, 0, 0);
		game.TerminateShakingOfSprite(1, 0);
		// The move goes to the sprite's own transform and the shake to its shakeObject child. So
		// after both shakes end, the sprite sits at the move's 200 and the child is back at 0,
		// even for a shake ended with 0.
		var sprite = game.spriteObjects[0];
		Assert.Equal(200, sprite.transform.localPosition.x);
		Assert.Equal(0, sprite.shakeObject.transform.localPosition.x);
	}

	[Fact]
	public void ReadTextIsMarkedAndSkipStopsAtUnreadTextAfterTheChoice() {
		var dir = Play.Title();
		Game.Start(dir);
		Game.TapUntil("ねえ、どっちに行く？");
		Play.Tap("MainWindow");
		Play.Tap("公園");
		Play.Run(2);
		Assert.Equal("やあ、二人とも。", Game.Message);

		var game = Game.Start(dir);
		// Text already read is drawn in colour 0.60 0.80 1.00. Skip runs through it to the choice
		// and stays on, and choosing the unread branch turns skip off and drops that colour.
		Assert.Contains("colour 0.60 0.80 1.00", EngineHost.Look());
		Play.Tap("Skip");
		Play.Run(3);
		Assert.Contains("Choice2: \"商店街\" [button]", EngineHost.Look());
		Assert.True(game.skipToggle.isOn);
		Play.Tap("商店街");
		Play.Run(3);
		Assert.Equal("商店街はにぎやかだ。", Game.Message);
		Assert.False(game.skipToggle.isOn);
		Assert.DoesNotContain("colour 0.60", EngineHost.Look());
	}

	[Fact]
	public void AutoPlaysToTheEndWhichSetsTheClearFlagAndReturnsToTheTitle() {
		var game = Game.Start();
		ConfigManager.Instance.messageSpeed = ConfigManager.Instance.autoModeMessageSpeed = 1;
		Play.Tap("Auto");
		Play.Run(20);
		Play.Tap("公園");
		// The loop waits at most 60 seconds for the movie scene, which shows a MovieScriptWindow
		// button and no QuickSave. A tap there returns to main before flag 100 is set.
		for (int i = 0; i < 60 && game.scriptController.GetCurrentSceneName() != "movie"; i++) Play.Run(1);
		Assert.Contains("MovieScriptWindow: [button]", EngineHost.Look());
		Assert.DoesNotContain("QuickSave", EngineHost.Look());
		Play.Tap("MovieScriptWindow");
		Play.Run(2);
		Assert.Equal("main", game.scriptController.GetCurrentSceneName());
		Assert.False(FlagManager.Instance.GetGlobalFlag(100));
		Play.Tap("Auto");
		Play.Run(30);
		Assert.True(FlagManager.Instance.GetGlobalFlag(100));
		Assert.Contains("Gallery: \"Gallery\" [button]", EngineHost.Look());
		Assert.Null(SaveDataManager.Instance.GetSaveData(-1));
	}

	[Fact]
	public void LongPressPausesAndATapResumes() {
		Game.Start();
		EngineHost.Hold("MainWindow");
		Play.Run(1);
		Assert.Equal(0, Time.timeScale);
		Assert.DoesNotContain("Menu", EngineHost.Look());
		var message = Game.Message;
		Play.Tap("MainWindow");
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(message, Game.Message);
	}

	class Recorder : PVMExternalFunction
	{
		public StringBuilder calls = new StringBuilder();
		/// <summary>
		/// Logs each call as its id, its arguments joined by |, and its line number. Id 1 also
		/// jumps to the label given as its first argument.
		/// </summary>
		public void executeExternalFunction(Pvm vm, int id) {
			calls.Append(id + ":" + string.Join("|", vm.Arguments) + "@" + vm.LineNumber + ";");
			if (id == 1) vm.Jump((string)vm.Arguments[0]);
		}
	}

	[Fact]
	public void PvmReadsArgumentsAndJumpsToLabels() {
		// Lines count from 1, including the comment and the blank line. The quoted comma stays in
		// its string, true reads as a bool and labels pass as text. B's jump to *end skips A -3,
		// so the log holds three calls.
		var source = "; comment\nA 12, \"a, b\", true, *x\n\nB *end\nA -3\n*end\nA \"\"\n";
		var vm = new Pvm("test", source, name => name == "A" ? 0 : 1);
		var recorder = new Recorder();
		while (vm.Step(recorder)) { }
		Assert.Equal("0:12|a, b|True|*x@2;1:*end@4;0:@7;", recorder.calls.ToString());
		// An unclosed quote fails when the Pvm is built, while a jump to an unknown label fails
		// only when it is called.
		Assert.Throws<InvalidDataException>(() => new Pvm("bad", "A \"open", n => 0));
		Assert.Throws<InvalidDataException>(() => vm.Jump("*none"));
	}

	[Fact]
	public void WaitsForceSkippableAndSe() {
		Play.Title();
		var wait = new GameObject().AddComponent<WaitController>();
		wait.SetForceWait(1);
		wait.SetSkippableWait(1);
		wait.OnPressNext();
		Assert.True(wait.IsForceWait());
		Assert.False(wait.IsSkippableWait());
		Play.Run(1.1f);
		Assert.False(wait.IsForceWait());
		SoundManager.Instance.PlaySE(3, "door", 128, 64);
		wait.SetSePlayingWait(3);
		// IsEnableProcess is true right after the SE wait is set on channel 3, and false once 0.6
		// seconds have run.
		Assert.True(wait.IsEnableProcess);
		Play.Run(0.6f);
		Assert.False(wait.IsEnableProcess);
	}

	[Fact]
	public void SaveAndLoadRestoreTheStage() {
		var game = Game.Start();
		// Saved in the same step: what the running changes end in is kept.
		game.DrawBGWithScroll("bg/park", 0, 0, -100, 0, 500, 500);
		game.DrawSprite(1, "chara/ken", 0, 0, 0, 0, 0, 0, 255, 1, 0);
		game.DrawSprite(5, "chara/yuki_angry", 100, 0, 0, 0, 0, 0, 128, 0, 500);
		game.DrawFilm(0, 0, 255, 128, 500);
		game.EnlargeScreen(0, 0, 200, 500);
		game.SetSelectItem("A");
		game.ShowSelect();
		var stream = new MemoryStream();
		game.Save(new BinaryWriter(stream));

		game = Game.Start();
		game.Load(new BinaryReader(new MemoryStream(stream.ToArray())));
		Play.Run(0.5f);
		var restored = EngineHost.Look();
		// Each part is the end state of a change that was still running when saved: the scroll at
		// -100, and alpha 128 shown as 0.50 (128/255 is 0.502). EnlargeScreen's 200 ends as scale
		// 2, and id 5's sprite is listed before id 1's.
		foreach (var part in new[] { "BG: [image bg/park at -100 0]", "Sprite2: [alpha 0.50]", "Decal: [image chara/yuki_angry]", "Film: [colour 0.00 0.00 1.00 alpha 0.50]", "Choice1: \"A\"" })
			Assert.Contains(part, restored);
		Assert.Equal(2, game.spriteCanvas.transform.localScale.x);
		Assert.True(restored.IndexOf("chara/yuki_angry") < restored.IndexOf("chara/ken"));
	}

	[Fact]
	public void SoundsAskedForAgainOnABusyChannelStillPlay() {
		Game.Script("sounds", "PlayBGM 1, \"theme\", 128, 0\nPlayBGM 1, \"theme\", 128, 0\nPlaySE 2, \"none\", 128, 64\nPlaySE 2, \"theme\", 128, 64\n"
			+ "FadeOutSE 2, 2000\nPlaySE 2, \"theme\", 128, 64\nSetWait 1500, false\nChangeVolumeOfBGM 1, 64, 0\nSetMessage \"\", \"a\"\n");
		// The repeated BGM and the SE played again after "none" and after a fade-out both play at
		// volume 128, shown as 0.80. The later change to 64 shows as 0.40.
		Assert.Contains("sound BGM1: sound/theme volume 0.80", EngineHost.Look());
		Assert.Contains("sound SE2: sound/theme volume 0.80", EngineHost.Look());
		Play.Run(1);
		Assert.Contains("sound BGM1: sound/theme volume 0.40", EngineHost.Look());
	}

	[Fact]
	public void AnAnimationIdKeepsItsOwnSlot() {
		var game = Game.Start();
		game.DrawAnimation(1, "anim/sparkle", 0, 0, 0, 0, false, 100);
		game.DrawAnimation(2, "anim/sparkle", 0, 0, 0, 0, false, 100);
		game.DrawAnimation(3, "anim/sparkle", 0, 0, 0, 0, false, 100);
		game.DeleteAnimation(3);
		game.DeleteAnimation(1);
		game.DrawAnimation(4, "anim/sparkle", 100, 0, 0, 0, false, 100);
		game.DrawAnimation(1, "anim/sparkle", -100, 0, 0, 0, false, 100);
		// After ids 1 and 3 are deleted, id 4 is drawn at x 100 and then id 1 at x -100, and slot
		// 0 ends up holding the one at x 100.
		Assert.Equal(100, game.animationObjects[0].transform.localPosition.x);
	}
}
