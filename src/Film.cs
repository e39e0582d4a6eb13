/*
 * Tints the scene with a coloured Image. DrawFilm stops any running change, records the target and
 * tweens the colour from what the image shows now. FadeFilm, Blackout and Whiteout only pick
 * targets for it. Save writes the target rather than a colour partway through a tween, and Load
 * redraws it with zero seconds.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A coloured film over the scene.
/// </summary>
public class Film : MonoBehaviour {
	public Image image;
	private Coroutine coroutine;
	private Color targetColor;

	public void DrawFilm (Color color, float seconds) {
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
		targetColor = color;
		coroutine = StartCoroutine (Draw (color, seconds));
	}

	IEnumerator Draw (Color color, float seconds) {
		var from = image.color;
		return Utility.Tween (seconds, rate => image.color = Color.Lerp (from, color, rate));
	}

	public void FadeFilm (float seconds) {
		// Keeps the current RGB and only takes alpha to 0.
		DrawFilm (image.color.Alpha (0), seconds);
	}

	public void Blackout (float seconds) {
		DrawFilm (Color.black, seconds);
	}

	public void Whiteout (float seconds) {
		DrawFilm (Color.white, seconds);
	}

	public void Save (BinaryWriter bw) {
		bw.Write (targetColor.r);
		bw.Write (targetColor.g);
		bw.Write (targetColor.b);
		bw.Write (targetColor.a);
	}

	public void Load (BinaryReader br) {
		DrawFilm (new Color (br.ReadSingle (), br.ReadSingle (), br.ReadSingle (), br.ReadSingle ()), 0);
	}
}
