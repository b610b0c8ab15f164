using IWshRuntimeLibrary;

namespace Calnorio.Activation.UI.ShellLink
{
    /// <summary>
    /// Raccourci (.lnk) écrit par l'objet raccourci de Windows Script Host
    /// </summary>
    public class ShellShortcut
    {
        private IWshShortcut _link;

        public ShellShortcut(string linkPath)
        {
            WshShell shell = new WshShellClass();
            _link = (IWshShortcut)shell.CreateShortcut(linkPath);
        }

        /// <summary>
        /// Cible du raccourci
        /// </summary>
        public string Path
        {
            get { return _link.TargetPath; }
            set { _link.TargetPath = value; }
        }

        public string WorkingDirectory
        {
            get { return _link.WorkingDirectory; }
            set { _link.WorkingDirectory = value; }
        }

        public void Save()
        {
            _link.Save();
        }
    }
}
