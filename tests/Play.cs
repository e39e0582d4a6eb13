using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts the game as the program does, with a new save folder unless one is given.
public static class Play
{
	public static string Start(string dataDir = null, string scene = "Startup") {
		EngineHost.Reset();
		EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		dataDir = dataDir ?? Directory.CreateTempSubdirectory("game").FullName;
		Application.persistentDataPath = dataDir;
		Debug.isDebugBuild = true;
		Scenes.Register();
		UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
		EngineHost.Frame();
		return dataDir;
	}

	/// Starts and waits for the title.
	public static string Title(string dataDir = null) {
		dataDir = Start(dataDir);
		Run(14);
		Assert.Contains("Start: \"Start\" [button]", EngineHost.Look());
		return dataDir;
	}

	public static void Run(float seconds) {
		EngineHost.Run(seconds);
		Assert.Empty(EngineHost.errors);
	}

	public static void Tap(string name) {
		Assert.True(EngineHost.Tap(name), "nothing to tap: " + name);
		Run(0.1f);
	}

	public static T Find<T>() where T : UnityEngine.Object {
		return UnityEngine.Object.FindObjectsOfType<T>()[0];
	}
}

public static class Game
{
	/// From the title, Start (answering No to a resume question), then a second of play.
	public static GameMainContoller Start(string dataDir = null) {
		Play.Title(dataDir);
		Play.Tap("Start");
		if (EngineHost.Find("No") != null) Play.Tap("No");
		Play.Run(1);
		return Play.Find<GameMainContoller>();
	}

	/// From the title, Start on a script of the test's own.
	public static GameMainContoller Script(string name, string source) {
		Play.Title();
		File.WriteAllText(Path.Combine(EngineHost.ResourcesPath, "scripts", name + ".txt"), source);
		StateManager.Instance.startScript = name;
		Play.Tap("Start");
		Play.Run(1);
		return Play.Find<GameMainContoller>();
	}

	public static string Message { get { return Play.Find<MessageWindow>().messageText.text; } }

	/// Taps the main window until the message is the text.
	public static void TapUntil(string text) {
		for (int i = 0; i < 40 && Message != text; i++) {
			Play.Tap("MainWindow");
			Play.Run(1);
		}
		Assert.Equal(text, Message);
	}
}
