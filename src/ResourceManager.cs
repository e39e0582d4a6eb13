/*
 * Wraps Resources.Load with folder prefixes. In Start it parses the "decal" data file into
 * DecalSpriteSettings, and sets IsInitialized once that list is ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the game's content from Resources: data files (exdata/), sprites and sounds (sound/).
/// </summary>
public class ResourceManager : MonoBehaviour {
	public static bool IsInitialized { get; private set; }

	private static List<DecalSpriteSetting> decalSpriteSettings;

	void Awake () {
		IsInitialized = false;
	}

	void Start () {
		decalSpriteSettings = new List<DecalSpriteSetting> ();
		foreach (var line in LoadExData ("decal")) {
			// A line "a, b, c" gives "a" and the rest ["b", "c"]; a line with no comma gives an
			// empty rest.
			var names = Array.ConvertAll (line.Split (','), s => s.Trim ());
			decalSpriteSettings.Add (new DecalSpriteSetting (names [0], names [1..]));
		}
		IsInitialized = true;
	}

	// データファイルの空行以外の行
	public static string[] LoadExData (string name) {
		var asset = Resources.Load<TextAsset> ("exdata/" + name);
		// Splitting on both CR and LF and dropping empty entries means CRLF files and blank lines
		// yield no empty lines.
		return asset.text.Split (new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
	}

	public static Sprite LoadSprite (string name) {
		return Resources.Load<Sprite> (name);
	}

	public static AudioClip LoadAudioSource (string name) {
		return Resources.Load<AudioClip> ("sound/" + name);
	}

	public static List<DecalSpriteSetting> GetAllDecalSpriteSettings () {
		// Returns the same list object each time; it is null until Start has run.
		return decalSpriteSettings;
	}
}
