/*
 * Shared string constants: the PlayerPrefs keys under which settings, flags, counter flags, items
 * and player position are saved, the opening-story flag name, and share text and store links, all
 * as static readonly fields.
 */
namespace EscapeGame.Common
{
    public static class Define
    {
        // セーブ
        public static readonly string PLAYERPREFS_KEY_SETTING = "SettingInfo";
        /// <summary>
        /// Saved data is looked up by these exact keys, so renaming one leaves earlier saves unread
        /// under the old name.
        /// </summary>
        public static readonly string PLAYERPREFS_KEY_FLAG = "Flags";
        public static readonly string PLAYERPREFS_KEY_COUNTER_FLAG = "CounterFlags";
        public static readonly string PLAYERPREFS_KEY_ITEM = "Items";
        public static readonly string PLAYERPREFS_KEY_POSITION = "PlayerPosition";

        // フラグ
        public static readonly string FLAG_OPENING = "OpeningStoryFinished";

        // SNSリンク
        public static readonly string TWEET_MESSAGE = "サンプルから無事に脱出できた！【脱出ゲーム】コワーキングからの脱出！\n[iOS]http://links.example/app_i\n [Android]http://links.example/app_a";
        /// <summary>
        /// Links come in pairs, one per platform, told apart by the IOS or ANDROID suffix.
        /// </summary>
        public static readonly string OTHERAPP1_IOS = "itms://itunes.com/apps/sampledeveloper";
        public static readonly string OTHERAPP1_ANDROID = "market://search?q=pub:Sample-Lab";
        public static readonly string OTHERAPP2_IOS = "itms-apps://itunes.apple.com/jp/artist/sample-artist/id000000000";
        public static readonly string OTHERAPP2_ANDROID = "https://play.google.com/store/apps/developer?id=Sample+Developer";
        public static readonly string BRIRETEC_HP = "https://coworking.example/";
        // 別作品との連動
        public static readonly string STORE_URL_IOS = "http://links.example/app_i";
        public static readonly string STORE_URL_ANDROID = "http://links.example/app_a";
    }
}
