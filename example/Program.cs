// The host's start: what Unity does for the game. Sets the Resources and save folders, registers the
// scenes, loads "Startup" and runs frames between the player's typed commands:
//   look | tap X | hold X | drag X DX | scroll X DY | slide X V | wait S | quit
// The save folder is GAME_DATA_DIR, by default the folder "savedata" beside the program.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main() {
		EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(AppContext.BaseDirectory, "savedata");
		Scenes.Register();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Startup");
		EngineHost.Frame();
		Console.WriteLine("Started. Commands: look, tap X, hold X, drag X DX, scroll X DY, slide X V, wait S, quit");
		string line;
		while (!EngineHost.quit && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0) continue;
			if (Console.IsInputRedirected) Console.WriteLine("> " + line);
			if (!Command(line)) break;
			EngineHost.Run(0.1f);
		}
		// 書き込み待ちのグローバルデータを保存する
		EngineHost.Frame();
	}

	static bool Command(string line) {
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
		int last = rest.LastIndexOf(' ');
		string target = last < 0 ? rest : rest.Substring(0, last).Trim();
		float number;
		bool hasNumber = float.TryParse(last < 0 ? rest : rest.Substring(last + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		switch (verb) {
		case "look": Console.Write(EngineHost.Look()); break;
		case "tap": EngineHost.Tap(rest); break;
		case "hold": EngineHost.Hold(rest); break;
		case "drag" when hasNumber && last > 0: EngineHost.Drag(target, number); break;
		case "scroll" when hasNumber && last > 0: EngineHost.Drag(target, 0, number); break;
		case "slide" when hasNumber && last > 0: EngineHost.Slide(target, number); break;
		case "wait" when hasNumber: EngineHost.Run(number); break;
		case "quit": return false;
		default: Console.WriteLine("Commands: look, tap X, hold X, drag X DX, scroll X DY, slide X V, wait S, quit"); break;
		}
		return true;
	}
}
