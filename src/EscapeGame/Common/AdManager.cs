/*
 * Wraps the Nend and Adfurikun ad SDKs behind one object that persists across scenes. Instance
 * creates that object from a Resources prefab on first use. Initialize places the banner and
 * interstitial prefabs under it and shows the banners. The movie-reward methods start a rewarded
 * video, and its status callback is handled back here. isMoviePlaying is set when a video starts
 * and cleared on failure or finish, and interstitials are suppressed while it is set. Initialize
 * must run before ShowBannarAds or HideBannarAds, because the two banner references are only
 * assigned there.
 */
using UnityEngine;
using System;
using NendUnityPlugin.AD;

namespace EscapeGame.Common
{
    /// <summary>
    /// 広告管理
    /// </summary>
    public class AdManager : MonoBehaviour
    {
        [SerializeField]
        private Transform adfurikunBannerPrefabTr;

        [SerializeField]
        private Transform nendBannerHeaderPrefabTr;

        [SerializeField]
        private Transform nendBannerFooterPrefabTr;

        [SerializeField]
        private Transform nendInterstitialPrefabTr;

        /// <summary>
        /// Assigned only by Initialize, so it is null until then.
        /// </summary>
        private NendAdBanner nendHeaderBanner;

        private NendAdBanner nendFooterBanner;

        /// <summary>
        /// True from a successful PlayMovieAds call until the status callback reports FAILURE or
        /// FINISH.
        /// </summary>
        private bool isMoviePlaying;

        private static AdManager instance;

        public Action OnMovieAdFinished { get; set; }

        public static AdManager Instance
        {
            get
            {
                // The first access loads the AdManager prefab from Resources and instantiates it.
                // DontDestroyOnLoad keeps that copy across scene loads, so later accesses return
                // it.
                if (instance == null)
                {
                    instance = Instantiate(Resources.Load<AdManager>("AdManager"));
                    DontDestroyOnLoad(instance);
                }

                return instance;
            }
        }

        public void Initialize()
        {
            Instantiate(adfurikunBannerPrefabTr, transform, false);

            var nendBannerHeaderTr = Instantiate(nendBannerHeaderPrefabTr, transform, false);
            var nendBannerFooterTr = Instantiate(nendBannerFooterPrefabTr, transform, false);
            Instantiate(nendInterstitialPrefabTr, transform, false);

            nendHeaderBanner = nendBannerHeaderTr.GetComponent<NendAdBanner>();
            nendFooterBanner = nendBannerFooterTr.GetComponent<NendAdBanner>();

            ShowBannarAds();

            NendAdInterstitial.Instance.Load("YOUR_NEND_API_KEY", "YOUR_NEND_SPOT_ID");
        }

        public void ShowBannarAds()
        {
            nendHeaderBanner.Show();
            nendFooterBanner.Show();
        }

        public void HideBannarAds()
        {
            nendHeaderBanner.Hide();
            nendFooterBanner.Hide();
        }

        public void ShowInterstitialAds()
        {
            // Interstitials are skipped while a rewarded video is playing.
            if (isMoviePlaying) { return; }

            NendAdInterstitial.Instance.Show();
        }

        void AdfurikunIntersAdClose(int index)
        {
        }

        void AdfurikunIntersAdCustomClose(int index)
        {
        }

        void AdfurikunIntersAdNotDisplayed(int index)
        {
            Debug.Log("■Inters closed.");
        }

        public void InitializeMovieAds()
        {
            AdfurikunMovieRewardUtility.instance.initializeMovieReward();
            // Registers this object's gameObject with the reward utility as the source object for
            // movie reward events.
            AdfurikunMovieRewardUtility.instance.setMovieRewardSrcObject(gameObject);
        }

        /// <summary>
        /// When no reward video is prepared, nothing happens and onMovieFinished is neither stored
        /// nor called.
        /// </summary>
        public void PlayMovieAds(Action onMovieFinished)
        {
            if (AdfurikunMovieRewardUtility.instance.isPreparedMovieReward())
            {
                AdfurikunMovieRewardUtility.instance.playMovieReward();
                isMoviePlaying = true;

                OnMovieAdFinished = onMovieFinished;
            }
        }

        private void MovieRewardCallback(System.Collections.ArrayList vars)
		{
			Debug.Log("●MovieCallback");
			// The first entry of vars is read as the status code and cast to ADF_MovieStatus.
			int status = (int)vars[0];

			switch ((AdfurikunMovieRewardUtility.ADF_MovieStatus)status) 
			{
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARE_SUCCESS:
				// prepareに成功した時
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARE_FAILURE:
				// prepareに失敗した時
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.START:
				// 動画が再生された時
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.FAILURE:
				// 動画再生に失敗した時
				isMoviePlaying = false;
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.FINISH:
				// 動画が終了した時
				Screen.orientation = ScreenOrientation.Portrait;
				isMoviePlaying = false;

                // The stored callback is not cleared here, so it stays set until the next
                // successful PlayMovieAds replaces it.
                if (OnMovieAdFinished != null)
                {
                    OnMovieAdFinished();
                }
				break;
			default:
				break;
			}
		}
	}
}
