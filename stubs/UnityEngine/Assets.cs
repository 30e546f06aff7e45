// Stand-in for Unity's assets: Texture2D, Sprite, TextAsset, AudioClip and Resources.Load (plain C#; PNG headers only).
using System;
using System.IO;
using System.Text;

namespace UnityEngine {

	public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	/// <summary>Holds a size (and the PNG bytes loaded); no pixels are decoded.</summary>
	public sealed class Texture2D : Texture {
		private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) {}

		internal byte[] data { get; private set; }

		/// <summary>True for PNG bytes, taking width and height from the header; false otherwise.</summary>
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 24) return false;
			for (int i = 0; i < PngSignature.Length; i++) {
				if (data[i] != PngSignature[i]) return false;
			}
			if (Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
			width = ReadBigEndian(data, 16);
			height = ReadBigEndian(data, 20);
			this.data = data;
			return true;
		}

		private static int ReadBigEndian(byte[] b, int i) {
			return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
		}
	}

	/// <summary>A part of a texture; bounds are its size in units of pixelsPerUnit (default 100).</summary>
	public sealed class Sprite : Object {
		private Sprite() {}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>Pivot in pixels from the rect's bottom-left.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public Bounds bounds {
			get {
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		/// <summary>pivot is relative to the rect (0..1).</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
			return new Sprite {
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture != null ? texture.name : string.Empty
			};
		}
	}

	public class TextAsset : Object {
		public TextAsset() : this(string.Empty) {}
		public TextAsset(string text) { this.text = text; }

		public string text { get; private set; }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
		public override string ToString() { return text; }
	}

	/// <summary>Sound data only; length in seconds.</summary>
	public sealed class AudioClip : Object {
		public AudioClip() {}
		public AudioClip(string name, float length) {
			this.name = name;
			this.length = length;
		}

		public float length { get; set; }
	}

	/// <summary>
	/// Loads from the Resources folder next to the program (AppContext.BaseDirectory): Sprite from
	/// path.png, TextAsset from path.txt or path.json; null when missing or of another type.
	/// </summary>
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string fileName = Path.GetFileName(path);
			if (typeof(T).IsAssignableFrom(typeof(Sprite)) && File.Exists(basePath + ".png")) {
				var texture = new Texture2D(2, 2) { name = fileName };
				if (!texture.LoadImage(File.ReadAllBytes(basePath + ".png"))) return null;
				Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				return sprite as T;
			}
			if (typeof(T).IsAssignableFrom(typeof(TextAsset))) {
				foreach (string extension in new[] { ".txt", ".json" }) {
					if (File.Exists(basePath + extension)) {
						return new TextAsset(File.ReadAllText(basePath + extension)) { name = fileName } as T;
					}
				}
			}
			return null;
		}

		/// <summary>Nothing to unload; returns a finished operation.</summary>
		public static AsyncOperation UnloadUnusedAssets() {
			return new AsyncOperation { isDone = true };
		}
	}
}
