using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calnorio.Common
{
    /// <summary>
    /// Lecture et écriture d'un fichier .ini (PARAM.DTA), sans l'API de profil de Windows
    /// </summary>
    public class HelperIniFile
    {
        private string _path;

        public HelperIniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Ecrit la clé dans la section, le reste du fichier est conservé
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = new List<string>();
            if (File.Exists(_path))
                lines.AddRange(File.ReadAllLines(_path, Encoding.Default));

            int start = FindSection(lines, section);
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                // la clé existante, sinon après la dernière ligne non vide de la section
                int found = -1;
                int end = start;
                for (int i = start + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
                {
                    if (IsKey(lines[i], key))
                        found = i;
                    if (lines[i].Trim() != string.Empty)
                        end = i;
                }
                if (found >= 0)
                    lines[found] = key + "=" + value;
                else
                    lines.Insert(end + 1, key + "=" + value);
            }
            File.WriteAllLines(_path, lines.ToArray(), Encoding.Default);
        }

        /// <summary>
        /// Lit la clé dans la section, vide si absente
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string IniReadValue(string section, string key)
        {
            if (!File.Exists(_path))
                return string.Empty;

            List<string> lines = new List<string>(File.ReadAllLines(_path, Encoding.Default));
            int start = FindSection(lines, section);
            for (int i = start + 1; start >= 0 && i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                if (IsKey(lines[i], key))
                    return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            }
            return string.Empty;
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsKey(string line, string key)
        {
            int i = line.IndexOf('=');
            return i > 0 && string.Equals(line.Substring(0, i).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
