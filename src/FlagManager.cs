/*
 * Keeps three sets: global flags and read marks, which SaveDataManager writes into the global
 * file, and local flags, which go into each save slot. Setting a global flag or a read mark only
 * asks SaveDataManager to write the global file, and that write happens in its next Update. Both
 * flag sets are stored as a count followed by that many ints.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Global flags and already-read marks are kept across plays (global data); local flags belong to
/// one play and go into each save.
/// </summary>
public class FlagManager : MonoBehaviour {
	private static FlagManager instance;

	/// <summary>
	/// Created on first use, with its own GameObject kept across scene loads, unless a FlagManager
	/// has already registered itself in Awake.
	/// </summary>
	public static FlagManager Instance {
		get {
			if (!instance) {
				var gameObject = new GameObject ("FlagManager");
				instance = gameObject.AddComponent<FlagManager> ();
				DontDestroyOnLoad (gameObject);
			}
			return instance;
		}
	}

	void Awake () {
		instance = this;
	}

	private HashSet<int> globalFlags = new HashSet<int> ();
	private HashSet<int> localFlags = new HashSet<int> ();
	private HashSet<string> alreadyRead = new HashSet<string> ();

	public bool GetGlobalFlag (int id) {
		return globalFlags.Contains (id);
	}

	public void SetGlobalFlag (int id) {
		globalFlags.Add (id);
		SaveDataManager.Instance.RequestSaveGlobalData ();
	}

	public bool GetLocalFlag (int id) {
		return localFlags.Contains (id);
	}

	public void SetLocalFlag (int id) {
		localFlags.Add (id);
	}

	// 新しいプレイのローカルフラグ
	public void InitializeLocalData () {
		localFlags.Clear ();
	}

	public bool IsAlreadyRead (string scriptName, int messageId) {
		// A read mark is the script name and the message id joined by a colon: "intro" and 12 give
		// "intro:12".
		return alreadyRead.Contains (scriptName + ":" + messageId);
	}

	public void AddAlreadyRead (string scriptName, int messageId) {
		alreadyRead.Add (scriptName + ":" + messageId);
		SaveDataManager.Instance.RequestSaveGlobalData ();
	}

	/// <summary>
	/// LoadGlobalData reads this same order: global flags, then the read-mark count, then each
	/// mark.
	/// </summary>
	public void SaveGlobalData (BinaryWriter bw) {
		Write (bw, globalFlags);
		bw.Write (alreadyRead.Count);
		foreach (var read in alreadyRead) {
			bw.Write (read);
		}
	}

	public void LoadGlobalData (BinaryReader br) {
		globalFlags = Read (br);
		alreadyRead.Clear ();
		for (int n = br.ReadInt32 (); n > 0; n--) {
			alreadyRead.Add (br.ReadString ());
		}
	}

	public void SaveLocalData (BinaryWriter bw) {
		Write (bw, localFlags);
	}

	public void LoadLocalData (BinaryReader br) {
		// Replaces the whole set, so the flags of the play that was running before are dropped.
		localFlags = Read (br);
	}

	static void Write (BinaryWriter bw, HashSet<int> flags) {
		bw.Write (flags.Count);
		foreach (var flag in flags) {
			bw.Write (flag);
		}
	}

	static HashSet<int> Read (BinaryReader br) {
		var flags = new HashSet<int> ();
		for (int n = br.ReadInt32 (); n > 0; n--) {
			flags.Add (br.ReadInt32 ());
		}
		return flags;
	}
}
