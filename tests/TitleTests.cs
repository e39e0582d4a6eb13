/*
 * Checks startup, the title screen, config persistence, sound volumes and two text helpers. Most
 * tests start the game through Play and read results from EngineHost.Look, while a few call
 * managers or helpers directly. Restarts reuse the same folder, so stored settings and flags carry
 * over.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests
{
	[Fact]
	public void StartupShowsTheLogosThenWaitsForResourcesBeforeTheTitle() {
		ResourceManager resources = null;
		Play.Start();
		// Registered after Play.Start, so the Manager scene loads with its ResourceManager
		// disabled. The title must stay hidden for twenty seconds, then appear within a second
		// once the manager is enabled again.
		EngineHost.RegisterScene("Manager", () => { Scenes.Manager(); resources = Play.Find<ResourceManager>(); resources.enabled = false; });
		Play.Run(1.5f);
		Assert.Contains("Logo1: [alpha", EngineHost.Look());
		Play.Run(20);
		Assert.DoesNotContain("Start", EngineHost.Look());
		resources.enabled = true;
		Play.Run(1);
		Assert.Contains("Start: \"Start\" [button]", EngineHost.Look());
		Assert.DoesNotContain("Logo", EngineHost.Look());
	}

	[Fact]
	public void ReleaseBuildWithoutExpansionFileAsksForTheDownloadAndStops() {
		var output = new StringWriter();
		var console = Console.Out;
		// Output is captured to find the download message. isDebugBuild is cleared after
		// Play.Start because Start sets it to true.
		Console.SetOut(output);
		Play.Start();
		Debug.isDebugBuild = false;
		Play.Run(20);
		Console.SetOut(console);
		Assert.Contains("download", output.ToString());
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<SoundManager>());
		Assert.DoesNotContain("Start", EngineHost.Look());
	}

	[Fact]
	public void TitleHidesClearOnlyButtonsUntilClearedAndPlaysTitleBgm() {
		var dir = Play.Title();
		var look = EngineHost.Look();
		Assert.DoesNotContain("Gallery", look);
		Assert.Contains("sound BGMIntro0: sound/title_intro volume 0.80", look);
		// Once global flag 100 is set, a restart with the same folder must show the Gallery
		// button.
		FlagManager.Instance.SetGlobalFlag(100);
		Play.Run(0.1f);
		Play.Title(dir);
		Assert.Contains("Gallery: \"Gallery\" [button]", EngineHost.Look());
	}

	[Fact]
	public void ConfigChangesSurviveARestartAndInitializeRestoresDefaults() {
		var dir = Play.Title();
		Play.Tap("Config");
		// The first slide must leave the stored BGM value at 0.8. After a tap on the slider, a
		// slide to 3 of 10 gives 0.3.
		Assert.True(EngineHost.Slide("bgm_volume", 3));
		Assert.Equal(0.8f, ConfigManager.Instance.GetBGMVolumeRaw());
		Play.Tap("bgm_volume");
		EngineHost.Slide("bgm_volume", 3);
		Play.Tap("se_volume_mute");
		Play.Run(0.1f);
		Assert.Equal(0.3f, ConfigManager.Instance.GetBGMVolumeRaw(), 3);
		Assert.Equal(0f, ConfigManager.Instance.GetSEVolume());

		Play.Title(dir);
		Play.Tap("Config");
		var look = EngineHost.Look();
		Assert.Contains("bgm_volume: [slider 3 of 10]", look);
		Assert.Contains("se_volume_mute: [toggle on]", look);
		Assert.Equal(0.3f, ConfigManager.Instance.GetBGMVolumeRaw(), 3);

		// Initialize must put back BGM at 8 of 10, SE unmuted, message speed at 5 of 10 and SE
		// volume at 0.8.
		Play.Tap("Initialize");
		look = EngineHost.Look();
		Assert.Contains("bgm_volume: [slider 8 of 10]", look);
		Assert.Contains("se_volume_mute: [toggle off]", look);
		Assert.Contains("message_speed: [slider 5 of 10]", look);
		Assert.Equal(0.8f, ConfigManager.Instance.GetSEVolume(), 3);
	}

	[Fact]
	public void HowToPlayOpensAndATapClosesIt() {
		Play.Title();
		Play.Tap("How to play");
		Assert.Contains("[image ui/howtoplay]", EngineHost.Look());
		Play.Tap("HowToPlayImage");
		Play.Run(0.3f);
		Assert.DoesNotContain("howtoplay", EngineHost.Look());
	}

	[Fact]
	public void BgmPlaysTheIntroThenTheLoopFromItsEndFadingIn() {
		Play.Title();
		SoundManager.Instance.PlayBGM(1, "title", 64, 1000);
		Play.Run(0.5f);
		// The intro must fade in, sitting near 0.1 at half a second and at 0.40 by 1.8 seconds.
		// The loop then replaces it at the same volume by 2.1 seconds.
		Assert.Matches(@"sound BGMIntro1: sound/title_intro volume 0\.1\d", EngineHost.Look());
		Play.Run(1.3f);
		Assert.Contains("sound BGMIntro1: sound/title_intro volume 0.40", EngineHost.Look());
		Assert.DoesNotContain("BGM1:", EngineHost.Look());
		Play.Run(0.3f);
		Assert.Contains("sound BGM1: sound/title_loop volume 0.40", EngineHost.Look());
		Assert.DoesNotContain("BGMIntro1", EngineHost.Look());
	}

	[Fact]
	public void VolumeRulesReachTheSources() {
		Play.Title();
		SoundManager.Instance.PlaySE(2, "title_loop", 64, 64);
		var config = ConfigManager.Instance;
		config.SetMasterVolume(0.5f);
		config.SetBGMVolume(0.5f);
		// With master and BGM each at 0.5, the title BGM plays at 0.25. Muting BGM silences only
		// that track, while muting master silences the sound effect too.
		Assert.Contains("BGMIntro0: sound/title_intro volume 0.25", EngineHost.Look());
		Assert.Contains("SE2: sound/title_loop volume 0.20", EngineHost.Look());
		config.SetBGMVolumeMute(true);
		Assert.Contains("BGMIntro0: sound/title_intro volume 0.00", EngineHost.Look());
		Assert.Contains("SE2: sound/title_loop volume 0.20", EngineHost.Look());
		config.SetBGMVolumeMute(false);
		config.SetMasterVolumeMute(true);
		Assert.Contains("BGMIntro0: sound/title_intro volume 0.00", EngineHost.Look());
		Assert.Contains("SE2: sound/title_loop volume 0.00", EngineHost.Look());
	}

	[Fact]
	public void KinsokuKeepsClosingMarksOffTheStartOfALine() {
		// Under these settings a closing mark may not start a line, so the character before it
		// moves down with it. Two marks together still pull down one character, and text with no
		// marks stays unchanged.
		var settings = new Text { fontSize = 10 }.GetGenerationSettings(new Vector2(50, 100));
		Assert.Equal("あいうえ\nお。", Utility.SetKinsoku("あいうえお。", settings));
		Assert.Equal("あいう\nえ」。", Utility.SetKinsoku("あいうえ」。", settings));
		Assert.Equal("あいうえおかき", Utility.SetKinsoku("あいうえおかき", settings));
	}

	[Fact]
	public void RulesDataIsAppliedToMessages() {
		// With the game started, ApplyRules must turn three dots into … and two hyphens into ――.
		Play.Start();
		Assert.Equal("待って…――", "待って...--".ApplyRules());
	}
}
