using System;
using System.IO;
using System.Linq;
using EscapeGameHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EscapeGame.Tests
{
	/// <summary>
	/// A fresh world and save folder for each test, built by the host's own scene code; a test fails
	/// when the engine logged an error that it did not expect.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		private readonly string saveFolder = Path.Combine(Path.GetTempPath(), "escape-test-" + Guid.NewGuid().ToString("N"));
		protected int expectedErrors;

		protected static EscapeGameFlagManager Flags { get { return EscapeGameFlagManager.Instance; } }

		protected static EscapeGameItemManager Items { get { return EscapeGameItemManager.Instance; } }

		protected GameTest()
		{
			EngineLoop.SavePath = saveFolder;
			Restart(null);
		}

		/// <summary>The program starts again on the same save folder.</summary>
		protected void Restart(string scene = "Title")
		{
			EngineLoop.Reset();
			Scenes.Register();
			if (scene != null)
			{
				EngineLoop.LoadScene(scene);
				EngineLoop.Run(1f);
			}
		}

		/// <summary>From the title through a new game to the end of the opening.</summary>
		protected void NewGame()
		{
			Restart();
			Tap("NewGameButton");
			Wait(1.5f);
			while (Find("StoryTapArea") != null)
			{
				Tap("StoryTapArea");
				Wait(1.5f);
			}
			EngineLoop.TakeLog();
		}

		protected static GameObject Find(string name)
		{
			return EngineLoop.Objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		protected static T Get<T>(string name) where T : Component
		{
			var go = Find(name);
			Assert.True(go != null, name + " is not on screen");
			return go.GetComponent<T>();
		}

		protected static string SpriteOf(string name)
		{
			var sprite = Get<Image>(name).sprite;
			return sprite == null ? null : sprite.name;
		}

		protected static void Tap(string name)
		{
			var go = Find(name);
			Assert.True(go != null && EngineLoop.Tap(go), "cannot tap " + name);
		}

		/// <summary>Taps each object in turn, a second apart, as a player would.</summary>
		protected static void TapAll(params string[] names)
		{
			foreach (var name in names)
			{
				Tap(name);
				Wait(1f);
			}
		}

		protected static void Wait(float seconds)
		{
			EngineLoop.Run(seconds);
		}

		protected static string Log()
		{
			return string.Join("\n", EngineLoop.TakeLog());
		}

		protected static string Saved(string key)
		{
			return PreviewLabs.PlayerPrefs.GetString(key, null);
		}

		public void Dispose()
		{
			var errors = EngineLoop.Errors.ToList();
			if (Directory.Exists(saveFolder))
			{
				Directory.Delete(saveFolder, true);
			}
			Assert.True(errors.Count == expectedErrors, string.Join("\n", errors));
		}
	}
}
