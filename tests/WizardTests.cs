/*
 * Checks how a wizard string becomes products, each with code, name, executable, user type,
 * install type and expiry date. It also checks how the activation request and the date helpers
 * compute their values. Purchased products expire on 31 December of the current year, so those
 * expectations use Dec31, while demo dates count from the date the server code carries. Parallel
 * runs are turned off for the whole assembly, so these tests and the registry tests never run at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calnorio.Security;
using Xunit;
using static Calnorio.Security.HelperLogiciel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>The wizard, the activation request and the date arithmetic.</summary>
    public class WizardTests
    {
        /// <summary>
        /// Purchased products expire at the end of the year the tests run in, so this value follows
        /// the clock rather than a fixed date.
        /// </summary>
        static readonly DateTime Dec31 = new DateTime(DateTime.Now.Year, 12, 31);
        /// <summary>
        /// The date whose server code is 909F70, as the activation request test checks.
        /// </summary>
        static readonly DateTime ServerStart = new DateTime(2026, 12, 14);

        static string Describe(IEnumerable<WLogiciel> softs)
        {
            return string.Join(" ", softs.Select(s => s.CodeLogiciel + "/" + s.NomLogiciel + "/" + s.ExeName + "/" + s.TypeUser + "/" + s.TypeInstalle + "/" + s.DateExpire.ToString("yyyy-MM-dd")));
        }

        [Fact]
        public void DecrypteWizardGivesTheProductsOfTheWizardsUserType()
        {
            // With server code 1E-1-909F70, PI's demo expires 2027-01-28, 45 days after
            // 2026-12-14. The purchased products and the Location/achat PJ run to Dec31.
            var calnorio = new HelperLogiciel().DecrypteWizard("FED40101SYATRALEAPI3PJZ  ", true, "1E-1-909F70");
            Assert.Equal("SY/Systela/SYSTELA.EXE/CALNORIO/Achat/" + Dec31.ToString("yyyy-MM-dd")
                + " TR/Tresorerie/TRESORERIE.EXE/CALNORIO/Achat/" + Dec31.ToString("yyyy-MM-dd")
                + " LE/Lettrage/LETTRAGE.EXE/CALNORIO/Achat/" + Dec31.ToString("yyyy-MM-dd")
                + " PI/PAIExpert/PAIEXPERT.EXE/CALNORIO/Démo/2027-01-28"
                + " PJ/JURIExpert/JURIEXPERT.EXE/CALNORIO/Location/achat/" + Dec31.ToString("yyyy-MM-dd"), Describe(calnorio));

            // RU and ME are products of CALNORIO users only, PI is none of EF's
            var selriren = new HelperLogiciel().DecrypteWizard("FED40201SYARUAMEA", true, "");
            // In these cases 02 gives SELRIREN users and 03 gives EF users. The unknown type 04,
            // or a wizard with no product groups, gives no products.
            Assert.Equal("SY/SELRIREN", string.Join(" ", selriren.Select(s => s.CodeLogiciel + "/" + s.TypeUser)));
            var ef = new HelperLogiciel().DecrypteWizard("FED40301SYAPIA", true, "");
            Assert.Equal("SY/EF", string.Join(" ", ef.Select(s => s.CodeLogiciel + "/" + s.TypeUser)));
            Assert.Empty(new HelperLogiciel().DecrypteWizard("FED40401SYA", true, ""));
            Assert.Empty(new HelperLogiciel().DecrypteWizard("FED401", true, ""));
        }

        [Fact]
        public void InstallTypesAndEndDatesFollowTheirCodes()
        {
            // Traced from the 2026-12-14 server date, code 7 gives 1 day, 9 gives 7 days and 1
            // gives 15 days. PJ is a rental ending 2010-09-01, and PK a purchase with a key
            // running to Dec31.
            var softs = new HelperLogiciel().DecrypteWizard("FED40101SY7PI9PJBPKWPL1", true, "1E-1-909F70");
            Assert.Equal("SY/CALNORIO/Démo/2026-12-15 PI/CALNORIO/Démo/2026-12-21 PJ/CALNORIO/Location/2010-09-01"
                + " PK/CALNORIO/Achat(clé)/" + Dec31.ToString("yyyy-MM-dd") + " PL/CALNORIO/Démo/2026-12-29",
                string.Join(" ", softs.Select(s => s.CodeLogiciel + "/" + s.TypeUser + "/" + s.TypeInstalle + "/" + s.DateExpire.ToString("yyyy-MM-dd"))));
            // An unknown install code or user type gives an empty string, not an exception.
            Assert.Equal("Achat", TypeInstallation("a"));
            Assert.Equal(string.Empty, TypeInstallation("0"));
            Assert.Equal("SELRIREN", FormatTypeUser("02"));
            Assert.Equal(string.Empty, FormatTypeUser("04"));
        }

        [Fact]
        public void GetListCodeLogicielPutsSystelaFirstAndTresorerieBehindIt()
        {
            // SYA moves to the front with TRA right behind it, and WOA and MTA are dropped either
            // way. With true, PIA comes after LEA; with false, LEA is dropped and PIA kept. Null
            // input gives null.
            Assert.Equal(new[] { "SYA", "TRA", "LEA" }, GetListCodeLogiciel("SYATRALEA", true));
            Assert.Equal(new[] { "SYA", "TRA", "LEA" }, GetListCodeLogiciel("TRASYALEA", true));
            Assert.Equal(new[] { "SYA", "LEA", "PIA" }, GetListCodeLogiciel("PIASYAWOAMTALEA", true));
            Assert.Equal(new[] { "SYA", "TRA", "PIA" }, GetListCodeLogiciel("SYATRALEAWOAMTAPIA", false));
            Assert.Null(GetListCodeLogiciel(null, true));
        }

        [Fact]
        public void DecrypteWizardByRegistryReadsTheRegistryLayout()
        {
            // With server code 0 the demo counts from 2001-01-01, so PI3's 45 days end 2001-02-15.
            // The trailing CD yields no product, and the first ten characters alone give none
            // either.
            var softs = DecrypteWizardByRegistry("AB01XY1234SYAPI3CD", true, "0");
            Assert.Equal("SY/CALNORIO/Achat/" + Dec31.ToString("yyyy-MM-dd") + " PI/CALNORIO/Démo/2001-02-15",
                string.Join(" ", softs.Select(s => s.CodeLogiciel + "/" + s.TypeUser + "/" + s.TypeInstalle + "/" + s.DateExpire.ToString("yyyy-MM-dd"))));
            Assert.Empty(DecrypteWizardByRegistry("AB01XY1234", true, "0"));
        }

        [Fact]
        public void ActivationRequestKeepsTheServersAnswerApart()
        {
            // The rental and dongle flags and the licence text all follow the wizard, and they
            // change when RequestWizard is replaced.
            var request = new MyRequestActivator("ACME", "FED40101SYAWOAPIZ", "disk", "mac", "mid", "2026");
            Assert.True(request.RequestLocation);
            Assert.False(request.RequestDongle);
            Assert.Equal("AWOAP", request.RequestLicence);

            request.RequestWizard = "FED40101SYWPIA   ";
            Assert.True(request.RequestDongle);
            Assert.False(request.RequestLocation);
            Assert.Equal("WP", request.RequestLicence);

            // Setting the server's client name leaves the requested client as it was given.
            request.ServerClient = "SERVER";
            Assert.Equal("ACME", request.RequestClient);
            Assert.Equal("SERVER", request.ServerClient);

            // Setting the server date derives the server code, and a demo decoded with that code
            // counts its 45 days from that date.
            request.ServerDate = ServerStart;
            Assert.Equal("909F70", request.ServerCode);
            var demo = new HelperLogiciel().DecrypteWizard("FED40101PI3", true, "1E-1-" + request.ServerCode);
            Assert.Equal(ServerStart.AddDays(45), demo[0].DateExpire);
        }

        [Fact]
        public void DatesAndTicksCountFromTheFirstOf2001()
        {
            // 9478 days after 2001-01-01 is 2026-12-14. TicksToActivate takes 9478000, whose hex
            // is the server code 909F70, and gives that date's ticks, while an empty string gives
            // 0.
            Assert.Equal(ServerStart, HelperSecure.ComputeDateByTicksCentury(9478));
            Assert.Equal(ServerStart.Ticks, HelperSecure.TicksToActivate("9478000"));
            Assert.Equal(0, HelperSecure.TicksToActivate(string.Empty));
            // GetTicksEnd adds whole days to a tick count, and GetHexa writes upper-case hex.
            Assert.Equal(ServerStart.AddDays(30).Ticks, HelperSecure.GetTicksEnd(ServerStart.Ticks, 30));
            Assert.Equal("FF", HelperSecure.GetHexa(255));
        }
    }
}
