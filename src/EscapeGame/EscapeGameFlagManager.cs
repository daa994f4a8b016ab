/*
 * Stores game-progress flags in two maps that persist through PlayerPrefsUtils. Plain flags are
 * only ever set to true; numeric flags are those whose names appear in the Inspector-configured
 * counter list. AddFlag parses comma-separated entries and sends each one to a running counter, a
 * step-by-step sequence or the plain map, then saves both maps. HasFlag answers "name" or
 * "name=number" queries against the same maps. Initialize must run before any query, because until
 * LoadData fills the maps every flag reads as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using EscapeGame.Common;

namespace EscapeGame
{
    public class EscapeGameFlagManager : SingletonMonoBehaviour<EscapeGameFlagManager>
    {
        /// <summary>
        /// One Inspector entry that declares a flag name as numeric; isSequential selects
        /// step-ordered behaviour instead of a free counter.
        /// </summary>
        [Serializable]
        private class CounterFlag
        {
            [SerializeField]
            private string flagName;

            [SerializeField]
            private bool isSequential = default(bool);

            public string FlagName
            {
                get
                {
                    return flagName;
                }
            }

            public bool IsSequential
            {
                get
                {
                    return isSequential;
                }
            }
        }

        /// <summary>
        /// Flag names not listed here are treated as plain flags by both AddFlag and HasFlag.
        /// </summary>
        [SerializeField]
        private List<CounterFlag> counterFlagList = new List<CounterFlag>();

        /// <summary>
        /// Plain flags; a key that is present always maps to true, since AddFlag writes only true.
        /// </summary>
        private Dictionary<string, bool> flagDict = new Dictionary<string, bool>();
        /// <summary>
        /// Shared by counter and sequential flags, keyed by the bare flag name.
        /// </summary>
        private Dictionary<string, int> flagCounterDict = new Dictionary<string, int>();

        public void Initialize()
        {
            LoadData();
        }

        /// <summary>
        /// カウンターフラグの判定
        /// </summary>
        /// <returns><c>true</c>, if counter flag was ised, <c>false</c> otherwise.</returns>
        /// <param name="flagName">Flag name.</param>
        private bool IsCounterFlag(string flagName)
        {
            // Scans the list linearly on each call. If a name is listed both ways, AddFlag treats
            // it as a counter because that check comes first.
            return counterFlagList.Any(x => x.FlagName.Equals(flagName) && !x.IsSequential);
        }

        /// <summary>
        /// 順序フラグの判定
        /// </summary>
        /// <returns><c>true</c>, if counter flag was ised, <c>false</c> otherwise.</returns>
        /// <param name="flagName">Flag name.</param>
        private bool IsSequentialFlag(string flagName)
        {
            return counterFlagList.Any(x => x.FlagName.Equals(flagName) && x.IsSequential);
        }

        public void AddFlag(string flags)
        {
            // Blank entries, such as those from "a,,b" or a trailing comma, are skipped below.
            string[] flagArray = flags.Split(',');
            foreach (string flag in flagArray)
            {
                if (!string.IsNullOrEmpty(flag))
                {
                    // Match takes the first run of name characters, so anything before it is
                    // ignored. Digits count as name characters, so "coin5" is read as a name with
                    // no sign and no number. The sign group takes any mix of =, - and +, and num
                    // may be empty.
                    Regex regex = new Regex(@"(?<flag>[a-zA-Z0-9_]+)(?<sign>[=\-\+]*)(?<num>[0-9]*)");
                    Match match = regex.Match(flag);
                    string flagName = match.Groups["flag"].Value;
                    string sign = match.Groups["sign"].Value;
                    string number = match.Groups["num"].Value;

                    // Counter flags keep a running total: "key+2" or "key=+2" adds, "key-2"
                    // subtracts and "key=2" sets; a new counter starts from 0.
                    if (IsCounterFlag(flagName))
                    {
                        // A counter entry with no digits, such as "coin+", leaves number empty,
                        // and int.Parse throws.
                        int num = int.Parse(number);
                        //// 辞書にすでに値が登録されていれば、現在の値と合算、登録されていなければ、数値をそのまま登録
                        if (flagCounterDict.ContainsKey(flagName))
                        {
                            if (sign.Equals("+") || sign.Equals("=+"))
                            {
                                flagCounterDict[flagName] += num;
                            }
                            else if (sign.Equals("="))
                            {
                                flagCounterDict[flagName] = num;
                            }
                            else
                            {
                                // Any other sign, such as "-" or "=-", subtracts: a stored 3 with
                                // "coin-5" gives -2.
                                flagCounterDict[flagName] -= num;
                            }
                        }
                        else
                        {
                            if (sign.Equals("+") || sign.Equals("=+") || sign.Equals("="))
                            {
                                flagCounterDict[flagName] = num;
                            }
                            else
                            {
                                // A first entry with a minus sign starts the counter negative; for
                                // example, "coin-2" stores -2.
                                flagCounterDict[flagName] = -num;
                            }
                        }
                    }
                    else if (IsSequentialFlag(flagName))
                    {
                        // Sequential flags ignore the sign; only the step number matters.
                        int num = int.Parse(number);

                        //// 辞書にすでに値が登録されていれば、値が求めるものかどうか
                        if (flagCounterDict.ContainsKey(flagName))
                        {
                            // The value advances only on the next step: with 2 stored, "lock=3"
                            // gives 3 and "lock=5" resets to 0, while "lock=1" restarts at 1 from
                            // any state.
                            if (flagCounterDict[flagName] == num - 1)
                            {
                                flagCounterDict[flagName] = num;
                            }
                            else if (num == 1)
                            {
                                flagCounterDict[flagName] = 1;
                            }
                            else
                            {
                                flagCounterDict[flagName] = 0;
                            }
                        }
                        else
                        {
                            // A new sequence starts only at step 1; any other first step records
                            // 0.
                            if (num == 1)
                            {
                                flagCounterDict[flagName] = 1;
                            }
                            else
                            {
                                flagCounterDict[flagName] = 0;
                            }
                        }
                    }
                    else
                    {
                        // Stored under the parsed name, so "door!" is saved as "door".
                        flagDict[flagName] = true;
                    }
                }
            }

            // Saves once after the whole list rather than once per entry.
            SaveData();
            ShowAllFlags();
        }

        public void DeleteFlag(string flags)
        {
            string[] flagArray = flags.Split(',');
            foreach (string flag in flagArray)
            {
                if (!string.IsNullOrEmpty(flag))
                {
                    // Entries are used as keys verbatim, without the regex parse, so only bare
                    // names such as "coin" remove anything; "coin=2" removes nothing.
                    flagDict.Remove(flag);
                    flagCounterDict.Remove(flag);
                }
            }

            SaveData();
            ShowAllFlags();
        }

        public bool HasFlag(string flag)
        {
            // The pattern needs "=" after the name. A bare "door" does not match, so flagName is
            // empty.
            Regex regex = new Regex(@"(?<flag>[a-zA-Z0-9_]+)=(?<num>[0-9]*)");
            Match match = regex.Match(flag);
            string flagName = match.Groups["flag"].Value;
            string number = match.Groups["num"].Value;

            if (IsCounterFlag(flagName) || IsSequentialFlag(flagName))
            {
                if (flagCounterDict.ContainsKey(flagName))
                {
                    // Compares text, so "coin=4" matches a stored 4 but "coin=04" does not. A
                    // negative total never matches, because num takes no minus sign.
                    if (flagCounterDict[flagName].ToString().Equals(number))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Plain flags are looked up by the whole query string. A counter name queried
                // without "=number" lands here and reads false, since AddFlag never puts counter
                // names in the plain map.
                if (flagDict.ContainsKey(flag))
                {
                    return flagDict[flag];
                }
            }

            return false;
        }

        public void DeleteAllFlags()
        {
            // Clears the stored prefs only. The in-memory maps keep their values, and the next
            // SaveData writes them back.
            PreviewLabs.PlayerPrefs.DeleteAll();
        }

        public void SaveData()
        {
            PlayerPrefsUtils.SaveDict<string, bool>(Define.PLAYERPREFS_KEY_FLAG, flagDict);
            PlayerPrefsUtils.SaveDict<string, int>(Define.PLAYERPREFS_KEY_COUNTER_FLAG, flagCounterDict);
        }

        public void LoadData()
        {
            // Replaces both maps, discarding anything added before loading.
            flagDict = PlayerPrefsUtils.LoadDict<string, bool>(Define.PLAYERPREFS_KEY_FLAG);
            flagCounterDict = PlayerPrefsUtils.LoadDict<string, int>(Define.PLAYERPREFS_KEY_COUNTER_FLAG);

            ShowAllFlags();
        }

        public void ShowAllFlags()
        {
        }
    }
}
