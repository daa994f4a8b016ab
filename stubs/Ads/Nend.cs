// Stand-in for the nend ad plug-in: banner and interstitial placeholders that the host's screen lists.
using System;
using R3;
using UnityEngine;

namespace NendUnityPlugin.AD
{
	public class NendAdBanner : MonoBehaviour
	{
		public bool IsShowing { get; private set; }

		public void Show() { IsShowing = true; }

		public void Hide() { IsShowing = false; }
	}

	/// <summary>Lives on the interstitial prefab; shows its placeholder for three seconds once loaded.</summary>
	public class NendAdInterstitial : MonoBehaviour
	{
		public static NendAdInterstitial Instance { get; private set; }

		private string loadedSpot;

		public bool IsShowing { get; private set; }

		private void Awake() { Instance = this; }

		public void Load(string apiKey, string spotId) { loadedSpot = apiKey + "/" + spotId; }

		public void Show()
		{
			if (loadedSpot == null) return;
			IsShowing = true;
			Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ => IsShowing = false);
		}
	}
}
