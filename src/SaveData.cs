using System;
using UnityEngine;

/// <summary>
/// The header of a save slot, shown in the save and load lists.
/// </summary>
public class SaveData {
	public DateTime date;
	public string sceneName;
	public string name;
	public string message;
	public Texture2D ss;

	public void Initialize (DateTime date, string sceneName, string name, string message, Texture2D ss) {
		this.date = date;
		this.sceneName = sceneName;
		this.name = name;
		this.message = message;
		this.ss = ss;
	}
}
