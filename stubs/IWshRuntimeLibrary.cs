// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary), which has no COM server
// here: a shortcut is a plain text file of its fields, one "Name=value" a line.
using System.Collections.Generic;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass : WshShell
    {
        /// <summary>
        /// Accepts any path. The Windows Script Host object rejects a shortcut path that does not
        /// end in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        public WshShortcut(string path)
        {
            _path = path;
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) _fields[line.Substring(0, i)] = line.Substring(i + 1);
                }
        }

        public string TargetPath { get { return Get("TargetPath"); } set { _fields["TargetPath"] = value; } }
        public string WorkingDirectory { get { return Get("WorkingDirectory"); } set { _fields["WorkingDirectory"] = value; } }
        public string IconLocation { get { return Get("IconLocation"); } set { _fields["IconLocation"] = value; } }

        private string Get(string name)
        {
            string value;
            return _fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        public void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> p in _fields) lines.Add(p.Key + "=" + p.Value);
            File.WriteAllLines(_path, lines);
        }
    }
}
