// Stand-in for the Unity engine's assets, sound and platform calls: Resources reads files from a
// folder the host sets (PNG and WAV headers give sizes and lengths); sound keeps time, plays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text;
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture { }

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
	}

	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

	public class AudioClip : Object
	{
		public float length;
		public AudioDataLoadState loadState;
		public bool LoadAudioData() {
			loadState = AudioDataLoadState.Loaded;
			return true;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object {
			var file = Path.Combine(EngineHost.ResourcesPath, path);
			var key = typeof(T).Name + ":" + path;
			if (cache.TryGetValue(key, out var found)) return (T)found;
			Object asset = null;
			if (typeof(T) == typeof(TextAsset) && File.Exists(file + ".txt")) {
				asset = new TextAsset { text = File.ReadAllText(file + ".txt") };
			} else if ((typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D)) && File.Exists(file + ".png")) {
				var b = File.ReadAllBytes(file + ".png");
				var texture = new Texture2D(BigEndian(b, 16), BigEndian(b, 20)) { name = path };
				asset = typeof(T) == typeof(Sprite) ? new Sprite { texture = texture, rect = new Rect(0, 0, texture.width, texture.height) } : (Object)texture;
			} else if (typeof(T) == typeof(AudioClip) && File.Exists(file + ".wav")) {
				var b = File.ReadAllBytes(file + ".wav");
				int i = 12;
				while (Encoding.ASCII.GetString(b, i, 4) != "data") i += 8 + BitConverter.ToInt32(b, i + 4);
				asset = new AudioClip { length = (float)BitConverter.ToInt32(b, i + 4) / BitConverter.ToInt32(b, 28) };
			}
			if (asset == null) return null;
			asset.name = path;
			cache[key] = asset;
			return (T)asset;
		}

		static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

		/// <summary>
		/// Unity unloads assets that are no longer referenced and finishes later; this stub
		/// finishes at once and unloads nothing, so everything in the Load cache stays.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1;
		public float panStereo;
		bool playing;
		double start;
		float offset;

		bool Started => playing && AudioSettings.dspTime >= start;
		/// From the call, also while a scheduled start is still to come, until a non-looping clip's end.
		public bool isPlaying => playing && (loop || clip == null || !Started || time < clip.length);
		public float time {
			get => Started ? (float)(AudioSettings.dspTime - start) + offset : offset;
			set { if (Started) start = AudioSettings.dspTime; offset = value; }
		}
		public void Play() => PlayScheduled(AudioSettings.dspTime);
		public void PlayScheduled(double time) { playing = true; start = time; offset = 0; }
		public void Stop() => playing = false;
		internal bool Audible => Started && isPlaying && clip != null;
	}

	/// <summary>
	/// Unity's WWW downloads from its URL; this stub loads nothing, is done at once and has no
	/// audio clip.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		public AudioClip audioClip => null;
		public override bool keepWaiting => false;
	}

	public static class Application
	{
		public static string persistentDataPath { get; set; }
		/// <summary>
		/// Unity opens the address in the system's browser; this stub only prints it.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("open URL: " + url);
		public static void Quit() { Console.WriteLine("application quit"); EngineHost.quit = true; }
	}

	public static class Debug
	{
		/// <summary>
		/// Unity's isDebugBuild is read-only and set by the build; here it can be set and starts
		/// true.
		/// </summary>
		public static bool isDebugBuild { get; set; } = true;
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) {
			Console.WriteLine("movie: " + path + " (" + controlMode + "; no video is played)");
			return true;
		}
	}

	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public struct TextGenerationSettings
	{
		public int fontSize;
		public Vector2 generationExtents;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
	}

	public struct UILineInfo
	{
		public int startCharIdx;
	}

	/// One plain width rule: a full-width character is fontSize wide, ASCII half.
	public class TextGenerator
	{
		public readonly List<UILineInfo> lines = new List<UILineInfo>();

		public bool Populate(string text, TextGenerationSettings settings) {
			lines.Clear();
			lines.Add(new UILineInfo());
			float x = 0;
			for (int i = 0; i < text.Length; i++) {
				if (text[i] == '\n') {
					lines.Add(new UILineInfo { startCharIdx = i + 1 });
					x = 0;
					continue;
				}
				float w = text[i] < 128 ? settings.fontSize / 2f : settings.fontSize;
				if (settings.horizontalOverflow == HorizontalWrapMode.Wrap && x > 0 && x + w > settings.generationExtents.x) {
					lines.Add(new UILineInfo { startCharIdx = i });
					x = 0;
				}
				x += w;
			}
			return true;
		}
	}
}
