/*
 * Holds the player's settings as fields with fixed defaults and gives one shared instance. It is
 * created on first use and kept across scene loads. The volume getters combine master and channel
 * volume with the mute flags. Each setter pushes the changed channels to SoundManager, and a
 * master change refreshes both channels. Save and Load write and read ten floats followed by three
 * bools in one fixed order, which must stay the same in both.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// The player's settings, each 0-1. Kept in global data.
/// </summary>
public class ConfigManager : MonoBehaviour {
	private static ConfigManager instance;

	public static ConfigManager Instance {
		get {
			// Adding the component runs Awake, which sets instance and the defaults. Any
			// ConfigManager that wakes later replaces the shared instance.
			if (!instance) {
				var gameObject = new GameObject ("ConfigManager");
				instance = gameObject.AddComponent<ConfigManager> ();
				DontDestroyOnLoad (gameObject);
			}
			return instance;
		}
	}

	void Awake () {
		instance = this;
		// Awake only sets field values and does not push volumes to SoundManager. Initialize does
		// both.
		SetDefaults ();
	}

	public float messageSpeed;
	public float autoModeMessageSpeed;
	public float autoModeTextForwardingSpeed;
	public float alreadyReadColorR;
	public float alreadyReadColorG;
	public float alreadyReadColorB;
	/// <summary>
	/// This is derived from the three channel floats and is never saved. It is rebuilt by
	/// UpdateAlreadyReadColor whenever those change, including in SetDefaults and Load.
	/// </summary>
	public Color alreadyReadColor;
	public float textBoxTransparency;
	private float masterVolume, bgmVolume, seVolume;
	private bool masterVolumeMute, bgmVolumeMute, seVolumeMute;

	// 初期設定に戻す
	public void Initialize () {
		SetDefaults ();
		ChangeVolumes ();
	}

	void SetDefaults () {
		messageSpeed = 0.5f;
		autoModeMessageSpeed = 0.5f;
		autoModeTextForwardingSpeed = 0.5f;
		alreadyReadColorR = 0.6f;
		alreadyReadColorG = 0.8f;
		alreadyReadColorB = 1f;
		UpdateAlreadyReadColor ();
		textBoxTransparency = 0.8f;
		masterVolume = 1f;
		bgmVolume = 0.8f;
		seVolume = 0.8f;
		masterVolumeMute = bgmVolumeMute = seVolumeMute = false;
	}

	public void UpdateAlreadyReadColor () {
		alreadyReadColor = new Color (alreadyReadColorR, alreadyReadColorG, alreadyReadColorB);
	}

	void ChangeVolumes () {
		SoundManager.Instance.ChangeConfigBGMVolume ();
		SoundManager.Instance.ChangeConfigSEVolume ();
	}

	// 再生に使う音量: チャンネルかマスターがミュートなら0、それ以外はマスター x チャンネル
	public float GetMasterVolume () { return masterVolumeMute ? 0 : masterVolume; }
	/// <summary>
	/// With master 1 and bgm 0.8, BGM plays at 0.8. If master is muted, GetMasterVolume gives 0, so
	/// BGM and SE are 0 while their own mute flags are false.
	/// </summary>
	public float GetBGMVolume () { return bgmVolumeMute ? 0 : GetMasterVolume () * bgmVolume; }
	public float GetSEVolume () { return seVolumeMute ? 0 : GetMasterVolume () * seVolume; }

	public float GetMasterVolumeRaw () { return masterVolume; }
	public float GetBGMVolumeRaw () { return bgmVolume; }
	public float GetSEVolumeRaw () { return seVolume; }

	public bool GetMasterVolumeMute () { return masterVolumeMute; }
	public bool GetBGMVolumeMute () { return bgmVolumeMute; }
	public bool GetSEVolumeMute () { return seVolumeMute; }

	/// <summary>
	/// Master scales both channels, so both are refreshed, while a channel setter only refreshes
	/// its own channel.
	/// </summary>
	public void SetMasterVolume (float volume) { masterVolume = volume; ChangeVolumes (); }
	public void SetBGMVolume (float volume) { bgmVolume = volume; SoundManager.Instance.ChangeConfigBGMVolume (); }
	public void SetSEVolume (float volume) { seVolume = volume; SoundManager.Instance.ChangeConfigSEVolume (); }

	public void SetMasterVolumeMute (bool mute) { masterVolumeMute = mute; ChangeVolumes (); }
	public void SetBGMVolumeMute (bool mute) { bgmVolumeMute = mute; SoundManager.Instance.ChangeConfigBGMVolume (); }
	public void SetSEVolumeMute (bool mute) { seVolumeMute = mute; SoundManager.Instance.ChangeConfigSEVolume (); }

	public void Save (BinaryWriter bw) {
		foreach (var value in new[] { messageSpeed, autoModeMessageSpeed, autoModeTextForwardingSpeed, alreadyReadColorR, alreadyReadColorG, alreadyReadColorB, textBoxTransparency, masterVolume, bgmVolume, seVolume }) {
			bw.Write (value);
		}
		bw.Write (masterVolumeMute);
		bw.Write (bgmVolumeMute);
		bw.Write (seVolumeMute);
	}

	/// <summary>
	/// The reads follow the order of the array in Save exactly. A change to either list must be
	/// made in both, or every later value shifts.
	/// </summary>
	public void Load (BinaryReader br) {
		messageSpeed = br.ReadSingle ();
		autoModeMessageSpeed = br.ReadSingle ();
		autoModeTextForwardingSpeed = br.ReadSingle ();
		alreadyReadColorR = br.ReadSingle ();
		alreadyReadColorG = br.ReadSingle ();
		alreadyReadColorB = br.ReadSingle ();
		UpdateAlreadyReadColor ();
		textBoxTransparency = br.ReadSingle ();
		masterVolume = br.ReadSingle ();
		bgmVolume = br.ReadSingle ();
		seVolume = br.ReadSingle ();
		masterVolumeMute = br.ReadBoolean ();
		bgmVolumeMute = br.ReadBoolean ();
		seVolumeMute = br.ReadBoolean ();
	}
}
