using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes its transform: speed is the period in ms, level the amplitude in pixels, attenuation what
/// the amplitude loses each period, vector 0 sideways, 1 up and down, 2 both, repetition the number
/// of periods (0: until terminated).
/// </summary>
public class ShakeObject : MonoBehaviour {
	private Coroutine coroutine;
	private Vector3 basePosition;

	public void StartShake (int speed, int level, int attenuation, int vector, int repetition) {
		TerminateShake (0);
		basePosition = transform.localPosition;
		coroutine = StartCoroutine (Shake (Mathf.Max (speed, 1) / 1000f, level, attenuation, vector, repetition));
	}

	IEnumerator Shake (float period, float level, int attenuation, int vector, int repetition) {
		for (int i = 0; (repetition <= 0 || i < repetition) && level > 0; i++, level -= attenuation) {
			for (float t = 0; t < period; t += Time.deltaTime) {
				var offset = Mathf.Sin (t / period * 2 * Mathf.PI) * level;
				transform.localPosition = basePosition + new Vector3 (vector != 1 ? offset : 0, vector != 0 ? offset : 0, 0);
				yield return null;
			}
		}
		TerminateShake (0);
	}

	// count(ms)かけて揺れを止める
	public void TerminateShake (int count) {
		if (coroutine == null) {
			return;
		}
		StopCoroutine (coroutine);
		coroutine = StartCoroutine (MoveBack (count / 1000f));
	}

	IEnumerator MoveBack (float time) {
		var from = transform.localPosition;
		return Utility.Tween (time, rate => transform.localPosition = Vector3.Lerp (from, basePosition, rate));
	}
}
