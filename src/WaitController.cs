/*
 * Tracks what the scenario must wait for. Input, choice and SE waits block processing through
 * IsEnableProcess, which is true while waiting. Timed waits are kept as Time.time deadlines that
 * callers poll. Save stores the seconds remaining, and Load counts them again from the load time.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// What the script waits on: input, a choice, an SE to end, or a timed wait (forced, or skippable by
/// a press).
/// </summary>
public class WaitController : MonoBehaviour, IForceWait, ISkippableWait {
	public bool isInputWait;
	public bool isSelectWait;
	private float skippableWaitEnd;
	private float forceWaitEnd;
	private int seChannel = -1;

	// 入力、選択肢、SEの終了を待っている間はスクリプトを進めない
	public bool IsEnableProcess {
		get {
			// An SE wait clears itself here, on the first read after the channel has stopped.
			if (seChannel >= 0 && !SoundManager.Instance.IsSEPlaying (seChannel)) {
				seChannel = -1;
			}
			return isInputWait || isSelectWait || seChannel >= 0;
		}
	}

	public void SetSkippableWait (float seconds) {
		skippableWaitEnd = Time.time + seconds;
	}

	public void SetForceWait (float seconds) {
		forceWaitEnd = Time.time + seconds;
	}

	public void SetSePlayingWait (int channel) {
		seChannel = channel;
	}

	public bool IsForceWait () {
		return Time.time < forceWaitEnd;
	}

	public bool IsSkippableWait () {
		return Time.time < skippableWaitEnd;
	}

	public bool OnPressNext () {
		// Only the skippable wait ends here; a forced wait keeps running.
		skippableWaitEnd = 0;
		return true;
	}

	public void Clear () {
		isInputWait = isSelectWait = false;
		skippableWaitEnd = forceWaitEnd = 0;
		seChannel = -1;
	}

	public void Save (BinaryWriter bw) {
		bw.Write (isInputWait);
		bw.Write (isSelectWait);
		// Remaining time is stored, never negative, so an expired wait loads as 0.
		bw.Write (Mathf.Max (skippableWaitEnd - Time.time, 0));
		bw.Write (Mathf.Max (forceWaitEnd - Time.time, 0));
		bw.Write (seChannel);
	}

	public void Load (BinaryReader br) {
		isInputWait = br.ReadBoolean ();
		isSelectWait = br.ReadBoolean ();
		SetSkippableWait (br.ReadSingle ());
		SetForceWait (br.ReadSingle ());
		seChannel = br.ReadInt32 ();
	}
}
