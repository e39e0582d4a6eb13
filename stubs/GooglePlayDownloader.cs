// Stand-in for Google's expansion-file (OBB) downloader plug-in: it looks for the main expansion
// file under persistentDataPath and, asked to fetch it, says so and downloads nothing.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath() {
		return Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "obb");
	}

	public static string GetMainOBBPath(string expansionFilePath) {
		if (!Directory.Exists(expansionFilePath)) return null;
		return Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault();
	}

	public static void FetchOBB() {
		Console.WriteLine("expansion file download asked for (the store's downloader is not here)");
	}
}
