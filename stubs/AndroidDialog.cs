// Stand-in for the Android native dialog plug-in: prints the dialog, and closes it at once.
using System;
using UnityEngine;

public static class AndroidDialog
{
	public static void ShowDialog(bool cancelable, string title, string message, string button, Action onClose) {
		Console.WriteLine("dialog: " + title + " " + message.Replace("\n", " ") + " [" + button + "]");
		if (onClose != null) onClose();
	}

	public static void SetQuitFlag() {
		Application.Quit();
	}
}
