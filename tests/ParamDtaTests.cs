/*
 * Checks how HelperLogiciel.TryUpdateParamDta builds FIC01\PARAM.DTA in three cases: seeded for a
 * new local data folder, written in the data folder for a network path, and copied from a previous
 * folder then updated. Also checks how the wizard is read from SETUP.DTA and how IsMsiIFCExpert
 * responds to ProductCode. Every test works under Dir from TempFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calnorio.Common;
using Calnorio.Security;
using Xunit;

namespace tests
{
    /// <summary>FIC01\PARAM.DTA and the files beside it.</summary>
    public class ParamDtaTests : TempFolder
    {
        /// <summary>
        /// Install folder Dir\INSTALL with FIC01 already created. The wizard "FED40201SYA" is
        /// decoded with an empty server code.
        /// </summary>
        HelperStamp NewStamp(string dataDir)
        {
            HelperStamp stamp = new HelperStamp();
            stamp.InstallDir = Path.Combine(Dir, "INSTALL");
            stamp.DataDir = dataDir;
            stamp.Logiciels = new HelperLogiciel().DecrypteWizard("FED40201SYA", true, "");
            Directory.CreateDirectory(Path.Combine(stamp.InstallDir, "FIC01"));
            return stamp;
        }

        [Fact]
        public void NewLocalDataFolderGetsSeededParameters()
        {
            // DataDir ends with a backslash here but not in the copy test. Both give a single
            // separator before FIC01.
            HelperStamp stamp = NewStamp(Path.Combine(Dir, "DATA") + "\\");
            HelperLogiciel.TryUpdateParamDta(string.Empty, stamp);

            HelperIniFile ini = new HelperIniFile(stamp.InstallDir + "\\FIC01\\PARAM.DTA");
            // The two seeded product lines differ only in their second field, 008 against 007.
            Assert.Equal("255,008,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,", ini.IniReadValue("COMPOSANTS", "SY00"));
            Assert.Equal("255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,", ini.IniReadValue("COMPOSANTS", "PT00"));
            Assert.Equal("2,,,,,", ini.IniReadValue("COMPOSANTS", "VERSION"));
            Assert.Equal("SELRIREN,,,,,,,,,,,,,,,,", ini.IniReadValue("COMPOSANTS", "USER"));
            // A local data folder gets no RESEAU key at all, not a 0.
            Assert.Equal(string.Empty, ini.IniReadValue("COMPOSANTS", "RESEAU"));
            // Gives the data folder's FIC01, not the install folder's.
            Assert.Equal(Path.Combine(Dir, "DATA") + "\\FIC01", HelperLogiciel.GetFIC01From(stamp.InstallDir));
        }

        [Fact]
        public void NetworkDataFolderIsWrittenThereAsDistant()
        {
            // \\tmp\name is a network path to the code, and /tmp/name to this machine
            string network = "\\" + Path.Combine(Dir, "NET").Replace('/', '\\');
            // For example, Dir "/tmp/t" gives network "\\tmp\t\NET". It starts with two
            // backslashes, so HelperUNC.GetValue calls it a network path. Its FIC01 is created
            // first so the file can be written there.
            Directory.CreateDirectory(Path.Combine(Dir, "NET", "FIC01"));
            HelperLogiciel.TryUpdateParamDta(string.Empty, NewStamp(network));

            HelperIniFile ini = new HelperIniFile(Path.Combine(Dir, "NET", "FIC01", "PARAM.DTA"));
            Assert.Equal("1", ini.IniReadValue("COMPOSANTS", "RESEAU"));
            Assert.Equal(network + "\\FIC01", ini.IniReadValue("COMPOSANTS", "DISTANT"));
            Assert.Equal(network + "\\FIC01", HelperLogiciel.GetFIC01From(network));
            // For a network data folder, nothing is written to the install folder's FIC01.
            Assert.False(File.Exists(Path.Combine(Dir, "INSTALL", "FIC01", "PARAM.DTA")));
        }

        [Fact]
        public void PreviousParamDtaIsCopiedAndUpdated()
        {
            string old = Path.Combine(Dir, "OLD");
            Directory.CreateDirectory(old);
            // The blank line before [IMPRESSION] tests HelperIniFile's rule of adding a new key
            // after the last non-empty line of its section.
            File.WriteAllLines(Path.Combine(old, "PARAM.DTA"), new[] { "[COMPOSANTS]", "SY00=1,2,3", "", "[IMPRESSION]", "MARGE=10" });
            HelperStamp stamp = NewStamp(Path.Combine(Dir, "DATA"));
            HelperLogiciel.TryUpdateParamDta(old, stamp);

            HelperIniFile ini = new HelperIniFile(stamp.InstallDir + "\\FIC01\\PARAM.DTA");
            Assert.Equal("1,2,3", ini.IniReadValue("COMPOSANTS", "SY00"));
            // When a previous file is copied, product lines are not seeded, so PT00 stays absent.
            Assert.Equal(string.Empty, ini.IniReadValue("COMPOSANTS", "PT00"));
            // Lower-case names still match, because HelperIniFile compares sections and keys
            // ignoring case.
            Assert.Equal("10", ini.IniReadValue("impression", "marge"));
            // REPERTOIREF, VERSION and USER are added in that order after SY00 and before the
            // blank line. [IMPRESSION] is kept unchanged.
            Assert.Equal(new[] { "[COMPOSANTS]", "SY00=1,2,3", "REPERTOIREF=" + stamp.DataDir + "\\FIC01,,,,,,,,,,,,,,,,", "VERSION=2,,,,,",
                "USER=SELRIREN,,,,,,,,,,,,,,,,", "", "[IMPRESSION]", "MARGE=10" }, File.ReadAllLines(stamp.InstallDir + "\\FIC01\\PARAM.DTA"));

            // a reinstall copies the previous file over the first copy
            File.AppendAllText(stamp.InstallDir + "\\FIC01\\PARAM.DTA", "[AUTRE]");
            // The second run copies the previous file again, so the line appended in between is
            // gone.
            HelperLogiciel.TryUpdateParamDta(old, stamp);
            Assert.DoesNotContain("[AUTRE]", File.ReadAllText(stamp.InstallDir + "\\FIC01\\PARAM.DTA"));
        }

        [Fact]
        public void SetupDtaAndProductCodeTellTheWizardAndTheProduct()
        {
            // The wizard is taken from the second line of SETUP.DTA.
            File.WriteAllLines(Path.Combine(Dir, "SETUP.DTA"), new[] { "0143", "FED40101SYA" });
            Assert.Equal("FED40101SYA", HelperLogiciel.WizardFromSetupDta(Dir));
            // A missing folder gives an empty string, not an exception, for both calls.
            Assert.Equal(string.Empty, HelperLogiciel.WizardFromSetupDta(Path.Combine(Dir, "none")));
            Assert.Equal(string.Empty, HelperLogiciel.GetFIC01From(Path.Combine(Dir, "none")));

            HelperStamp stamp = new HelperStamp();
            // A new stamp does not count as IFC Expert. The ProductCode set next makes it count.
            Assert.False(HelperLogiciel.IsMsiIFCExpert(stamp));
            stamp.ProductCode = "x{99B0B422-1D98-4EC0-9911-A41A4F3DD4D7}";
            Assert.True(HelperLogiciel.IsMsiIFCExpert(stamp));
        }
    }
}
