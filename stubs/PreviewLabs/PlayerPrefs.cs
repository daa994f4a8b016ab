// Stand-in for PreviewLabs.PlayerPrefs: string and bool preferences kept in one JSON file under the
// engine's persistentDataPath, written on each change and read on first use.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, string> values;
		private static string loadedFile;

		private static string FilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "PlayerPrefs.json"); } }

		private static Dictionary<string, string> Values
		{
			get
			{
				// A new save folder (a new test, a new setting) is read afresh.
				if (values == null || loadedFile != FilePath)
				{
					loadedFile = FilePath;
					values = File.Exists(loadedFile)
						? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(loadedFile))
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		/// <summary>A new run of the program reads the file afresh.</summary>
		internal static void Unload() { values = null; }

		private static void Flush() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Flush();
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out var value) ? value : defaultValue;
		}

		public static void SetBool(string key, bool value) { SetString(key, value.ToString()); }

		public static bool GetBool(string key, bool defaultValue = false)
		{
			return HasKey(key) ? bool.Parse(Values[key]) : defaultValue;
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Flush();
		}
	}
}
