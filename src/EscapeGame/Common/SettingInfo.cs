/*
 * Serializable volume settings for background music and sound effects, with an on/off view of the
 * effect volume.
 */
using UnityEngine;
using System;

namespace EscapeGame.Common
{
    /// <summary>
    /// 設定情報
    /// </summary>
    [Serializable]
    public class SettingInfo
    {
        [SerializeField]
        private float bgmVolume;

        [SerializeField]
        private float seVolume;

        public float BgmVolume { get { return bgmVolume; } set { bgmVolume = value; } }

        public float SeVolume { get { return seVolume; } set { seVolume = value; } }

        public bool IsSeVolumeOn
        {
            get
            {
                // 0.1 or below counts as off, so 0.05 reads off and 0.5 reads on.
                return seVolume > 0.1f;
            }
        }

        public void SetSeVolumeOn()
        {
            // Turning on always restores 0.5, not the earlier level.
            seVolume = 0.5f;
        }

        public void SetSeVolumeOff()
        {
            seVolume = 0f;
        }
    }
}
