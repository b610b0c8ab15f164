/*
 * Writes a stamp through HelperLogiciel.StoreSecureToXml into the folder above the security
 * component, then reads the codes and days left back through security.ISecure. xUnit builds a new
 * instance for each test and disposes it afterwards, so Dispose removes stamp.xml between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calnorio.Security;
using Xunit;
using static Calnorio.Security.HelperLogiciel;

namespace tests
{
    /// <summary>An application reads the installed stamp through security.security.</summary>
    public class ComTests : IDisposable
    {
        // the stamp lies in the folder above the component's
        static readonly string InstallDir = Path.GetDirectoryName(Path.GetDirectoryName(new Uri(typeof(security.security).Assembly.CodeBase).LocalPath));

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so this also works after the
            // test with no stamp.
            File.Delete(Path.Combine(InstallDir, "stamp.xml"));
        }

        [Fact]
        public void ApplicationReadsTheCodesAndTheDaysLeftOfTheInstalledStamp()
        {
            HelperStamp stamp = new HelperStamp();
            stamp.Client = "ACME";
            stamp.Wizard = "FED40101SYAPJZ";
            stamp.ServerCode = "1E-1-909F70";
            stamp.Logiciels = new HelperLogiciel().DecrypteWizard(stamp.Wizard, true, stamp.ServerCode);
            // Gives the first product a module "MO", so that ApplicationState can be asked about a
            // module code as well as a product code.
            stamp.Logiciels[0].Modules = new List<WModule> { new WModule("Module", "MO") };
            stamp.InstallDir = InstallDir;
            HelperLogiciel.StoreSecureToXml(stamp);

            security.ISecure com = new security.security();
            Assert.Equal("ACME", com.GetClientCode());
            Assert.Equal("FED40101SYAPJZ", com.GetWizardCode());
            Assert.Equal("1E-1-909F70", com.GetSecureCode());
            // The expected counts follow the dates decoded from this wizard and server code. For
            // SY, on the 10th of the month the expected value is 355. For PJ, it is the days left
            // to 31 December, for example 305 on 1 March of a non-leap year.
            Assert.Equal(365 - DateTime.Now.Day, com.ApplicationState("SY"));
            Assert.Equal((new DateTime(DateTime.Now.Year, 12, 31) - DateTime.Today).Days, com.ApplicationState("PJ"));
            // The module gets the same count as SY, the product it was attached to.
            Assert.Equal(365 - DateTime.Now.Day, com.ApplicationState("MO"));
            // A code missing from the stamp gives 0.
            Assert.Equal(0, com.ApplicationState("ZZ"));
        }

        [Fact]
        public void WithNoStampTheCodesAreEmptyAndNoDaysAreLeft()
        {
            // Deletes any stamp first, so the empty codes do not depend on the order the tests run
            // in.
            Dispose();
            security.ISecure com = new security.security();
            Assert.Equal(string.Empty, com.GetClientCode());
            Assert.Equal(string.Empty, com.GetWizardCode());
            Assert.Equal(string.Empty, com.GetSecureCode());
            Assert.Equal(0, com.ApplicationState("SY"));
        }
    }
}
