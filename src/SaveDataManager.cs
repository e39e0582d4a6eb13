/*
 * Keeps a header cache for each slot and the last slot saved into. A slot file holds a header
 * (date, scene, speaker, message, screenshot size and name), then local flags, sound state and
 * game state, each written by its owner and read back in the same order. Global data is written at
 * most once per frame: RequestSaveGlobalData only sets a flag, and the next Update writes the
 * file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Save slots 0-99, -1 for the suspend data and -2 for the quick save, each a file in
/// persistentDataPath; global data (config, global flags, read marks, last slot) in one more file.
/// </summary>
public class SaveDataManager : MonoBehaviour {
	private static SaveDataManager instance;

	public static SaveDataManager Instance {
		get {
			if (!instance) {
				var gameObject = new GameObject ("SaveDataManager");
				instance = gameObject.AddComponent<SaveDataManager> ();
				DontDestroyOnLoad (gameObject);
			}
			return instance;
		}
	}

	/// <summary>
	/// A slot whose file is missing is cached as null, so GetSaveData returns null for it until the
	/// slot is saved.
	/// </summary>
	private Dictionary<int, SaveData> saveDataCache = new Dictionary<int, SaveData> ();
	private int lastSaveId;
	private bool isRequestedSaveGlobalData;

	void Awake () {
		instance = this;
		// グローバルデータはタイトルの表示前に読み込む
		var path = GetPath ("global");
		if (File.Exists (path)) {
			using (var br = new BinaryReader (File.OpenRead (path))) {
				ConfigManager.Instance.Load (br);
				FlagManager.Instance.LoadGlobalData (br);
				lastSaveId = br.ReadInt32 ();
			}
		}
	}

	// グローバルデータの書き込みは1フレームに1回まで
	void Update () {
		if (!isRequestedSaveGlobalData) {
			return;
		}
		isRequestedSaveGlobalData = false;
		// Creates the folder if it is absent, because File.Create does not.
		Directory.CreateDirectory (Application.persistentDataPath);
		using (var bw = new BinaryWriter (File.Create (GetPath ("global")))) {
			ConfigManager.Instance.Save (bw);
			FlagManager.Instance.SaveGlobalData (bw);
			bw.Write (lastSaveId);
		}
	}

	public void RequestSaveGlobalData () {
		isRequestedSaveGlobalData = true;
	}

	string GetPath (object id) {
		// Example: 3 gives "save_3.dat", -2 gives "save_-2.dat" and "global" gives
		// "save_global.dat".
		return Path.Combine (Application.persistentDataPath, "save_" + id + ".dat");
	}

	public SaveData GetSaveData (int slotId) {
		SaveData saveData;
		if (!saveDataCache.TryGetValue (slotId, out saveData)) {
			if (File.Exists (GetPath (slotId))) {
				using (var br = new BinaryReader (File.OpenRead (GetPath (slotId)))) {
					saveData = ReadHeader (br);
				}
			}
			saveDataCache [slotId] = saveData;
		}
		return saveData;
	}

	public int GetLastSaveID () {
		return lastSaveId;
	}

	public void SaveLocalData (int slotId, GameMainContoller game) {
		var saveData = game.CreateSaveData (slotId >= 0);
		Directory.CreateDirectory (Application.persistentDataPath);
		using (var bw = new BinaryWriter (File.Create (GetPath (slotId)))) {
			bw.Write (saveData.date.ToBinary ());
			bw.Write (saveData.sceneName);
			bw.Write (saveData.name ?? string.Empty);
			bw.Write (saveData.message);
			bw.Write (saveData.ss != null);
			if (saveData.ss != null) {
				bw.Write (saveData.ss.width);
				bw.Write (saveData.ss.height);
				// Only the screenshot's size and name are written, not its pixels; ReadHeader
				// makes a blank texture of that size with that name.
				bw.Write (saveData.ss.name);
			}
			FlagManager.Instance.SaveLocalData (bw);
			SoundManager.Instance.Save (bw);
			game.Save (bw);
		}
		saveDataCache [slotId] = saveData;
		// Suspend and quick saves leave lastSaveId alone and don't trigger a global write.
		if (slotId >= 0) {
			lastSaveId = slotId;
			RequestSaveGlobalData ();
		}
	}

	public void LoadLocalData (int slotId, GameMainContoller game) {
		// 読み込み中に同じスロットへ書き込むことがあるので、先に全部読む
		using (var br = new BinaryReader (new MemoryStream (File.ReadAllBytes (GetPath (slotId))))) {
			// Read only to move past the header to the local data.
			ReadHeader (br);
			FlagManager.Instance.LoadLocalData (br);
			SoundManager.Instance.Load (br);
			game.Load (br);
		}
	}

	public void DeleteLocalData (int slotId) {
		File.Delete (GetPath (slotId));
		// Drops the cached header so the next GetSaveData looks at the disk again.
		saveDataCache.Remove (slotId);
	}

	SaveData ReadHeader (BinaryReader br) {
		var saveData = new SaveData ();
		var date = System.DateTime.FromBinary (br.ReadInt64 ());
		var sceneName = br.ReadString ();
		var name = br.ReadString ();
		var message = br.ReadString ();
		Texture2D ss = null;
		if (br.ReadBoolean ()) {
			ss = new Texture2D (br.ReadInt32 (), br.ReadInt32 ());
			ss.name = br.ReadString ();
		}
		saveData.Initialize (date, sceneName, name, message, ss);
		return saveData;
	}
}
