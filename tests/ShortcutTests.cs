/*
 * Checks the shortcuts that HelperLogiciel makes, retargets and removes, reading and writing them
 * through ShellShortcut. The constructor creates the Desktop folder. Dispose deletes the known
 * link names from the Desktop and from the root, then lets TempFolder clean Dir.
 */
using System;
using System.IO;
using Calnorio.Activation.UI.ShellLink;
using Calnorio.Security;
using Xunit;

namespace tests
{
    /// <summary>The links made, retargeted and removed.</summary>
    public class ShortcutTests : TempFolder
    {
        static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Dispose deletes only these names, so a test that makes a link with another name leaves
        /// it behind.
        /// </summary>
        static readonly string[] Links = { "Systela.lnk", "PAIExpert.lnk", "Cristal.lnk", "Activation Calnorio.lnk", "Other.lnk" };

        public ShortcutTests()
        {
            Directory.CreateDirectory(Desktop);
        }

        public override void Dispose()
        {
            // CreateShortCuts puts its Start-menu links at the root, the per-user Programs folder being empty here
            foreach (string link in Links)
            {
                File.Delete(Path.Combine(Desktop, link));
                File.Delete(Path.Combine("/", link));
            }
            base.Dispose();
        }

        HelperStamp NewStamp(string installDir, string wizard)
        {
            HelperStamp stamp = new HelperStamp();
            stamp.InstallDir = installDir;
            stamp.Wizard = wizard;
            stamp.Logiciels = new HelperLogiciel().DecrypteWizard(wizard, true, string.Empty);
            return stamp;
        }

        // target|working folder of a link, null when there is none
        static string Read(string folder, string name)
        {
            // Building the ShellShortcut writes nothing, so Read does not create the file whose
            // existence it checks.
            ShellShortcut link = new ShellShortcut(Path.Combine(folder, name));
            return File.Exists(Path.Combine(folder, name)) ? link.Path + "|" + link.WorkingDirectory : null;
        }

        /// <summary>
        /// Sets only the target, so the saved link has an empty working folder.
        /// </summary>
        static void Make(string folder, string name, string target)
        {
            ShellShortcut link = new ShellShortcut(Path.Combine(folder, name));
            link.Path = target;
            link.Save();
        }

        [Fact]
        public void FreshInstallMakesALinkPerProductAndTheActivationLink()
        {
            // The wizard decodes to Systela and PAIExpert. Their links point to Dir plus the
            // catalogue's ExeName, with Dir as the working folder.
            HelperStamp stamp = NewStamp(Dir, "FED40101SYAPIA");
            // An empty previous folder means a fresh install.
            HelperLogiciel.FinalizeSecure(stamp, string.Empty);
            Assert.Equal(Dir + "\\SYSTELA.EXE|" + Dir, Read(Desktop, "Systela.lnk"));
            Assert.Equal(Dir + "\\PAIEXPERT.EXE|" + Dir, Read(Desktop, "PAIExpert.lnk"));
            Assert.Equal(Dir + "\\Calnorio.Activation.UI.exe|" + Dir, Read(Desktop, "Activation Calnorio.lnk"));

            // Removes only the activation link; product links stay.
            HelperLogiciel.RemoveShortCutActivation();
            Assert.Null(Read(Desktop, "Activation Calnorio.lnk"));
            Assert.NotNull(Read(Desktop, "Systela.lnk"));

            // another vendor's link and the desktop itself stay
            Make(Desktop, "Other.lnk", "/opt/other/OTHER.EXE");
            // Removes both product links. Other.lnk, whose target lies outside Dir, stays.
            HelperLogiciel.RemovingShortCut(Dir, "Calnorio", "Systela");
            Assert.Null(Read(Desktop, "Systela.lnk"));
            Assert.Null(Read(Desktop, "PAIExpert.lnk"));
            Assert.NotNull(Read(Desktop, "Other.lnk"));
        }

