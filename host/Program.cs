using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NendUnityPlugin.AD;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EscapeGameHost
{
	/// <summary>
	/// Starts the game at the Title scene and plays typed commands: tap NAME, wait SECONDS, pause, resume, quit.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			EngineLoop.Reset();
			Scenes.Register();
			EngineLoop.LoadScene("Title");
			EngineLoop.Run(1f);
			Console.Write(Show());
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				Console.WriteLine("> " + line.Trim());
				var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
				switch (words[0])
				{
					case "quit":
						return;
					case "tap":
						var target = EngineLoop.Objects.FirstOrDefault(go => go.name == argument && go.activeInHierarchy && go.GetComponent<Graphic>() != null);
						if (target == null || !EngineLoop.Tap(target))
						{
							Console.WriteLine("Nothing called '" + argument + "' is on screen.");
						}
						break;
					case "wait":
						float seconds;
						if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
						{
							Console.WriteLine("wait takes a number of seconds.");
							continue;
						}
						EngineLoop.Run(seconds);
						break;
					case "pause":
						EngineLoop.Pause(true);
						break;
					case "resume":
						EngineLoop.Pause(false);
						EngineLoop.Step();
						break;
					default:
						Console.WriteLine("Commands: tap NAME, wait SECONDS, pause, resume, quit");
						continue;
				}
				Console.Write(Show());
			}
		}

		/// <summary>The screen: what each active object shows, tap areas, ads, sounds, then the log since last time.</summary>
		public static string Show()
		{
			var screen = new StringWriter();
			var tapAreas = new List<string>();
			screen.WriteLine("== " + EngineLoop.SceneName + " ==");
			foreach (var root in EngineLoop.Objects.Where(go => go.transform.parent == null).ToList())
			{
				ShowObject(root, screen, tapAreas);
			}
			if (tapAreas.Count > 0)
			{
				screen.WriteLine("tap areas: " + string.Join(", ", tapAreas));
			}
			var components = EngineLoop.Objects.Where(go => go.activeInHierarchy).SelectMany(go => new Component[] { go.GetComponent<NendAdBanner>(), go.GetComponent<NendAdInterstitial>(), go.GetComponent<AdfurikunMovieRewardUtility>() }).ToList();
			var ads = components.OfType<NendAdBanner>().Where(ad => ad.IsShowing).Select(ad => "banner " + ad.name)
				.Concat(components.OfType<NendAdInterstitial>().Where(ad => ad.IsShowing).Select(ad => "INTERSTITIAL AD"))
				.Concat(components.OfType<AdfurikunMovieRewardUtility>().Where(ad => ad.IsPlaying).Select(ad => "MOVIE AD PLAYING"));
			if (ads.Any())
			{
				screen.WriteLine("ads: " + string.Join(", ", ads));
			}
			foreach (var playing in EngineLoop.Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<AudioSource>()).Where(s => s.isPlaying))
			{
				screen.WriteLine(string.Format(CultureInfo.InvariantCulture, "music: {0} at {1:0.0} s (volume {2:0.00})", playing.clip.name, playing.time, playing.volume));
			}
			var log = EngineLoop.TakeLog();
			for (int i = 0; i < log.Count; i++)
			{
				int repeats = 1;
				while (i + 1 < log.Count && log[i + 1] == log[i])
				{
					repeats++;
					i++;
				}
				screen.WriteLine("  | " + log[i] + (repeats > 1 ? " (x" + repeats + ")" : string.Empty));
			}
			return screen.ToString();
		}

		private static void ShowObject(GameObject go, StringWriter screen, List<string> tapAreas)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			var graphic = go.GetComponent<Graphic>();
			var image = graphic as Image;
			// A white image without a sprite stands for art that is not there: it shows nothing.
			var blank = image != null && image.sprite == null && image.color.r > 0;
			if (graphic != null && graphic.IsDrawn() && !blank)
			{
				var alpha = graphic.color.a < 1 ? string.Format(CultureInfo.InvariantCulture, " alpha {0:0.00}", graphic.color.a) : string.Empty;
				if (graphic is Text text)
				{
					if (text.text.Length > 0) screen.WriteLine(go.name + ": \"" + text.text + "\"");
				}
				else
				{
					screen.WriteLine(go.name + " [" + (image.sprite != null ? image.sprite.name : "black") + "]" + alpha);
				}
			}
			else if (graphic != null && graphic.isActiveAndEnabled && go.GetComponent<IPointerClickHandler>() != null)
			{
				tapAreas.Add(go.name);
			}
			for (int i = 0; i < go.transform.childCount; i++)
			{
				ShowObject(go.transform.GetChild(i).gameObject, screen, tapAreas);
			}
		}
	}
}
