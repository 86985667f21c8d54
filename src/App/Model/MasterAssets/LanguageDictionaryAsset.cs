/*
 * Unity serializes List fields but not Dictionary ones, so this ScriptableObject keeps string
 * pairs in two lists matched by index. Add keeps the lists aligned, and RegisterDictionary copies
 * the pairs into a caller's dictionary without overwriting.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace App.Model.MasterAssets
{
    public class LanguageDictionaryAsset : ScriptableObject
    {
        [SerializeField]
        private List<string> keys = new List<string>();
        [SerializeField]
        private List<string> values = new List<string>();

        public void RegisterDictionary(ref Dictionary<string, string> dictionary)
        {
            var duplicatedKeys = new List<string>();
            // values[i] is read with the same index, so the lists must stay equal in length, which
            // Add maintains.
            for (int i = 0; i < keys.Count(); ++i)
            {
                // 重複しないものは追加，重複しているものはログに出力
                if (dictionary.ContainsKey(keys[i]))
                {
                    // Existing entries win: a key already present, from the caller or an earlier
                    // pair here, is skipped and kept for the warning.
                    duplicatedKeys.Add(keys[i]);
                }
                else
                {
                    dictionary.Add(keys[i], values[i]);
                }
            }

            if (duplicatedKeys.Any())
            {
                string logText = "keyが重複しています。" + System.Environment.NewLine + string.Join(System.Environment.NewLine, duplicatedKeys.ToArray());
                // One warning lists every skipped key, one per line; nothing is logged when no key
                // repeats.
                UnityEngine.Debug.LogWarning(logText);
            }
        }

        public void Clear()
        {
            this.keys.Clear();
            this.values.Clear();
        }

        public void Add(string k, string v)
        {
            keys.Add(k);
            values.Add(v);
        }
    }
}