        [Fact]
        public void UpdateRetargetsTheOldLinksAndMakesOnlyTheActivationLink()
        {
            string old = Path.Combine(Dir, "OLD");
            string sources = Path.Combine(old, "SOURCES");
            Directory.CreateDirectory(sources);
            File.WriteAllLines(Path.Combine(sources, "SETUP.DTA"), new[] { "0000", "FED40101SYA" });
            File.WriteAllText(Path.Combine(sources, "SYSTELA.EXE"), "exe");
            // An old Systela link into OLD\SOURCES, plus a Cristal link to an executable that does
            // not exist.
            Make(Desktop, "Systela.lnk", Path.Combine(sources, "SYSTELA.EXE"));
            Make(Desktop, "Cristal.lnk", Path.Combine(sources, "CRISTAL.EXE"));
            HelperStamp stamp = NewStamp(Path.Combine(Dir, "NEW"), "FED40101SYA");

            using (Previous.Repert(old, null))
            {
                // Inside the using block the update finds the old folder. After the update, the
                // same call gives an empty string, as checked at the end.
                Assert.Equal(old, HelperLogiciel.ProcessUpdateSecurity(stamp));
                // Passing the old folder makes this an update. The Systela link is pointed at the
                // new install, the Cristal link and the old executable are removed, the activation
                // link is made, and no Start-menu link appears at the root.
                HelperLogiciel.FinalizeSecure(stamp, old);
            }
            Assert.Equal(stamp.InstallDir + "\\SYSTELA.EXE|" + stamp.InstallDir, Read(Desktop, "Systela.lnk"));
            Assert.Null(Read(Desktop, "Cristal.lnk"));
            Assert.NotNull(Read(Desktop, "Activation Calnorio.lnk"));
            Assert.Null(Read("/", "Systela.lnk"));
            Assert.False(File.Exists(Path.Combine(sources, "SYSTELA.EXE")));
            Assert.Equal(string.Empty, HelperLogiciel.ProcessUpdateSecurity(stamp));
        }

        [Fact]
        public void ProductsTheLicenceNoLongerHoldsAreRemoved()
        {
            // the installer's folder in the all-users Programs folder that the shell32 stand-in answers
            string programs = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Programs");
            string menu = Path.Combine(programs, "Example Software House");
            // Records whether Programs existed before, so that finally deletes the whole folder
            // only when this test created it, and otherwise only the menu folder.
            bool made = !Directory.Exists(programs);
            Directory.CreateDirectory(menu);
            try
            {
                foreach (string file in new[] { "SYSTELA.EXE", "SYSTELA.EXE.config", "PAIEXPERT.EXE", "PAIEXPERT.EXE.config" })
                    File.WriteAllText(Path.Combine(Dir, file), file);
                Make(Desktop, "Systela.lnk", Dir + "\\SYSTELA.EXE");
                Make(Desktop, "PAIExpert.lnk", Dir + "\\PAIEXPERT.EXE");
                Make(menu, "PAIExpert.lnk", Dir + "\\PAIEXPERT.EXE");

                HelperStamp stamp = NewStamp(Dir, "FED40101SYA");
                // This wizard holds only Systela. PAIExpert's executable, its config and both of
                // its links are removed, and Systela's files and link stay.
                HelperLogiciel.RemoveSetByWizard(stamp.Logiciels, stamp);

                Assert.Equal(new[] { Path.Combine(Dir, "SYSTELA.EXE"), Path.Combine(Dir, "SYSTELA.EXE.config") }, Directory.GetFiles(Dir));
                Assert.NotNull(Read(Desktop, "Systela.lnk"));
                Assert.Null(Read(Desktop, "PAIExpert.lnk"));
                Assert.Null(Read(menu, "PAIExpert.lnk"));

                // without the installer's Start-menu folder
                Directory.Delete(menu, true);
                File.WriteAllText(Path.Combine(Dir, "PAIEXPERT.EXE"), "exe");
                // Without the Start-menu folder, the removal still deletes the executable.
                HelperLogiciel.RemoveSetByWizard(stamp.Logiciels, stamp);
                Assert.False(File.Exists(Path.Combine(Dir, "PAIEXPERT.EXE")));
            }
            finally
            {
                if (Directory.Exists(made ? programs : menu)) Directory.Delete(made ? programs : menu, true);
            }
        }
    }
}
