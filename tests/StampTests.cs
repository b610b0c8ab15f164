/*
 * Exercises the stamp that records a client's licence. NewStamp builds one from a fixed client,
 * wizard and server code, and the tests write it under the temporary folder Dir, read it back,
 * rebuild it from a registry backup and run the activation checks on it. Other tests cover
 * machine- and user-scoped data protection, plain and encrypted values under HKEY_CURRENT_USER,
 * and the previous version's data folder. That folder is found through REPERT values, which
 * Previous sets in HKEY_LOCAL_MACHINE and removes on dispose. The registry tests delete what they
 * write in finally blocks or through Dispose, so a failed assertion leaves no keys behind.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calnorio.Security;
using Calnorio.Setup.Common;
using Microsoft.Win32;
using Xunit;
using static Calnorio.Security.HelperLogiciel;

namespace tests
{
    /// <summary>The encrypted stamp, the activation check, DPAPI and the registry.</summary>
    public class StampTests : TempFolder
    {
        /// <summary>
        /// Builds a stamp whose products come from decoding the wizard with the server code, so its
        /// dates follow from that code and not from today's date. InstallDir points at the test's
        /// temporary folder, which is where stamp.xml is written and read.
        /// </summary>
        HelperStamp NewStamp()
        {
            HelperStamp stamp = new HelperStamp();
            stamp.Client = "ACME";
            stamp.Wizard = "FED40101SYAPI3";
            stamp.ServerCode = "1E-1-909F70";
            stamp.Logiciels = new HelperLogiciel().DecrypteWizard(stamp.Wizard, true, stamp.ServerCode);
            stamp.InstallDir = Dir;
            return stamp;
        }

        [Fact]
        public void StampIsWrittenEncryptedAndReadBackFieldForField()
        {
            HelperStamp stamp = NewStamp();
            // Start is the server code's date, 2026-12-14, as hex ticks. End is 30 days on,
            // 2027-01-13, and Elaps holds those 30 days as a hex tick count.
            long start = new DateTime(2026, 12, 14).Ticks;
            Assert.Equal(start.ToString("X"), stamp.Start);
            Assert.Equal(new DateTime(2027, 1, 13).Ticks.ToString("X"), stamp.End);
            Assert.Equal(TimeSpan.FromDays(30).Ticks.ToString("X"), stamp.Elaps);

            // StoreSecureToXml writes stamp.xml into InstallDir. The file must hold no readable
            // XML, and its bytes must match a fresh encrypted in-memory write, so encrypting the
            // same stamp twice gives the same bytes.
            HelperLogiciel.StoreSecureToXml(stamp);
            byte[] file = File.ReadAllBytes(Path.Combine(Dir, "stamp.xml"));
            Assert.DoesNotContain("<?xml", Encoding.UTF8.GetString(file));
            Assert.Equal(file, stamp.WriteToMemoryXml(true).ToArray());

            // Reading with the encrypted flag returns every string field unchanged and restores
            // the products. These are SY and PI, where PI is a 45-day demo ending 2027-01-28.
            HelperStamp read = new HelperStamp().ReadFromXml(Dir, true);
            Assert.Equal(new[] { "ACME", "FED40101SYAPI3", "1E-1-909F70", stamp.Start, stamp.End, stamp.Elaps, Dir },
                new[] { read.Client, read.Wizard, read.ServerCode, read.Start, read.End, read.Elaps, read.InstallDir });
            Assert.Equal("SY PI", string.Join(" ", read.Logiciels.Select(l => l.CodeLogiciel)));
            Assert.Equal(new DateTime(2027, 1, 28), read.Logiciels[1].DateExpire);
            // GetWizards yields the wizard while the stamp has no Guid, and only the Guid's text
            // once one is set.
            Assert.Equal(new List<string> { "FED40101SYAPI3" }, read.GetWizards());
            read.Guid = Guid.NewGuid();
            Assert.Equal(new List<string> { read.Guid.ToString() }, read.GetWizards());

            // Reading the encrypted file as plain XML, or reading from a folder without stamp.xml,
            // yields null rather than throwing.
            Assert.Null(new HelperStamp().ReadFromXml(Dir, false));
            Assert.Null(new HelperStamp().ReadFromXml(Path.Combine(Dir, "none"), true));
        }

        [Fact]
        public void MissingStampIsRebuiltFromTheInstallInfoBackedUpInTheRegistry()
        {
            // Mono's registry keeps key names in lower case
            string product = "tests" + Guid.NewGuid().ToString("N");
            // The install context supplies what WriteToXml backs up under
            // Software\Calnorio2011\<product>, the key the finally block removes.
            HelperStamp stamp = NewStamp();
            stamp.Context = new InstallContext();
            stamp.Context.Parameters["ProductName"] = product;
            stamp.Context.Parameters["TargetDir"] = Dir;
            stamp.Context.Parameters["TargetDataDir"] = Dir + "\\DATA";
            stamp.Context.Parameters["ProductCode"] = "{0A1B2C3D-0000-0000-0000-000000000001}";
            stamp.Context.Parameters["Manu"] = "Calnorio";
            try
            {
                stamp.WriteToXml();
                // With the stamp file deleted, only the registry backup is left, so the rebuild
                // below can succeed only from it.
                File.Delete(stamp.SaveToPath);

                // DecryptStampTo finds the backup by the stamp's folder, restores the five install
                // values and writes stamp.xml again.
                HelperStamp rebuilt = new HelperStamp().DecryptStampTo(Dir + "\\stamp.xml", "Password");
                Assert.Equal(new[] { product, Dir, Dir + "\\DATA", "{0A1B2C3D-0000-0000-0000-000000000001}", "Calnorio" },
                    new[] { rebuilt.ProductName, rebuilt.InstallDir, rebuilt.DataDir, rebuilt.ProductCode, rebuilt.Manufacturer });
                Assert.True(File.Exists(Path.Combine(Dir, "stamp.xml")));

                // nothing backed up for this folder: the stamp can't be rebuilt
                Assert.ThrowsAny<Exception>(() => new HelperStamp().DecryptStampTo(Dir + "\\none\\stamp.xml", "Password"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Calnorio2011\" + product, false);
            }
        }

        [Fact]
        public void ActivationHoldsOnTheMachineThatWroteTheStampOnceComplete()
        {
            // The processor gets a fresh read of the written file, so both checks prove that the
            // machine identity and the server code survive the round trip.
            HelperStamp stamp = NewStamp();
            stamp.WriteToXml();
            ActivationProcessor activation = new ActivationProcessor(new HelperStamp().ReadFromXml(Dir, true));
            Assert.True(activation.isPatentMachine());
            Assert.True(activation.isComplete());

            // Overwriting the stored machine address breaks the machine check. A changed server
            // code, or an empty stamp, breaks completeness.
            activation.stamp.PatentMac = "000000000000";
            Assert.False(activation.isPatentMachine());
            activation.stamp.ServerCode = "0000000000000";
            Assert.False(activation.isComplete());
            Assert.False(new ActivationProcessor(new HelperStamp()).isComplete());
        }

        [Fact]
        public void ProtectedDataIsReadBackOnlyThroughItsOwnStore()
        {
            // The data includes a byte above 127 and a non-ASCII string, so the round trips cover
            // more than ASCII. Data protected for the machine must not open with the user's key,
            // which raises CryptographicException.
            byte[] data = { 1, 2, 3, 250 };
            Assert.Equal(data, HelperCrypto.UncryptMachine(HelperCrypto.CryptMachine(data)));
            Assert.Equal(data, HelperCrypto.UncryptUser(HelperCrypto.CryptUser(data)));
            Assert.Equal("données", HelperCrypto.UncryptMachineToString(HelperCrypto.CryptMachine("données")));
            Assert.Equal("données", HelperCrypto.UncryptUserToString(HelperCrypto.CryptUser("données")));
            Assert.ThrowsAny<CryptographicException>(() => HelperCrypto.UncryptUser(HelperCrypto.CryptMachine(data)));
        }

        [Fact]
        public void InstallInfoIsKeptUnderTheCurrentUserPlainOrEncrypted()
        {
            // A test-only key under HKEY_CURRENT_USER, removed with its subkeys in finally.
            string key = @"Software\CalnorioTests";
            try
            {
                HelperStamp.TryStoreCurrentUser(key, new Dictionary<string, string> { { "Plain", "C:\\Calnorio" } }, false);
                HelperStamp.TryStoreCurrentUser(key, new Dictionary<string, string> { { "Secret", "ACME" } }, true);
                // Plain values read back as written. The encrypted one reads as other text unless
                // decryption is asked for, and a missing value or a missing key both give an empty
                // string.
                Assert.Equal("C:\\Calnorio", HelperRegistry.TryRead(key, "Plain", false, true));
                Assert.NotEqual("ACME", HelperRegistry.TryRead(key, "Secret", false, true));
                Assert.Equal("ACME", HelperRegistry.TryRead(key, "Secret", true, true));
                Assert.Equal(string.Empty, HelperRegistry.TryRead(key, "None", false, true));
                Assert.Equal(string.Empty, HelperRegistry.TryRead(key + "\\None", "Plain", false, true));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void PreviousDataFolderComesFromTheRepertOfTheProduct()
        {
            // Each product folder gets FIC01\PARAM.DTA, whose REPERTOIREF line holds the data
            // folder. The expected result is the text before the first comma.
            Directory.CreateDirectory(Path.Combine(Dir, "CALNORIO", "FIC01"));
            Directory.CreateDirectory(Path.Combine(Dir, "IFC", "FIC01"));
            File.WriteAllText(Path.Combine(Dir, "CALNORIO", "FIC01", "PARAM.DTA"), "[COMPOSANTS]\nREPERTOIREF=D:\\Data\\FIC01,,,,\n");
            File.WriteAllText(Path.Combine(Dir, "IFC", "FIC01", "PARAM.DTA"), "[COMPOSANTS]\nREPERTOIREF=E:\\Ifc\\FIC01,,,,\n");
            // A stamp with no product code resolves through the CALNORIO folder, and the product
            // code set below switches it to the IFC folder.
            using (Previous.Repert(Path.Combine(Dir, "CALNORIO"), Path.Combine(Dir, "IFC")))
            {
                HelperStamp stamp = new HelperStamp();
                Assert.Equal("D:\\Data\\FIC01", HelperLogiciel.GetDataPathFromPreviousVersion(stamp));
                stamp.ProductCode = "{99B0B422-1D98-4EC0-9911-A41A4F3DD4D7}";
                Assert.Equal("E:\\Ifc\\FIC01", HelperLogiciel.GetDataPathFromPreviousVersion(stamp));
            }
        }
    }

    /// <summary>The previous version's folders, as its installer left them in REPERT; removed after the test.</summary>
    sealed class Previous : IDisposable
    {
        /// <summary>
        /// Sets REPERT under HKEY_LOCAL_MACHINE for CALNORIO, and for IFC only when a folder is
        /// given. The caller must dispose the result to remove the values.
        /// </summary>
        public static Previous Repert(string calnorio, string ifc)
        {
            Registry.LocalMachine.CreateSubKey(@"Software\CALNORIO").SetValue("REPERT", calnorio);
            if (ifc != null) Registry.LocalMachine.CreateSubKey(@"Software\IFC").SetValue("REPERT", ifc);
            return new Previous();
        }

        /// <summary>
        /// Deletes only the REPERT values and tolerates keys or values that are absent, so the
        /// CALNORIO and IFC keys themselves remain.
        /// </summary>
        public void Dispose()
        {
            foreach (string key in new[] { @"Software\CALNORIO", @"Software\IFC" })
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(key, true))
                    if (regkey != null) regkey.DeleteValue("REPERT", false);
        }
    }
}
