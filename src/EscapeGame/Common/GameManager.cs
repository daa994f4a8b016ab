/*
 * Lazily created singleton that survives scene loads and owns the player's settings. The first
 * read of Instance builds a GameObject, adds this component, creates the sound manager and loads
 * settings, then marks it DontDestroyOnLoad. Start checks every frame for InitializedEvent
 * handlers. Setting changes persist only after SaveData is called.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;

namespace EscapeGame.Common
{
    /// <summary>
    /// ゲーム全体の管理
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public event Action InitializedEvent;

        public SettingInfo SettingInfo
        {
            get
            {
                return settingInfo;
            }
        }
        
        private static GameManager instance;

        private SettingInfo settingInfo;

        public static GameManager Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as missing, so a
                // fresh one is built.
                if (instance == null)
                {
                    instance = new GameObject(typeof(GameManager).ToString()).AddComponent<GameManager>();
                    instance.Initialize();
                    DontDestroyOnLoad(instance);
                }

                return instance;
            }
        }

        public void Initialize()
        {
            SingletonMonoBehaviour<SoundManager>.CreateInstance();

            LoadData();
        }

        private void Start()
        {
            this.UpdateAsObservable()
                .Where(_ => InitializedEvent != null)
                .Subscribe(_ =>
                {
                    InitializedEvent();
                    // Clearing the event after the call makes each handler run once, on the first
                    // frame after it was added.
                    InitializedEvent = null;
                });
        }

        public void LoadData()
        {
            settingInfo = PlayerPrefsUtils.LoadClass<SettingInfo>(Define.PLAYERPREFS_KEY_SETTING);
            // With no saved settings, both volumes start at 0.5.
            if (settingInfo == null)
            {
                settingInfo = new SettingInfo();
                settingInfo.BgmVolume = 0.5f;
                settingInfo.SeVolume = 0.5f;
            }
        }

        public void SaveData()
        {
            PlayerPrefsUtils.SaveClass<SettingInfo>(Define.PLAYERPREFS_KEY_SETTING, settingInfo);
        }
    }
}
