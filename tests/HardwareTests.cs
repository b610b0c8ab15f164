using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Calnorio.Security;
using Calnorio.Setup.Common;
using Xunit;

namespace tests
{
    /// <summary>The hardware key and the certificate.</summary>
    public class HardwareTests : TempFolder
    {
        [Fact]
        public void KeyIsPluggedOnlyWithTheDevelopersId()
        {
            try
            {
                Assert.False(HelperSecure.PlugedKey());
                Superpro.PlugKey(true, 0xEAB6);
                Assert.True(HelperSecure.PlugedKey());
                Superpro.PlugKey(true, 0x1234);
                Assert.False(HelperSecure.PlugedKey());
            }
            finally
            {
                // Superpro's state is static, so the key is unplugged here to keep it from leaking
                // into other tests.
                Superpro.PlugKey(false, 0);
            }
        }

        [Fact]
        public void CertificateGoesIntoTheMachineStore()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wsekey.p7b"), Path.Combine(Dir, "wsekey.p7b"));
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                HelperSecure.InstallingCert(Dir);

                // the call starts certmgr and does not wait for it
                X509Certificate2Collection found = null;
                // 300 rounds of 100 ms each wait at most 30 seconds.
                for (int i = 0; i < 300 && (found == null || found.Count == 0); i++)
                {
                    Thread.Sleep(100);
                    store.Close();
                    // Reopening the store makes the search see certificates added since the last
                    // open.
                    store.Open(OpenFlags.ReadWrite);
                    found = store.Certificates.Find(X509FindType.FindBySubjectName, "Calnorio wsekey test", false);
                }
                Assert.Single(found);
                Assert.Contains("added", File.ReadAllText(Path.Combine(Dir, "certificat.log")));
                // Removes what was found, leaving the machine store as it was.
                store.RemoveRange(found);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
