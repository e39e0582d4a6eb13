/*
 * Plays music and sound effects on AudioSource channels assigned in the inspector. Each BGM
 * channel pairs a looping source with an intro source. When both "_intro" and "_loop" clips exist
 * for a name, the loop is scheduled to start exactly as the intro ends; otherwise a single clip
 * loops. Volumes use a 0..128 scale and fade times are in milliseconds. bgmVolumes and seVolumes
 * hold levels before the config volume is multiplied in, so ChangeConfigBGMVolume and
 * ChangeConfigSEVolume can rescale sound that is already playing. Each channel runs at most one
 * fade coroutine at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SoundManager : MonoBehaviour {
    private static SoundManager instance;

    public static SoundManager Instance {
        get {
            // A persistent object is created only when no instance exists yet; Awake makes the
            // most recently awakened component the instance.
            if (!instance) {
                var gameObject = new GameObject("SoundManager");
                instance = gameObject.AddComponent<SoundManager>();
                DontDestroyOnLoad(gameObject);
            }
            return instance;
        }
    }

    void Awake () {
        instance = this;
		// Per-channel state is sized from the assigned arrays. bgmIntroChannels is indexed by the
		// same channel numbers as bgmChannels.
		bgmCoroutines = new Coroutine[bgmChannels.Length];
		bgmNames = new string[bgmChannels.Length];
		bgmVolumes = new float[bgmChannels.Length];
		bgmMaxVolumes = new int[bgmChannels.Length];
		seVolumes = new float[seChannels.Length];
		seCoroutines = new Coroutine[seChannels.Length];
		soundList = new Dictionary<string, AudioClip> ();
	}

    // BGMを再生( 再生チャンネル, ファイル名, 音量, フェードインする時間(ms)) 
	public void PlayBGM (int channel, string bgm, int volume, int count) {
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}

		if (bgmCoroutines[channel] != null) {
			StopCoroutine (bgmCoroutines[channel]);
		}
		// StopBGM and FadeOutBGM clear the stored name, so a stopped or fading track is restarted
		// rather than just re-levelled.
		if (bgm.Equals (bgmNames [channel]) && bgmChannels [channel].isPlaying) {
			// 既に同じBGMを再生している場合は、音量の変更のみ
			ChangeVolumeOfBGM (channel, volume, count);
			return;
		}
		StopBGM (channel);

		bgmCoroutines [channel] = StartCoroutine (PlayBGMCoroutine (channel, bgm, volume, count));
	}

	// BGMを再生のコルーチン
	private IEnumerator PlayBGMCoroutine (int channel, string bgm, int volume, int count) {
		// The name and requested volume are recorded before loading, so Save sees the new track
		// while the coroutine is still waiting.
		bgmNames [channel] = bgm;
		bgmMaxVolumes [channel] = volume;

		// BGM関連の読み込み
		AudioClip introClip = null;
		// Failed loads are cached as null too, so a name without an intro is looked up only once.
		if (!soundList.TryGetValue (bgm + "_intro", out introClip)) {
			introClip = ResourceManager.LoadAudioSource (bgm + "_intro");
			soundList.Add (bgm + "_intro", introClip);
		}
		AudioClip loopClip = null;
		if (!soundList.TryGetValue (bgm + "_loop", out loopClip)) {
			loopClip = ResourceManager.LoadAudioSource (bgm + "_loop");
			soundList.Add (bgm + "_loop", loopClip);
		}
		AudioClip bgmClip = null; // ループ再生を行っているメイン音源のクリップ
		if (introClip != null && loopClip != null) {
			introClip.LoadAudioData ();
			loopClip.LoadAudioData ();
			bgmClip = loopClip;
			// 読み込み完了待ち
			while (introClip.loadState != AudioDataLoadState.Loaded || loopClip.loadState != AudioDataLoadState.Loaded) {
				yield return null;
			}
		} else {
			// Without both parts, the intro is dropped and the plain name is played. If that
			// lookup also fails, the loop source gets a null clip.
			introClip = null;
			if (!soundList.TryGetValue (bgm, out bgmClip)) {
				bgmClip = ResourceManager.LoadAudioSource (bgm);
				soundList.Add (bgm, bgmClip);
			}
			if (bgmClip != null) {
				bgmClip.LoadAudioData ();
			}
		}

		// 2フレーム以上かかってしまうので、yieldはnull（できれば毎フレーム呼ばない方が良さそう）
		yield return null;

		// ループ再生の音源
		bgmChannels [channel].clip = bgmClip;
		bgmChannels[channel].loop = true;
		_SetBGMVolume(channel, 0);
		bgmChannels [channel].time = 0;

		// イントロ部分のみ
		bgmIntroChannels [channel].clip = introClip;
		bgmIntroChannels [channel].loop = false;
		bgmIntroChannels [channel].time = 0;

		// 待ち時間を挟んで再生
		if (introClip != null) {
			// PlayScheduled runs on the audio DSP clock, so starting the loop at dspTime plus the
			// intro length joins the clips without a frame-timing gap.
			double dspTime = AudioSettings.dspTime;
			bgmIntroChannels [channel].PlayScheduled (dspTime);
			bgmChannels [channel].PlayScheduled (dspTime + introClip.length);
		} else {
			bgmChannels [channel].Play ();
		}

		// フェードイン
		float maxVolume = volume / 128.0f;
		// Example: volume 64 and count 2000 fade in to 0.5 over 2 seconds, and Lerp clamps its t
		// so a late frame cannot overshoot. With count 0, as Load passes, the loop body runs once.
		float fadeCount = count / 1000.0f;
		float startTime = Time.time;
		do {
			yield return null;
			bgmVolumes[channel] = Mathf.Lerp (0, maxVolume, (Time.time - startTime) / fadeCount);
			_SetBGMVolume (channel, bgmVolumes[channel] * ConfigManager.Instance.GetBGMVolume ());
			if (bgmIntroChannels [channel].isPlaying) {
				// イントロが再生中の場合はループしないようにする
				bgmChannels [channel].time = 0;
			}
		} while ((startTime + fadeCount > Time.time) && bgmChannels [channel].isPlaying);
		// After the loop, including an early exit when the loop source stops, the level snaps to
		// the target.
		bgmVolumes[channel] = maxVolume;
		_SetBGMVolume (channel, maxVolume * ConfigManager.Instance.GetBGMVolume ());
	}

	// BGMを停止
	public void StopBGM (int channel) {
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}
		// An empty name makes Save record a silent channel and stops PlayBGM treating the track as
		// still playing.
		bgmNames [channel] = string.Empty;
		bgmChannels [channel].Stop ();
		bgmIntroChannels [channel].Stop ();
	}

	// 再生中のBGMをすべて停止
	public void StopAllBGM () {
		// Also stops every SE channel.
		for (int i = 0; i < bgmChannels.Length; i++) {
			StopBGM (i);
		}
		for (int i = 0; i < seChannels.Length; i++) {
			StopSE (i);
		}
	}

	// BGMをフェードアウト( 再生チャンネル, フェードアウトする時間(ms) ) 
	public void FadeOutBGM (int channel, int count) {
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}
		// The name is cleared even when nothing is playing, so this channel is saved as empty.
		bgmNames [channel] = string.Empty;
		if (!bgmChannels [channel].isPlaying) {
			return;
		}

		if (bgmCoroutines[channel] != null) {
			StopCoroutine (bgmCoroutines[channel]);
		}
		bgmCoroutines [channel] = StartCoroutine (FadeOutBGMCoroutine (channel, count));
	}

	// BGMをフェードアウトするコルーチン
	private IEnumerator FadeOutBGMCoroutine (int channel, int count) {
		// フェードアウト
		float maxVolume = bgmVolumes[channel];
		// Fades from the current unscaled level, so interrupting a fade-in starts from wherever it
		// had reached.
		float fadeCount = count / 1000.0f;
		float startTime = Time.time;
		while ((startTime + fadeCount > Time.time) && bgmChannels [channel].isPlaying) {
			bgmVolumes[channel] = Mathf.Lerp (maxVolume, 0, (Time.time - startTime) / fadeCount);
			_SetBGMVolume (channel, bgmVolumes[channel] * ConfigManager.Instance.GetBGMVolume ());
			yield return null;
		}
		bgmVolumes[channel] = 0;
		StopBGM (channel);
	}

	// BGMの音量を変更する
	public void ChangeVolumeOfBGM (int channel, int volume, int count) {
		if (channel < 0 || channel >= bgmChannels.Length) {
			return;
		}
		if (!bgmChannels [channel].isPlaying) {
			return;
		}

		if (bgmCoroutines[channel] != null) {
			StopCoroutine (bgmCoroutines [channel]);
		}
		bgmCoroutines [channel] = StartCoroutine (ChangeVolumeOfBGMCoroutine (channel, volume, count));
	}

	// BGMの音量を変更するコルーチン
	private IEnumerator ChangeVolumeOfBGMCoroutine (int channel, int volume, int count) {
		// Keeps the requested 0..128 value for Save.
		bgmMaxVolumes [channel] = volume;
		// fromVolume is the source's actual, already scaled volume, so the lerp runs in scaled
		// terms. Example: a source at 0.25 asked for volume 128 with a config of 0.8 moves from
		// 0.25 to 0.8.
		float fromVolume = bgmChannels [channel].volume;
		float toVolume = volume / 128.0f;
		float fadeCount = count / 1000.0f;
		float startTime = Time.time;
		bgmVolumes [channel] = toVolume;
		while ((startTime + fadeCount > Time.time) && bgmChannels [channel].isPlaying) {
			// bgmVolumesを直接設定すると、イントロ/ループの再生タイミング処理とぶつかるので、別に用意した変数で行う
			_SetBGMVolume (channel, Mathf.Lerp (fromVolume, toVolume * ConfigManager.Instance.GetBGMVolume (), (Time.time - startTime) / fadeCount));
			yield return null;
		}
		_SetBGMVolume (channel, toVolume * ConfigManager.Instance.GetBGMVolume ());
	}

	// BGMVolumeが変更になった時に呼ばれる
	public void ChangeConfigBGMVolume () {
		var configBGMVolume = ConfigManager.Instance.GetBGMVolume ();
		for (int i = 0; i < bgmChannels.Length; i++) {
			_SetBGMVolume (i, bgmVolumes[i] * configBGMVolume);
		}
	}

	// 2つのBGM AudioSourceに音量を設定する
	private void _SetBGMVolume (int channel, float volume) {
		// Intro and loop sources share a volume, so a fade affects whichever one is audible.
		bgmChannels [channel].volume = volume;
		bgmIntroChannels [channel].volume = volume;
	}

	// SEを再生( ファイル名 )
	public void PlaySE (string se) {
		// Uses the first idle channel at full volume 128 and centre pan 64; when every channel is
		// busy, nothing plays.
		for (int i = 0; i < seChannels.Length; i++) {
			if (!seChannels [i].isPlaying) {
				PlaySE (i, se, 128, 64);
				break;
			}
		}
	}

	// SEを再生( 再生チャンネル, ファイル名, 音量, 定位 )
	public void PlaySE (int channel, string se, int volume, int panpot) {
		if (channel < 0 || channel >= seChannels.Length) {
			return;
		}
		if (se.Equals (string.Empty)) {
			return;
		}

		AudioClip clip;
		if (!soundList.TryGetValue (se, out clip)) {
			clip = ResourceManager.LoadAudioSource (se);
			soundList.Add (se, clip);
		}

		// A failed load is cached as null, and the sound is not played.
		if (clip == null) {
			return;
		}
		// A running fade on this channel is stopped so it cannot lower or stop the new sound.
		if (seCoroutines [channel] != null) {
			StopCoroutine (seCoroutines [channel]);
		}
		clip.LoadAudioData ();
		seChannels [channel].clip = clip;
		seChannels [channel].loop = false;
		// panpot 0 maps to pan -1, 64 to 0 and 128 to 1.
		seChannels [channel].panStereo = (panpot - 64) / 64.0f;
		seVolumes [channel] = volume / 128.0f;
		seChannels [channel].volume = seVolumes [channel] * ConfigManager.Instance.GetSEVolume ();
		seChannels [channel].Play ();
	}

	// ダウンロードが終わったらSEを再生する
	private IEnumerator DownloadSECoroutine (WWW seWWW, int channel, string se, int volume, int panpot) {
		yield return seWWW;
		soundList.Add (se, seWWW.audioClip);
		PlaySE (channel, se, volume, panpot);
	}

	// SEを停止
	public void StopSE (int channel) {
		if (channel < 0 || channel >= seChannels.Length) {
			return;
		}
		seChannels [channel].Stop ();
	}

	// SEをフェードアウト
	public void FadeOutSE (int channel, int count) {
		if (channel < 0 || channel >= seChannels.Length) {
			return;
		}
		if (!seChannels [channel].isPlaying) {
			return;
		}

		if (seCoroutines [channel] != null) {
			StopCoroutine (seCoroutines [channel]);
		}
		seCoroutines [channel] = StartCoroutine (FadeOutSECoroutine (channel, count));
	}

	// SEをフェードアウトするコルーチン
	private IEnumerator FadeOutSECoroutine (int channel, int count) {
		// フェードアウト
		float maxVolume = seVolumes[channel];
		// Fades from the stored unscaled level and stops the source at the end, including when the
		// sound ended by itself.
		float fadeCount = count / 1000.0f;
		float startTime = Time.time;
		while ((startTime + fadeCount > Time.time) && seChannels [channel].isPlaying) {
			seVolumes[channel] = Mathf.Lerp (maxVolume, 0, (Time.time - startTime) / fadeCount);
			seChannels[channel].volume = seVolumes[channel] * ConfigManager.Instance.GetSEVolume ();
			yield return null;
		}
		StopSE (channel);
	}

	// SEVolumeが変更になった時に呼ばれる
	public void ChangeConfigSEVolume () {
		var configSEVolume = ConfigManager.Instance.GetSEVolume ();
		for (int i = 0; i < seChannels.Length; i++) {
			seChannels [i].volume = seVolumes[i] * configSEVolume;
		}
	}

	// SEを再生中であるかを返す
	public bool IsSEPlaying (int channel) {
		return seChannels [channel].isPlaying;
	}

	// セーブデータの保存
	public void Save (BinaryWriter bw) {
		// For each BGM channel in order, writes a name (empty when silent) and a 0..128 volume.
		// Load reads the same pairs per channel.
		for (int i = 0; i < bgmChannels.Length; i++) {
			bw.Write (bgmNames [i] ?? string.Empty);
			bw.Write (bgmMaxVolumes [i]);
		}
	}

	// セーブデータのロード
	public void Load (BinaryReader br) {
		for (int i = 0; i < bgmChannels.Length; i++) {
			var bgm = br.ReadString ();
			var bgmVolume = br.ReadInt32 ();
			// Saved tracks restart from their beginning with no fade, since count is 0.
			if (!string.IsNullOrEmpty (bgm)) {
				PlayBGM (i, bgm, bgmVolume, 0);
			}
		}
	}

    public AudioSource[] bgmChannels;
    public AudioSource[] bgmIntroChannels;
	public AudioSource[] seChannels;

	/// <summary>
	/// Clips by name, including null entries for names that failed to load.
	/// </summary>
	private Dictionary<string, AudioClip> soundList;
	private string[] bgmNames;
	/// <summary>
	/// Current BGM level per channel before the config volume is applied.
	/// </summary>
	private float[] bgmVolumes;
	private int[] bgmMaxVolumes;
	private float[] seVolumes;
	private Coroutine[] bgmCoroutines;
	private Coroutine[] seCoroutines;
}
