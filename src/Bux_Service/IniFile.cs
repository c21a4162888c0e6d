/*
 * Finds one value in an ini-style text file by section and key, rereading the whole file on each
 * call and returning the first match.
 */
using System;
using System.IO;

namespace CaldeDor
{
    /// <summary>
    /// Чтение ini-файла: строки [раздел] и ключ=значение
    /// </summary>
    public class IniFile
    {
        private string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public string IniReadValue(string Section, string Key)
        {
            string section = string.Empty;
            foreach (string line in File.ReadAllLines(path))
            {
                string s = line.Trim();
                // eq > 0 skips lines with no '=' and lines that start with it; section and key
                // compare ignoring case, so "DIR = /x/" under [Path_Bux] gives "/x/".
                int eq = s.IndexOf('=');
                if (s.StartsWith("[") && s.EndsWith("]")) section = s.Substring(1, s.Length - 2).Trim();
                else if (eq > 0 && String.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(s.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return s.Substring(eq + 1).Trim();
            }
            // An unmatched section or key gives an empty string.
            return string.Empty;
        }
    }
}
