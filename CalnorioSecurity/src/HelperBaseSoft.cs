/*
 * Maps a two-letter product code to four catalogue strings: display name, executable file name,
 * numeric identifier and manifest file name. Each subclass either fixes the code or passes on the
 * caller's code. The protected constructor copies the four entries of that code into properties
 * that nothing else can set. Catalogue is static and read-only, so every instance reads the same
 * table.
 */
using System.Collections.Generic;

namespace Calnorio.Setup.Common.calnorio
{
    /// <summary>
    /// Catalogue des logiciels : code du wizard, nom, exe, identifiant et manifest
    /// </summary>
    public class HelperBaseSoft
    {
        #region Catalogue
        // code => nom, exe, identifiant unique, manifest
        private static readonly Dictionary<string, string[]> Catalogue = new Dictionary<string, string[]>
        {
            { "SY", new[] { "Systela", "SYSTELA.EXE", "1", "Systela.manifest" } },
            { "TR", new[] { "Tresorerie", "TRESORERIE.EXE", "2", "Tresorerie.manifest" } },
            { "LE", new[] { "Lettrage", "LETTRAGE.EXE", "3", "Lettrage.manifest" } },
            { "WO", new[] { "Wost", "WOST.EXE", "4", "Wost.manifest" } },
            { "EA", new[] { "Entreprise", "ENTREP.EXE", "5", "Entreprise.manifest" } },
            { "PT", new[] { "Transmission", "TRANSMISSION.EXE", "6", "Transmission.manifest" } },
            { "IE", new[] { "ImmoEntreprise", "IMMOENTRE.EXE", "7", "ImmoEntreprise.manifest" } },
            { "OP", new[] { "OptiRemu", "OPTIREM.EXE", "8", "OptiRemu.manifest" } },
            { "EX", new[] { "Ent8283", "ENTRE8283.EXE", "9", "Ent8283.manifest" } },
            { "PA", new[] { "Patrim", "PATRIM.EXE", "10", "Patrim.manifest" } },
            { "PI", new[] { "PAIExpert", "PAIEXPERT.EXE", "11", "PAIExpert.manifest" } },
            { "PJ", new[] { "JURIExpert", "JURIEXPERT.EXE", "12", "JURIExpert.manifest" } },
            { "PK", new[] { "COMIExpert", "COMIEXPERT.EXE", "13", "COMIExpert.manifest" } },
            { "PL", new[] { "COMEXExpert", "COMEXEXPERT.EXE", "14", "COMEXExpert.manifest" } },
            { "PM", new[] { "RECRExpert", "RECREXPERT.EXE", "15", "RECRExpert.manifest" } },
            { "MT", new[] { "RECExpert", "RECEXPERT.EXE", "16", "RECExpert.manifest" } },
            { "ME", new[] { "Medaille", "MEDAILLE.EXE", "17", "Medaille.manifest" } },
            { "CS", new[] { "Cession", "CESSION.EXE", "18", "Cession.manifest" } },
            { "RU", new[] { "Rubis", "RUBIS.EXE", "19", "Rubis.manifest" } },
            { "IM", new[] { "SimImmo", "SIMIMMO.EXE", "20", "SimImmo.manifest" } }
        };
        #endregion

        #region Properties
        /// <summary>
        /// Stored exactly as given; nothing in this class reads or checks it.
        /// </summary>
        public string typeUser { get; private set; }
        public string Code { get; private set; }
        public string Name { get; private set; }
        public string ExeName { get; private set; }
        public string ExeId { get; private set; }
        public string ManifestName { get; private set; }
        #endregion

        /// <summary>
        /// Protected, so only the subclasses below create instances. The dictionary uses its
        /// default case-sensitive comparer, so "sy" or any code missing from Catalogue makes the
        /// first indexer throw KeyNotFoundException before any property is set.
        /// </summary>
        protected HelperBaseSoft(string type, string code)
        {
            typeUser = type;
            Code = code;
            // All four lookups index the same array. For example, code "PJ" gives Name
            // "JURIExpert", ExeName "JURIEXPERT.EXE", ExeId "12" and ManifestName
            // "JURIExpert.manifest".
            Name = Catalogue[code][0];
            ExeName = Catalogue[code][1];
            // Kept as a string, "1" through "20", and never parsed here.
            ExeId = Catalogue[code][2];
            ManifestName = Catalogue[code][3];
        }
    }

    /// <summary>
    /// These two accept any catalogue code from the caller. They are the only way to reach codes
    /// such as TR, LE, WO or PI through a subclass.
    /// </summary>
    public class HelperBaseSystela : HelperBaseSoft { public HelperBaseSystela(string type, string code) : base(type, code) { } }
    public class HelperBaseIfc : HelperBaseSoft { public HelperBaseIfc(string type, string code) : base(type, code) { } }
    /// <summary>
    /// The ten classes from here down each fix one code. For example, new HelperEntreprise(t)
    /// always gives Name "Entreprise" and ExeName "ENTREP.EXE".
    /// </summary>
    public class HelperEntreprise : HelperBaseSoft { public HelperEntreprise(string type) : base(type, "EA") { } }
    public class HelperTransmission : HelperBaseSoft { public HelperTransmission(string type) : base(type, "PT") { } }
    public class HelperImmoEntreprise : HelperBaseSoft { public HelperImmoEntreprise(string type) : base(type, "IE") { } }
    public class HelperOptiRemu : HelperBaseSoft { public HelperOptiRemu(string type) : base(type, "OP") { } }
    public class HelperEnt8283 : HelperBaseSoft { public HelperEnt8283(string type) : base(type, "EX") { } }
    public class HelperPatrim : HelperBaseSoft { public HelperPatrim(string type) : base(type, "PA") { } }
    public class HelperMedaille : HelperBaseSoft { public HelperMedaille(string type) : base(type, "ME") { } }
    public class HelperCession : HelperBaseSoft { public HelperCession(string type) : base(type, "CS") { } }
    public class HelperRubis : HelperBaseSoft { public HelperRubis(string type) : base(type, "RU") { } }
    public class HelperSimImmo : HelperBaseSoft { public HelperSimImmo(string type) : base(type, "IM") { } }
}
