/*
 * Wraps one key of an IniFile as a typed value: the constructor reads and converts it once, and
 * Write puts the current Value back into the IniFile's map.
 */
using System;
using System.Globalization;
using ClientCore.FileUtils;

namespace ClientCore.Settings
{
    /// <summary>
    /// 设置文件中的一个键：读取时转换为 T，无法转换时取默认值；Value 由 SaveSettings 写回
    /// </summary>
    public class IniSetting<T>
    {
        private readonly string section;
        private readonly string key;

        public IniSetting(IniFile iniFile, string section, string key, T defaultValue)
        {
            this.section = section;
            this.key = key;
            Value = defaultValue;
            var text = iniFile.GetStringValue(section, key, null);
            try
            {
                if (text != null)
                {
                    // Convert.ChangeType with the invariant culture turns "0.5" into 0.5 for a
                    // double, but for a bool only "true" or "false" convert; "1" throws, is logged
                    // and leaves the default.
                    Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                LoggerHelp.Warn($"setting {section}.{key} is invalid:{text}");
            }
        }

        public T Value { get; set; }

        internal void Write(IniFile iniFile)
        {
            // Booleans are written as "True"/"False", which ChangeType reads back; a null string
            // value is written as empty.
            iniFile.SetStringValue(section, key, Convert.ToString(Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Lets a setting stand in for its value, e.g. as a bool condition; a null setting throws
        /// NullReferenceException here.
        /// </summary>
        public static implicit operator T(IniSetting<T> setting)
        {
            return setting.Value;
        }
    }
}
