// Stand-in for UnityEngine's value types, assets, attributes and static services.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0f, 1f); }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type) { this.type = type; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	/// <summary>Art is a blank placeholder that has just its name.</summary>
	public class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }
	}

	/// <summary>Sound is a placeholder that has just its name.</summary>
	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class Texture2D : Object
	{
		private readonly int width, height;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>The texture's pixels (transparent black) as an RGBA PNG.</summary>
		public byte[] EncodeToPNG()
		{
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new MemoryStream();
			WriteInt(header, width);
			WriteInt(header, height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 });
			WriteChunk(png, "IHDR", header.ToArray());
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				for (int y = 0; y < height; y++) zlib.Write(new byte[1 + width * 4]);
			}
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteInt(Stream s, int value)
		{
			s.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			WriteInt(s, data.Length);
			var body = new byte[4 + data.Length];
			System.Text.Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			s.Write(body);
			uint crc = 0xFFFFFFFF;
			foreach (var b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			WriteInt(s, (int)~crc);
		}
	}

	public static class Resources
	{
		/// <summary>The asset registered under the path if it is a T; for a prefab, its component T.</summary>
		public static T Load<T>(string path) where T : Object
		{
			EngineLoop.assets.TryGetValue(path, out var asset);
			if (asset is T found) return found;
			if (asset is GameObject prefab) return prefab.GetComponent<T>();
			return null;
		}
	}

	public static class Time
	{
		public static float deltaTime { get { return EngineLoop.DeltaTime; } }
	}

	public enum ScreenOrientation { Portrait, LandscapeLeft }

	public static class Screen
	{
		public static ScreenOrientation orientation { get; set; }
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				var path = EngineLoop.SavePath ?? Environment.GetEnvironmentVariable("ESCAPE_SAVE_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "save");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>No browser here: the address is logged.</summary>
		public static void OpenURL(string url) { Debug.Log("open URL: " + url); }
	}

	public static class Debug
	{
		public static void Log(object message) { EngineLoop.Log.Add(message.ToString()); }

		public static void LogError(object message)
		{
			EngineLoop.Log.Add("ERROR: " + message);
			EngineLoop.Errors.Add(message.ToString());
		}
	}

	public static class Input
	{
		internal static bool tapped;

		public static Vector3 mousePosition { get; internal set; }

		public static bool GetMouseButtonDown(int button) { return button == 0 && tapped; }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }
	}
}
