/*
 * Keeps a list of key/value game options in which an entry marked Must is locked. AddOption
 * inserts a new key or updates an existing one, while ReplaceOption only updates keys that already
 * exist. Both leave a locked entry untouched until ResetMust clears every lock. GetOptionValue
 * looks up a key and returns its value. Keys are compared exactly, and the first match is the one
 * used.
 */
using System.Collections.Generic;
using ClientCore;
using Newtonsoft.Json;

namespace CncElectron.Entities
{
    public class GameOptionDTO
    {
        [JsonProperty(PropertyName = "optionInfos")]
        public List<GameOptionInfo> OptionInfos { get; set; }

        public GameOptionDTO()
        {
            OptionInfos = new List<GameOptionInfo>();
        }

        /// <summary>
        /// Example: AddOption("a","1",true) followed by AddOption("a","2") keeps "1", because the
        /// first call locked the entry. A null list or a null or empty key makes the call do
        /// nothing.
        /// </summary>
        public void AddOption(string key, string value, bool must = false)
        {
            if (OptionInfos == null || string.IsNullOrEmpty(key)) return;

            // An existing key is updated in place and never appended a second time, so this method
            // adds no duplicate keys.
            if (OptionInfos.Exists(a => a.Key == key))
            {
                var find = OptionInfos.Find(a => a.Key == key);
                if (find.Must) return;
                find.Value = value;
                find.Must = must;
            }
            else
            {
                var info = new GameOptionInfo();
                info.Key = key;
                info.Value = value;
                info.Must = must;
                OptionInfos.Add(info);
            }
        }

        /// <summary>
        /// Unlike AddOption, an unknown key is dropped silently rather than added.
        /// </summary>
        public void ReplaceOption(string key, string value, bool must = false)
        {
            if (OptionInfos == null || string.IsNullOrEmpty(key)) return;

            if (OptionInfos.Exists(a => a.Key == key))
            {
                var find = OptionInfos.Find(a => a.Key == key);
                if (find.Must) return;
                find.Value = value;
                find.Must = must;
            }
        }

        /// <summary>
        /// Clears every lock, so later AddOption or ReplaceOption calls can overwrite those values
        /// again.
        /// </summary>
        public void ResetMust()
        {
            foreach (var info in OptionInfos)
            {
                if (info.Must)
                {
                    info.Must = false;
                }
            }
        }

        public string GetOptionValue(string key)
        {
            // Returns null for a null list, a null or empty key, or a key that no entry has.
            return OptionInfos == null || string.IsNullOrEmpty(key)
                ? null
                : OptionInfos.Find(a => a.Key.Equals(key))?.Value;
        }
    }

    public class GameOptionInfo
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "valueType")]
        public ConifgValueType ValueType { get; set; }

        [JsonProperty(PropertyName = "cnValue")]
        public string CnValue { get; set; }
        /// <summary>
        /// The lock flag that AddOption and ReplaceOption check before they overwrite a value.
        /// </summary>
        [JsonProperty("must")]
        public bool Must { get; set; }
    }
}
