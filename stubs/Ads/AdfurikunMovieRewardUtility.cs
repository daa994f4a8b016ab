// Stand-in for the Adfurikun movie reward plug-in: a placeholder movie that plays for a few seconds
// of engine time and reports START and FINISH to the source object.
using System;
using System.Collections;
using R3;
using UnityEngine;

public class AdfurikunMovieRewardUtility : MonoBehaviour
{
	public enum ADF_MovieStatus { PREPARE_SUCCESS, PREPARE_FAILURE, START, FAILURE, FINISH }

	private const float MovieLength = 3f;
	private static AdfurikunMovieRewardUtility utility;
	private bool initialized;
	private GameObject srcObject;

	public bool IsPlaying { get; private set; }

	public static AdfurikunMovieRewardUtility instance
	{
		get
		{
			if (utility == null)
			{
				utility = new GameObject("AdfurikunMovieReward").AddComponent<AdfurikunMovieRewardUtility>();
				DontDestroyOnLoad(utility);
			}
			return utility;
		}
	}

	public void initializeMovieReward() { initialized = true; }

	public void setMovieRewardSrcObject(GameObject source) { srcObject = source; }

	public bool isPreparedMovieReward() { return initialized && !IsPlaying; }

	public void playMovieReward()
	{
		if (!isPreparedMovieReward()) return;
		IsPlaying = true;
		Report(ADF_MovieStatus.START);
		Observable.Timer(TimeSpan.FromSeconds(MovieLength)).Subscribe(_ =>
		{
			IsPlaying = false;
			Report(ADF_MovieStatus.FINISH);
		});
	}

	private void Report(ADF_MovieStatus status)
	{
		if (srcObject != null) srcObject.SendMessage("MovieRewardCallback", new ArrayList { (int)status });
	}
}
