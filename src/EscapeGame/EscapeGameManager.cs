/*
 * Scene entry point. On start it hooks Initialize to GameManager's initialized event, prepares
 * movie ads and hides the ad confirmation popup. Initialize wires the turn and hint buttons,
 * initializes the game managers, and starts the opening story the first time the game runs. A hint
 * costs a movie ad: the hint button opens the confirmation popup, and the watch button closes it
 * and passes StartHint to PlayMovieAds as its callback.
 */
using DG.Tweening;
using EscapeGame.Common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;

namespace EscapeGame
{
    public class EscapeGameManager : MonoBehaviour
    {
        [SerializeField]
        private Button turnLeftButton = default(Button);

        [SerializeField]
        private Button turnRightButton = default(Button);

        [SerializeField]
        private Button hintButton = default(Button);

        [SerializeField]
        private Button closeConfirmMovieButton = default(Button);

        [SerializeField]
        private Button watchMoviewButton = default(Button);

        [SerializeField]
        private RectTransform confirmWatchMoviePopupTr = default(RectTransform);

        private void Start()
        {
            GameManager.Instance.InitializedEvent += Initialize;

            //広告の初期化
            EscapeGame.Common.AdManager.Instance.InitializeMovieAds();
            confirmWatchMoviePopupTr.gameObject.SetActive(false);
        }

        private void Initialize()
        {
            TapEffectManager.Instance.IsActive = true;
            Screen.orientation = ScreenOrientation.Portrait;
            TransitionManager.FadeIn(null);

            // The turn buttons have no throttle, so every tap moves the view.
            turnLeftButton.OnClickAsObservable()
                .Subscribe(x =>
                {
                    EscapeGameStageManager.Instance.MoveToLeft();
                });

            turnRightButton.OnClickAsObservable()
                .Subscribe(x =>
                {
                    EscapeGameStageManager.Instance.MoveToRight();
                });

            //ヒントボタンが押されたら条件に沿ったヒントを出す(60フレームデバウンス)
            hintButton.OnClickAsObservable()
                .ThrottleFirstFrame(60, FrameCountType.Update)
                .Subscribe(x =>
                {
                    confirmWatchMoviePopupTr.gameObject.SetActive(true);
                });

            watchMoviewButton.OnClickAsObservable()
                .ThrottleFirstFrame(60, FrameCountType.Update)
                .Subscribe(x =>
                {
                    confirmWatchMoviePopupTr.gameObject.SetActive(false);
                    // The 60-frame throttle above ignores repeat taps, so a double tap does not
                    // request a second ad.
                    EscapeGame.Common.AdManager.Instance.PlayMovieAds(() =>
                    {
                        EscapeGameHintManager.Instance.StartHint();
                    });
                });

            closeConfirmMovieButton.OnClickAsObservable()
                .ThrottleFirstFrame(60, FrameCountType.Update)
                .Subscribe(x =>
                {
                    confirmWatchMoviePopupTr.gameObject.SetActive(false);
                });

            // The opening check below relies on FlagManager having loaded saved flags here. If the
            // check ran earlier, every flag would read as absent and the opening would replay.
            EscapeGameStoryManager.Instance.Initialize();
            EscapeGameFlagManager.Instance.Initialize();
            EscapeGameItemManager.Instance.Initialize();
            EscapeGameStageManager.Instance.Initialize();
            EscapeGameHintManager.Instance.Initialize();
            EscapeGameEffectManager.Instance.Initialize();

            //OP始まってなければ始める
            if (!EscapeGameFlagManager.Instance.HasFlag(Define.FLAG_OPENING))
            {
                EscapeGameStoryManager.Instance.StartScript("Opening");
                // AddFlag saves immediately, so the opening plays only once across launches.
                EscapeGameFlagManager.Instance.AddFlag(Define.FLAG_OPENING);
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            //再開したらインタースティシャル広告表示
            if (!pauseStatus)
            {
                // pauseStatus is false when the app returns to the foreground.
                EscapeGame.Common.AdManager.Instance.ShowInterstitialAds();
            }
        }
    }
}
