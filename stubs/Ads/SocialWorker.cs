// Stand-in for the SocialWorker share plug-in: no Twitter app runs here, so the post is logged and the
// answer comes from whether the image handed in exists.
using System;
using System.IO;
using UnityEngine;

namespace SWorker
{
	public enum SocialWorkerResult { Success, NotAvailable, Error }

	public static class SocialWorker
	{
		public static void PostTwitter(string message, string url, string imagePath, Action<SocialWorkerResult> onResult)
		{
			Debug.Log(string.Format("share to Twitter: {0} (image {1})", message.Replace("\n", " "), imagePath));
			onResult(File.Exists(imagePath) ? SocialWorkerResult.Success : SocialWorkerResult.Error);
		}
	}
}
