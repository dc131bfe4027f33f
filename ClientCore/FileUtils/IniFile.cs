/*
 * Keeps an INI file in memory as a case-insensitive map of sections to case-insensitive key/value
 * maps. The constructor parses the file once, getters read the map, setters change only the map,
 * and WriteIniFile rewrites the whole file from it. A missing file gives an empty map, and a later
 * write creates it. The maps have no locking, so callers sharing an instance serialize access
 * themselves, as UserIniSettings does with a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ClientCore.FileUtils
{
    /// <summary>
    /// INI 文件：[节] 与 键=值，名称不区分大小写，以 ; 开头的行为注释（写回时不保留）
    /// </summary>
    public class IniFile
    {
        private readonly string filePath;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string filePath)
        {
            this.filePath = filePath;
            if (!File.Exists(filePath))
            {
                return;
            }
            Dictionary<string, string> section = null;
            foreach (var rawLine in File.ReadAllLines(filePath))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(';'))
                {
                    continue;
                }
                // A repeated header such as [Game] gets the existing map back from GetSection, so
                // both blocks merge and a later duplicate key wins.
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = GetSection(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                // Splits at the first '=', so "Path=a=b" stores key Path with value "a=b".
                int index = line.IndexOf('=');
                // Lines with no '=' or starting with '=' are skipped, as are key lines that appear
                // before any section header.
                if (section != null && index > 0)
                {
                    section[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
        }

        private Dictionary<string, string> GetSection(string name)
        {
            if (!sections.TryGetValue(name, out var section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                sections[name] = section;
            }
            return section;
        }

        public string GetStringValue(string section, string key, string defaultValue)
        {
            return sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public int GetIntValue(string section, string key, int defaultValue)
        {
            return Conversions.IntFromString(GetStringValue(section, key, null), defaultValue);
        }

        public bool GetBooleanValue(string section, string key, bool defaultValue)
        {
            return Conversions.BooleanFromString(GetStringValue(section, key, null), defaultValue);
        }

        public void SetStringValue(string section, string key, string value)
        {
            // Null becomes empty, so a write never yields a null value; the section is created if
            // missing.
            GetSection(section)[key] = value ?? string.Empty;
        }

        public void SetIntValue(string section, string key, int value)
        {
            SetStringValue(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteIniFile()
        {
            WriteIniFile(filePath);
        }

        public void WriteIniFile(string path)
        {
            var text = new StringBuilder();
            foreach (var section in sections)
            {
                // Each section is written as its header, then its key=value lines, then a blank
                // line.
                text.Append('[').Append(section.Key).Append(']').AppendLine();
                foreach (var pair in section.Value)
                {
                    text.Append(pair.Key).Append('=').Append(pair.Value).AppendLine();
                }
                text.AppendLine();
            }
            // GetFullPath comes first so a bare file name still yields a directory;
            // CreateDirectory does nothing if the directory already exists.
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, text.ToString());
        }
    }
}
