/*
 * Each Pvm is built with Resolve, which turns a command name into an id: 0 to 8 for the names in
 * commandNames, then 9 onward for the game methods. When a script runs a command,
 * executeExternalFunction handles the first nine ids itself and sends the rest to CallGameMethod,
 * which calls the overload whose parameter types match the arguments. Scripts form a stack:
 * CallScript pushes one, and a script that ends is popped so its caller resumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using pvm;

/// <summary>
/// Runs the scenario scripts (Resources/scripts). A command is one of the commands below or a
/// public method of GameMainContoller below its "=====ScriptController=====" marker.
/// </summary>
public class ScriptController : MonoBehaviour, PVMExternalFunction {
	public GameMainContoller game;
	public WaitController waitController;

	static readonly string[] commandNames = { "PlaySE", "StopSE", "FadeOutSE", "SetSelectItem", "Goto", "CallScript", "SetGlobalFlag", "SetLocalFlag", "IfLocalFlag" };
	/// <summary>
	/// Shared by all instances, filled once, and kept in GameMainContoller's declaration order.
	/// </summary>
	static MethodInfo[] gameMethods;

	// 呼び出し中のスクリプト (最後が実行中)
	private List<Pvm> scripts = new List<Pvm> ();
	/// <summary>
	/// The jump label for each choice, indexed by the same choice ids that SelectWindow returns.
	/// </summary>
	private List<string> selectLabels = new List<string> ();
	private bool isScriptChanged;

	void Awake () {
		if (gameMethods == null) {
			// メソッドは宣言順に並ぶので、SetMessage以降がスクリプトの命令
			gameMethods = typeof (GameMainContoller).GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
				.SkipWhile (m => m.Name != "SetMessage").ToArray ();
		}
	}

	int Resolve (string name) {
		int id = Array.IndexOf (commandNames, name);
		if (id >= 0) {
			return id;
		}
		if (!gameMethods.Any (m => m.Name == name)) {
			throw new InvalidDataException ("unknown command " + name);
		}
		// Example: SetMessage, the first game method, gets 9. FindIndex returns the first match,
		// so every overload of a name shares one id.
		return commandNames.Length + Array.FindIndex (gameMethods, m => m.Name == name);
	}

	Pvm LoadScript (string scriptName) {
		return new Pvm (scriptName, Resources.Load<TextAsset> ("scripts/" + scriptName).text, Resolve);
	}

	public void LoadScriptData (string scriptName) {
		scripts.Clear ();
		scripts.Add (LoadScript (scriptName));
	}

	/// <summary>
	/// Runs commands until one leaves the game waiting: 0, 1 when the script file changed, 2 at the
	/// end of the first script.
	/// </summary>
	public int Process () {
		while (!waitController.IsEnableProcess) {
			// Step returning false means the script has ended; popping it resumes its caller,
			// which counts as a script change.
			if (!scripts [scripts.Count - 1].Step (this)) {
				scripts.RemoveAt (scripts.Count - 1);
				if (scripts.Count == 0) {
					return 2;
				}
				isScriptChanged = true;
			}
			// Returns after a push or a pop so that GameMainContoller can react through
			// OnScriptChange before the next command runs.
			if (isScriptChanged) {
				isScriptChanged = false;
				game.OnScriptChange ();
				return 1;
			}
			// 時間待ちはGameMainのループで待つ
			if (waitController.IsForceWait () || waitController.IsSkippableWait ()) {
				return 0;
			}
		}
		return 0;
	}

	public void executeExternalFunction (Pvm vm, int id) {
		var args = vm.Arguments;
		switch (id) {
		case 0:
			SoundManager.Instance.PlaySE ((int)args [0], (string)args [1], (int)args [2], (int)args [3]);
			break;
		case 1:
			SoundManager.Instance.StopSE ((int)args [0]);
			break;
		case 2:
			SoundManager.Instance.FadeOutSE ((int)args [0], (int)args [1]);
			break;
		case 3:
			// 選択肢が消されていれば、そのラベルも消す
			int itemId = game.SetSelectItem ((string)args [0]);
			// Example: with labels [a, b], a returned id of 0 means the choices were cleared, so
			// both labels go and the new label is added at index 0.
			selectLabels.RemoveRange (itemId, selectLabels.Count - itemId);
			selectLabels.Add ((string)args [1]);
			break;
		case 4:
			vm.Jump ((string)args [0]);
			break;
		case 5:
			scripts.Add (LoadScript ((string)args [0]));
			isScriptChanged = true;
			break;
		case 6:
			FlagManager.Instance.SetGlobalFlag ((int)args [0]);
			break;
		case 7:
			FlagManager.Instance.SetLocalFlag ((int)args [0]);
			break;
		case 8:
			if (FlagManager.Instance.GetLocalFlag ((int)args [0])) {
				vm.Jump ((string)args [1]);
			}
			break;
		default:
			// Gathers every overload with the name behind this id, so CallGameMethod can pick one
			// by argument types.
			CallGameMethod (vm, gameMethods.Where (m => m.Name == gameMethods [id - commandNames.Length].Name));
			break;
		}
	}

	// 引数の型が合うメソッドを呼ぶ。scriptName, messageIdはスクリプト名と行番号で埋める
	void CallGameMethod (Pvm vm, IEnumerable<MethodInfo> methods) {
		foreach (var method in methods) {
			var parameters = method.GetParameters ();
			var args = vm.Arguments.ToList ();
			// A method that takes two more parameters than were given, the first extra one named
			// scriptName, gets the script name and line number appended.
			if (parameters.Length == args.Count + 2 && parameters [args.Count].Name == "scriptName") {
				args.Add (vm.Name);
				args.Add (vm.LineNumber);
			}
			// Types must match exactly, with no conversion, so an int argument never matches a
			// long or float parameter.
			if (parameters.Length == args.Count && parameters.Select ((p, i) => p.ParameterType == args [i].GetType ()).All (ok => ok)) {
				method.Invoke (game, args.ToArray ());
				return;
			}
		}
		throw new InvalidDataException (vm.Name + " line " + vm.LineNumber + ": wrong arguments");
	}

	public string GetCurrentSceneName () {
		return scripts [scripts.Count - 1].Name;
	}

	// 実行中のスクリプトを最後まで飛ばす (ムービースクリプトのスキップ)
	public void SkipScript () {
		scripts [scripts.Count - 1].End ();
		waitController.Clear ();
	}

	public void OnPressSelectItem (int id) {
		var label = selectLabels [id];
		selectLabels.Clear ();
		scripts [scripts.Count - 1].Jump (label);
	}

	public void Save (BinaryWriter bw) {
		bw.Write (scripts.Count);
		foreach (var script in scripts) {
			script.Save (bw);
		}
		// Joined with newlines; an empty list writes an empty string, which Load turns back into
		// an empty list rather than one empty label.
		bw.Write (string.Join ("\n", selectLabels));
	}

	public void Load (BinaryReader br) {
		scripts.Clear ();
		for (int n = br.ReadInt32 (); n > 0; n--) {
			// Each entry starts with a script name; the script is loaded fresh from Resources
			// before its saved state is read.
			var script = LoadScript (br.ReadString ());
			script.Load (br);
			scripts.Add (script);
		}
		var labels = br.ReadString ();
		selectLabels = labels.Length == 0 ? new List<string> () : labels.Split ('\n').ToList ();
	}
}
