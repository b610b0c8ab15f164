/*
 * Turns licence strings into lists of installed software, works out each one's install type and
 * end date, and keeps the shortcuts and parameter file that go with them. DecrypteWizard splits a
 * wizard string into a user-state slice and a code part. GetListCodeLogiciel breaks the code part
 * into ordered three-character groups, and each group is matched against the links from
 * GetListeCorrolation to build WLogiciel entries, using GetDateEnd and TypeInstallation. The
 * upgrade path starts with ProcessUpdateSecurity, which finds the previous install folder in the
 * registry and retargets its shortcuts. FinalizeSecure then creates new shortcuts and deletes old
 * files. No state is shared between calls: everything flows through HelperStamp, the registry,
 * PARAM.DTA and the shortcut folders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using Calnorio.Activation.UI.ShellLink;
using Calnorio.Setup.Common;
using Calnorio.Setup.Common.calnorio;
using Calnorio.Common;

using IWshRuntimeLibrary;


namespace Calnorio.Security
{
    /// <summary>
    /// Holds no instance fields. DecrypteWizard is the only instance method and reads no instance
    /// state, so GetOldExeToRemove creates a throwaway instance just to call it.
    /// </summary>
    public class HelperLogiciel
    {
        #region locals

        /// <summary>
        /// User-common Start menu
        /// </summary>
        const int CSIDL_COMMON_STARTMENU = 22;
        /// <summary>
        /// User-common programs
        /// </summary>
        const int CSIDL_COMMON_PROGRAMS = 23;
        /// <summary>
        /// Fills a caller-allocated StringBuilder with the folder path. LinkStartPrograms passes a
        /// 260-character buffer and fCreate false, so a folder that is missing is not created.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        private static extern bool SHGetSpecialFolderPath([In] IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, [MarshalAs(UnmanagedType.Bool)]bool fCreate);
        #endregion

        /// <summary>
        /// A name and code pair. The parameterless constructor leaves both fields null, and the
        /// two-argument constructor copies its arguments as given.
        /// </summary>
        [Serializable]
        public class WModule
        {
            #region locals
            protected string _Nom;
            protected string _Code;
            #endregion

            #region Properties
            public string Name
            {
                get { return _Nom; }
                set { _Nom = value; }
            }
            public string Code
            {
                get { return _Code; }
                set { _Code = value; }
            } 
            #endregion

            #region Constructor

            public WModule()
            {
            }

            public WModule(string Name,string Code)
            {
                this._Nom = Name;
                this._Code = Code;
            } 
            #endregion
        }

        /// <summary>
        /// Décrit un software de la chaine de CALNORIO
        /// </summary>
        public class WLogiciel
        {
            #region locals
            /// <summary>
            /// These fields are set through the eleven-argument constructor or the setters.
            /// DecrypteWizard fills all of them, always passing 0 for the launch state and null for
            /// the module list.
            /// </summary>
            protected string _NomLogiciel;
            protected string _CodeLogiciel;
            protected string _CodeInstalle;
            protected string _TypeInstalle;
            protected string _ExeName;
            protected string _ExeId;
            protected string _TypeUser;
            protected string _Manifest;
            protected DateTime _DateEnd;
            protected int _Launch;
            /// <summary>
            /// Stays null unless a caller supplies a list, so code reading Modules must allow for
            /// null.
            /// </summary>
            protected List<WModule> _modules;//The modules's collection   
            #endregion
            #region Properties
            /// <summary>
            /// Retourne le nom de l'exe
            /// </summary>
            public string ExeName
            {
                get { return _ExeName; }
                set { _ExeName = value; }
            }
            /// <summary>
            /// retourne le nom du manifest
            /// </summary>
            public string Manifest
            {
                get { return _Manifest; }
                set { _Manifest = value; }
            }

            /// <summary>
            /// Identifiant unique dans le décodeur
            /// </summary>
            public string ExeId
            {
                get { return _ExeId; }
                set { _ExeId = value; }
            }
            /// <summary>
            /// retourne le type utilisateur CALNORIO,SELRIREN,EF
            /// </summary>
            public string TypeUser
            {
                get { return _TypeUser; }
                set { _TypeUser = value; }
            }
            /// <summary>
            /// Retourne la date de fin si logiciel en location
            /// </summary>
            public DateTime DateExpire
            {
                get { return _DateEnd; }
                set { _DateEnd = value; }
            }
            /// <summary>
            /// Retourne Lancé = 0 ou NON Lancé = 1  ou Lancement indefinitif = 2
            /// </summary>
            public int Launch
            {
                get { return _Launch; }
                set { _Launch = value; }
            }
            /// <summary>
            /// code logiciel 
            /// </summary>
            public string CodeLogiciel
            {
                // Returns an upper-case copy, so "sy" set here reads back as "SY". A WLogiciel
                // built with the parameterless constructor throws NullReferenceException on this
                // read until the code is set. TryRemoveOldSecure builds file names from this
                // value.
                get { return _CodeLogiciel.ToUpper(); }
                set { _CodeLogiciel = value; }
            }
            /// <summary>
            /// Nom logiciel CALNORIO PME 
            /// </summary>
            public string NomLogiciel
            {
                get { return _NomLogiciel; }
                set { _NomLogiciel = value; }
            }
            /// <summary>
            /// Code du logicel installé
            /// </summary>
            public string CodeInstalle
            {
                get { return _CodeInstalle; }
                set { _CodeInstalle = value; }
            }
            /// <summary>
            /// Type du logiciel installé Achat, Location ou DEMO
            /// </summary>
            public string TypeInstalle
            {
                get { return _TypeInstalle; }
                set { _TypeInstalle = value; }
            }
            /// <summary>
            /// Collection de modules
            /// </summary>
            public List<WModule> Modules
            {
                get { return _modules; }
                set { _modules = value; }
            } 
            #endregion

            #region Constructeur
            public WLogiciel()
            {
            }

            /// <summary>
            /// The parameter order differs from the field order. DecrypteWizard passes the raw
            /// install character as CodeInst and the TypeInstallation label as TypeInst. For the
            /// group "SYA", CodeInstalle is therefore "A" and TypeInstalle is "Achat".
            /// </summary>
            public WLogiciel(string CodeLog, string CodeInst,DateTime  End , int Launch,
                             string Nom, string TypeInst, string ExeName,
                             string ExeId, string TypeUser, string Manifest,
                             List<WModule> Modules)
            {
                _NomLogiciel = Nom;
                _CodeInstalle = CodeInst;
                _CodeLogiciel = CodeLog;
                _TypeInstalle = TypeInst;
                _ExeName = ExeName;
                _ExeId = ExeId;
                _TypeUser = TypeUser;
                _Manifest = Manifest;
                _DateEnd = End;
                _Launch = Launch;
                _modules = Modules; 
            } 
            #endregion
            
        }

        /// <summary>
        /// Décrit les lien entre le décodeur et les applications Calnorio 
        /// </summary>
        public class WLink
        {
            #region locals
            /// <summary>
            /// Type, Code and Nom have no setter, so they are fixed once the constructor runs.
            /// ExeName, ExeId and Manifest can still be changed afterwards.
            /// </summary>
            protected string _Type;
            protected string _Code;
            protected string _Nom;
            protected string _ExeName;
            protected string _ExeId;
            protected string _Manifest;
            #endregion
            #region Properties
            /// <summary>
            /// Retourne le type d'utilisateur CALNORIO , EF ou SELRIREN
            /// </summary>
            public string Type
            {
                get { return _Type; }
            }
            /// <summary>
            /// Retourne le nom d'un logiciel ex CALNORIO PME
            /// </summary>
            public string Nom
            {
                get { return _Nom; }
            }
            /// <summary>
            /// Retourne le code du logiciel ex PM
            /// </summary>
            public string Code
            {
                get { return _Code; }
            }
            /// <summary>
            /// Retourne le nom de executable associé au logiciel
            /// </summary>
            public string ExeName
            {
                get { return _ExeName; }
                set { _ExeName = value; }
            }
            /// <summary>
            /// Retourne un entier unique qui permet de retrouver, pendant le décodage du setup , 
            /// les informations associée au logiciel
            /// </summary>
            public string ExeId
            {
                get { return _ExeId; }
                set { _ExeId = value; }
            }
            /// <summary>
            /// Retourne le nom de la creation de version associé au logiciel
            /// </summary>
            public string Manifest
            {
                get { return _Manifest; }
                set { _Manifest = value; }
            }
            #endregion
            #region Constructeur
            /// <summary>
            /// constructeur en passant une instance de la classe HelperBaseSoft ou un objet dérivant de cette classe
            /// </summary>
            /// <param name="soft"></param>
            public WLink(HelperBaseSoft soft)
            {
                // With a null soft every field stays null. Such a link never equals a two-letter
                // code in DecrypteWizard's comparison, so it is never matched.
                if (soft != null)
                {
                    _Type = soft.typeUser;
                    _Nom = soft.Name;
                    _Code = soft.Code;
                    _ExeName = soft.ExeName;
                    _ExeId = soft.ExeId;
                    _Manifest = soft.ManifestName;
                }
            }

            /// <summary>
            /// Copies the six values as given, with no check for null or empty.
            /// </summary>
            public WLink(string Letype, string Lecode, string Lenom, string ExeName, string ExeId, string Manifest)
            {
                _Type = Letype;
                _Nom = Lenom;
                _Code = Lecode;
                _ExeName = ExeName;
                _ExeId = ExeId;
                _Manifest = Manifest;
            } 
            #endregion
        }
        #region Methods
        #region SHARED

        /// <summary>
        /// retourne s'il faut ou non récupérer directement une application passé paramètre 
        /// dans le registre puis le contenu fonctionnel de cette application
        /// </summary>
        /// <param name="ExeId"></param>
        /// <param name="softs"></param>
        /// <returns></returns>
        private static bool FindIntoSoft(string ExeId, List<WLogiciel> softs)
        {
            // Returns true when some entry of softs has exactly the same ExeId (case-sensitive
            // string equality), and false otherwise. A null softs throws inside the try and yields
            // true. RemoveSetByWizard therefore removes nothing when it is given no list.
            bool PasTrouve = true;
            try
            {
                if (!softs.Exists(w => w.ExeId == ExeId))
                {
                    string Appli = ExeId;
                    PasTrouve = false;
                }
                return PasTrouve;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <param name="softs"></param>
        /// <param name="info"></param>
        public static void RemoveSetByWizard(List<WLogiciel> softs,HelperStamp info)
        {
            // The two characters at index 4 of info.Wizard are the same user-state slice
            // DecrypteWizard reads. For every link of that user type whose ExeId is missing from
            // softs, Removing deletes the exe, its config and its shortcuts. A wizard shorter than
            // six characters, or any failure inside Removing, propagates to the caller. Removals
            // already done stay done.
            try
            {
                // les logiciels du type utilisateur du wizard que la licence ne contient plus
                foreach (WLink w in GetListeCorrolation(FormatTypeUser(info.Wizard.Substring(4, 2))))
                {
                    if (!FindIntoSoft(w.ExeId, softs))
                        Removing(w, info);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Retourne la corrélation entre le décodeur et les softs en fonction du type util passé paramètre
        /// </summary>
        /// <param name="TypeUser"></param>
        /// <returns></returns>
        public static List<WLink> GetListeCorrolation(string TypeUser)
        {
            // Builds fresh helper objects on every call. "99" yields all three groups in the order
            // tested: 19 links, then 17, then 1, for 37 in all. A value matching none of the three
            // names yields an empty list. DecrypteWizard finds a software only through a link here
            // with the same type and code, so a product sold under a user type needs an entry in
            // that type's group.
            List<WLink> listsoft = new List<WLink>();
            WLink w;

            //CALNORIO
            if (TypeUser == "CALNORIO" || TypeUser == "99")
            {

                HelperBaseSoft Systela_CALNORIO = new HelperBaseSystela("CALNORIO", "SY");
                w = new WLink(Systela_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft Tresorerie_CALNORIO = new HelperBaseSystela("CALNORIO", "TR");
                w = new WLink(Tresorerie_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft lettrage_CALNORIO = new HelperBaseSystela("CALNORIO", "LE");
                w = new WLink(lettrage_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft WOST_CALNORIO = new HelperBaseSystela("CALNORIO", "WO");
                w = new WLink(WOST_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft EntreP_CALNORIO = new HelperEntreprise("CALNORIO");
                w = new WLink(EntreP_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft Transmission_CALNORIO = new HelperTransmission("CALNORIO");
                w = new WLink(Transmission_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft immoEntre_CALNORIO = new HelperImmoEntreprise("CALNORIO");
                w = new WLink(immoEntre_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft OptiRem_CALNORIO = new HelperOptiRemu("CALNORIO");
                w = new WLink(OptiRem_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft Entre8283_CALNORIO = new HelperEnt8283("CALNORIO");
                w = new WLink(Entre8283_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft patrim_CALNORIO = new HelperPatrim("CALNORIO");
                w = new WLink(patrim_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft PAIExpert_CALNORIO = new HelperBaseIfc("CALNORIO", "PI");
                w = new WLink(PAIExpert_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft JURIExpert_CALNORIO = new HelperBaseIfc("CALNORIO", "PJ");
                w = new WLink(JURIExpert_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft COMIExpert_CALNORIO = new HelperBaseIfc("CALNORIO", "PK");
                w = new WLink(COMIExpert_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft COMEXExpert_CALNORIO = new HelperBaseIfc("CALNORIO", "PL");
                w = new WLink(COMEXExpert_CALNORIO);
                listsoft.Add(w);

                HelperBaseSoft RECRExpert_CALNORIO = new HelperBaseIfc("CALNORIO", "PM");
                w = new WLink(RECRExpert_CALNORIO);
                listsoft.Add(w);
                //Nouveau logiciel
                HelperBaseSoft Medaille_CALNORIO = new HelperMedaille("CALNORIO");
                w = new WLink(Medaille_CALNORIO);
                listsoft.Add(w);
                //Nouveau logiciel
                HelperBaseSoft Cession_CALNORIO = new HelperCession("CALNORIO");
                w = new WLink(Cession_CALNORIO);
                listsoft.Add(w);
                //Nouveau logiciel
                HelperBaseSoft Rubis_CALNORIO = new HelperRubis("CALNORIO");
                w = new WLink(Rubis_CALNORIO);
                listsoft.Add(w);
                //Nouveau log SIm
                HelperBaseSoft SimImmo_CALNORIO = new HelperSimImmo("CALNORIO");
                w = new WLink(SimImmo_CALNORIO);
                listsoft.Add(w);

            }

            //RF
            if (TypeUser == "SELRIREN" || TypeUser == "99")
            {
                // Unlike the first group, this one has no WO link and no HelperMedaille or
                // HelperRubis entry. It adds the MT link.
                HelperBaseSoft Systela_RF = new HelperBaseSystela("SELRIREN", "SY");
                w = new WLink(Systela_RF);
                listsoft.Add(w);

                HelperBaseSoft Tresorerie_RF = new HelperBaseSystela("SELRIREN", "TR");
                w = new WLink(Tresorerie_RF);
                listsoft.Add(w);

                HelperBaseSoft lettrage_RF = new HelperBaseSystela("SELRIREN", "LE");
                w = new WLink(lettrage_RF);
                listsoft.Add(w);

                HelperBaseSoft Transmission_RF = new HelperTransmission("SELRIREN");
                w = new WLink(Transmission_RF);
                listsoft.Add(w);

                HelperBaseSoft immoEntre_RF = new HelperImmoEntreprise("SELRIREN");
                w = new WLink(immoEntre_RF);
                listsoft.Add(w);

                HelperBaseSoft EntreP_RF = new HelperEntreprise("SELRIREN");
                w = new WLink(EntreP_RF);
                listsoft.Add(w);

                HelperBaseSoft Entre8283_RF = new HelperEnt8283("SELRIREN");
                w = new WLink(Entre8283_RF);
                listsoft.Add(w);

                HelperBaseSoft OptiRem_RF = new HelperOptiRemu("SELRIREN");
                w = new WLink(OptiRem_RF);
                listsoft.Add(w);

                HelperBaseSoft patrim_RF = new HelperPatrim("SELRIREN");
                w = new WLink(patrim_RF);
                listsoft.Add(w);

                HelperBaseSoft PAIExpert_RF = new HelperBaseIfc("SELRIREN", "PI");
                w = new WLink(PAIExpert_RF);
                listsoft.Add(w);

                HelperBaseSoft JURIExpert_RF = new HelperBaseIfc("SELRIREN", "PJ");
                w = new WLink(JURIExpert_RF);
                listsoft.Add(w);

                HelperBaseSoft COMIExpert_RF = new HelperBaseIfc("SELRIREN", "PK");
                w = new WLink(COMIExpert_RF);
                listsoft.Add(w);

                HelperBaseSoft COMEXExpert_RF = new HelperBaseIfc("SELRIREN", "PL");
                w = new WLink(COMEXExpert_RF);
                listsoft.Add(w);

                HelperBaseSoft RECRExpert_RF = new HelperBaseIfc("SELRIREN", "PM");
                w = new WLink(RECRExpert_RF);
                listsoft.Add(w);

                // MT exists only for SELRIREN. GetListCodeLogiciel drops MT, which means this
                // entry is never matched by the decoders here.
                HelperBaseSoft RECExpert_RF = new HelperBaseIfc("SELRIREN", "MT");
                w = new WLink(RECExpert_RF);
                listsoft.Add(w);
                //Nouveau logiciel
                HelperBaseSoft Cession_RF = new HelperCession("SELRIREN");
                w = new WLink(Cession_RF);
                listsoft.Add(w);
                //Ajout log SimImmo
                HelperBaseSoft SimImmo_RF = new HelperSimImmo("SELRIREN");
                w = new WLink(SimImmo_RF);
                listsoft.Add(w);

            }

            //EF
            if (TypeUser == "EF" || TypeUser == "99")
            {
                // This user type has only the SY link, so DecrypteWizard drops every other code in
                // a wizard of this type.
                HelperBaseSoft Systela_EF = new HelperBaseSystela("EF", "SY");
                w = new WLink(Systela_EF);
                listsoft.Add(w);
            }

            return listsoft;
        }

       /// <summary>
        /// 
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Module"></param>
        /// <returns></returns>
        public static List<string> GetListCodeLogiciel(string Value, bool Module)
        {
            try
            {
                // Reads Value as consecutive three-character groups: two letters for the software
                // code and one character for the install type, both upper-cased. A trailing group
                // of one or two characters is ignored.
                Value = Value.TrimEnd();

                List<string> values = new List<string>();
                string __letter;
                string __letterLicInstall;
                // A value of -1 means that code has not been seen yet. Otherwise each index tracks
                // where SY or TR currently sits in values, so that later LE and TR insertions land
                // right behind them.
                int __tresoIndex = -1;
                int __systelaIndex = -1;
                int __len = Value.Length;
                bool __matching = false;

                bool __hasOnlyWostLibre = false;

                /*Amelioration déplacement tresorerie juste derriere systela*/
                while (__len >= 3)
                {
                    __letter = Value.Substring(0, 2).ToUpper();
                    __letterLicInstall = Value.Substring(2, 1).ToUpper();

                    /*On verifie si il n'y qu'un seul logiciel qui est WOST*/
                    if (__letterLicInstall == "W")
                    {
                        __hasOnlyWostLibre = true;
                    }

                    __matching = false;

                    if (__letter == "SY")/*le SYSTELA toujours en premier*/
                    {
                        // SY is always inserted at the head of the list, and TR right behind it,
                        // so "SYATRA" and "TRASYA" both give [SYA, TRA]; a TR already placed moves
                        // one place down, and __tresoIndex with it.
                        values.Insert(0, __letter + __letterLicInstall);
                        __systelaIndex = 0;
                        if (__tresoIndex > -1) { __tresoIndex++; }
                        __matching = true;
                    }
                    if (__letter == "TR") /*la trésorerie juste derrière SYSTELA*/
                    {
                        // When no SY has been seen, __systelaIndex is -1, so TR goes to position
                        // 0. A later SY then lands in front of it.
                        values.Insert(__systelaIndex + 1, __letter + __letterLicInstall);
                        __tresoIndex = __systelaIndex + 1;
                        __matching = true;
                    }
                    if (__letter == "LE" && Module)
                    {
                        // An LE read before both SY and TR is left unmatched and is appended in
                        // arrival order. For "PIALEASYA" with Module this gives [SYA, PIA, LEA].
                        // LE insertion does not shift the stored indices, so "SYALEATRA" gives
                        // [SYA, TRA, LEA].
                        if ((__tresoIndex > -1 || __systelaIndex > -1))
                        {
                            /*Il faut detecter le logiciel ayant le plus grand index*/
                            if (__tresoIndex > __systelaIndex)
                            {
                                values.Insert((__tresoIndex + 1), __letter + __letterLicInstall);
                                __matching = true;
                            }
                            else
                            {
                                values.Insert((__systelaIndex + 1), __letter + __letterLicInstall);
                                __matching = true;
                            }
                        }
                    }
                    // WO and MT never reach the list, whether or not Module is set.
                    if (__letter == "WO" && Module) { __matching = true; }
                    if (__letter == "MT" && Module) { __matching = true; }

                    /* On teste si on ajoute pas des logiciels en double*/
                    if (!Module)
                    {
                        // Without Module, WO, LE and MT are swallowed, and TR, already placed
                        // above, is not added twice. With Module, only WO and MT are dropped.
                        if (__letter == "WO" || __letter == "LE" || __letter == "MT" || __letter == "TR") { __matching = true; }
                    }

                    // Codes not handled above, including unknown ones, are appended in the order
                    // they arrive.
                    if (!__matching)
                    {
                        values.Add(__letter + __letterLicInstall);
                    }

                    // Drops the group just handled. The loop ends when fewer than three characters
                    // remain.
                    Value = Value.Substring(3);
                    __len = Value.Length;
                }

                return values;
            }
            catch (Exception)
            {
                // Reached only when Value is null, because the loop guard keeps every Substring in
                // range. DecrypteWizard's foreach then throws on the null list inside its own try
                // and returns an empty list.
                return null;
            }

        }

        /// <summary>
        /// retourne le type d'installation (a, 1-9 et b et z)
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public static string TypeInstallation(string Code)
        {
            try
            {
                // Each test below is a separate if. For one upper-case character at most one test
                // matches: "A" gives Achat, "W" gives the key-purchase label, "1" to "9" give
                // Démo, "Z" gives Location/achat, and "B" to "V" give Location. W is excluded from
                // the rental range because its upper bound is exclusive. Any other value returns
                // an empty string.
                Code = Code.ToUpper();
                string type = string.Empty;
                //Achat
                if (Code == "A") { type = "Achat"; }
                //Achat Clé
                if (Code == "W") { type = "Achat(clé)"; }
                //Démonstration
                if (Code.CompareTo("1") >= 0 && Code.CompareTo("9") <= 0) { type = "Démo"; }
                //Location/Achat
                if (Code == "Z") { type = "Location/achat"; }
                //Location
                if (Code.CompareTo("B") >= 0 && Code.CompareTo("W") < 0) { type = "Location"; }

                return type;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the last character counts: "01" and "11" both give the first user type, "02" the
        /// second, and "03" the third. Any other ending, such as "00", gives an empty string, for
        /// which GetListeCorrolation returns no links. A null Code also gives an empty string,
        /// through the catch.
        /// </summary>
        public static string FormatTypeUser(string Code)
        {
            try
            {
                string type = string.Empty;
                if (Code.EndsWith("1"))
                {
                    type = "CALNORIO";
                }
                if (Code.EndsWith("2"))
                {
                    type = "SELRIREN";
                }
                if (Code.EndsWith("3"))
                {
                    type = "EF";
                }
                return type;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        private static DateTime GetDateEnd(string Code,DateTime dStartServer)
        {
            // Code is not upper-cased here. Both decoders pass the install character that
            // GetListCodeLogiciel has already upper-cased.
            try
            {
                DateTime dte = new System.DateTime(2001, 1, 1);
                //Achat -> fin d'année en cours
                DateTime dts = new System.DateTime(DateTime.Now.Year, 12, 31);

                // Purchase, key purchase and rent-to-own codes all end at 31 December of the
                // current year.
                if (Code == "A" || Code == "W" || Code == "Z") { return dts; }

                //Démonstration DU SERVER -> on recupere une date de demarrage et on y ajoute le temps défini dans le tableau
                if (Code.CompareTo("1") >= 0 && Code.CompareTo("9") <= 0)
                {
                    // Worked example: "1" gives the start date plus 15 days, "2" gives plus 30
                    // days, and "8" gives plus 120 days. Codes 7 and 9 are special: 7 gives plus 1
                    // day and 9 gives plus 7 days.
                    int Indice = System.Convert.ToInt32(Code);
                    switch (Indice)
                    {
                        case 7:
                            dts = dStartServer.AddDays(1);
                            break;
                        case 9:
                            dts = dStartServer.AddDays(7);
                            break;
                        default:
                            dts = dStartServer.AddDays(15 * Indice);
                            break;
                    }

                }

                // Each letter from B to V returns a fixed first-of-month date, one month apart in
                // letter order, so rental end dates do not depend on dStartServer. Codes outside
                // every range, such as X or Y, keep the year-end date set above.
                if (Code.CompareTo("B") >= 0 && Code.CompareTo("W") < 0) //Location
                {
                    if (Code == "B") return new System.DateTime(2010, 09, 01);
                    if (Code == "C") return new System.DateTime(2010, 10, 01);
                    if (Code == "D") return new System.DateTime(2010, 11, 01);
                    if (Code == "E") return new System.DateTime(2010, 12, 01);
                    if (Code == "F") return new System.DateTime(2011, 01, 01);
                    if (Code == "G") return new System.DateTime(2011, 02, 01);
                    if (Code == "H") return new System.DateTime(2011, 03, 01);
                    if (Code == "I") return new System.DateTime(2011, 04, 01);
                    if (Code == "J") return new System.DateTime(2011, 05, 01);
                    if (Code == "K") return new System.DateTime(2011, 06, 01);
                    if (Code == "L") return new System.DateTime(2011, 07, 01);
                    if (Code == "M") return new System.DateTime(2011, 08, 01);
                    if (Code == "N") return new System.DateTime(2011, 09, 01);
                    if (Code == "O") return new System.DateTime(2011, 10, 01);
                    if (Code == "P") return new System.DateTime(2011, 11, 01);
                    if (Code == "Q") return new System.DateTime(2011, 12, 01);
                    if (Code == "R") return new System.DateTime(2012, 01, 01);
                    if (Code == "S") return new System.DateTime(2012, 02, 01);
                    if (Code == "T") return new System.DateTime(2012, 03, 01);
                    if (Code == "U") return new System.DateTime(2012, 04, 01);
                    if (Code == "V") return new System.DateTime(2012, 05, 01);
                }

                return dts;
            }
            catch (Exception)
            {
                return new System.DateTime(2001, 1, 1);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ServerCode"></param>
        /// <returns></returns>
        private static DateTime ServerCodeToDateStart(string ServerCode)
        {
            try
            {
                // An empty code, like any failure below, yields the fixed reference date that the
                // method also adds ticks to.
                if (ServerCode == string.Empty) return new System.DateTime(2001, 1, 1);
                DateTime dte = new System.DateTime(2001, 1, 1);
                //on décode le code server : PDD-SJPR9S-41A04E
                string[] Split = ServerCode.Split('-');//on reçoit 3 éléments à partir du code serveur (PDD SJPR9S 41A04E)
                string ticksHexa = Split[2];//en position 2 il y a la valeur hexadécimal contenant le nombre de ticks 
                string ticks = long.Parse(ticksHexa, System.Globalization.NumberStyles.HexNumber).ToString();//on converti en decimal
                long iNombreTick = System.Convert.ToInt64(ticks);
                DateTime dtRef = new System.DateTime(2001, 1, 1);//on positionne la date de départ
                long dTemp = iNombreTick * 864000000 + dtRef.Ticks;//on ajoute la date retravailler à la date de ref
                dte = new DateTime(dTemp);//et on passe en value de retour
                return dte;
            }
            catch (Exception)
            {
                return new System.DateTime(2001, 1, 1);
            }
        }

        /// <summary>
        /// retourne si l'application est bloquée par un registre indiquant une location terminée
        /// </summary>
        /// <param name="wizard"></param>
        /// <param name="AppId"></param>
        /// <returns></returns>
        private static int GetLaunchedByAppRegistry(string wizard,string AppId)
        {
            try
            {
                // The key path is the registry root, then the product name found for this wizard
                // under that root, then the wizard, then AppId. Any failure yields 0, the same
                // launch value the decoders store.
                string reg = HelperRegistry._getProductNameBy("Software\\Calnorio 2010",wizard); 
                return HelperRegistry.TryReadLaunch("Software\\Calnorio 2010\\" + reg + "\\" + wizard + "\\" + AppId,false,true);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// retourne la date inscrite au registre pour une locations en dates
        /// </summary>
        /// <param name="wizard"></param>
        /// <param name="AppId"></param>
        /// <returns></returns>
        private static DateTime GetDateEndByRegistry(string wizard,string AppId)
        {
            try
            {
                // Reads the same key layout as GetLaunchedByAppRegistry. Any failure yields the
                // reference date used by the other date helpers.
                string reg = HelperRegistry._getProductNameBy("Software\\Calnorio 2010",wizard);
                return HelperRegistry.TryReadEndRent("Software\\Calnorio 2010\\" + reg + "\\" + wizard + "\\" + AppId,false,true);
            }
            catch (Exception)
            {
                return new System.DateTime(2001, 1, 1);
            }
        }
        
        #endregion
        #region NON-SHARED
        /// <summary>
        /// Méthode qui décrypte un WIZARD
        /// </summary>
        /// <param name="wizard"></param>
        /// <param name="Module"></param>
        /// <param name="ServerCode"></param>
        /// <returns></returns>
        public List<WLogiciel> DecrypteWizard(string Wizard, bool Module, string ServerCode)
        {
            
            // ServerCode must not be null: its Trim runs before the try block, so a null throws to
            // the caller. A non-empty code replaces the current time as the start date for demo
            // end dates.
            DateTime dServer = System.DateTime.Now;//date du démarrage du decodage
            if (ServerCode.Trim() != string.Empty) dServer = ServerCodeToDateStart(ServerCode);//Ou date de demarrage
             Wizard = Wizard.TrimEnd();
            List<WLogiciel> setup = new List<WLogiciel>();
            string EtatUtilisateur = string.Empty;
            try
            {
                int len = Wizard.Length;
                string prefixe = "";
                string prefixe1 = "";
                string code = "";
                // Layout: four characters, then a two-character user state at index 4, then two
                // characters, then the code groups from index 8. Worked example: "ABCD01EFSYATRA"
                // gives state "01" (the first user type) and code "SYATRA", so the result is [SYA,
                // TRA]. Two WLogiciel entries follow, each labelled Achat with a year-end date. A
                // wizard shorter than eight characters throws here and yields an empty list.
                prefixe = Wizard.Substring(0, 4);
                EtatUtilisateur = Wizard.Substring(4, 2);
                prefixe1 = Wizard.Substring(6, 2);
                code = Wizard.Substring(8, len - 8);

                //je recupère les associations à chaque logiciel
                List<WLink> Assoc = GetListeCorrolation(FormatTypeUser(EtatUtilisateur));

                //séparation des logiciels
                List<string> LogID = GetListCodeLogiciel(code, Module);

                string CodeLogiciel = string.Empty;
                string TypeInstall = string.Empty;

                string nom = string.Empty;
                string exeName = string.Empty;
                string exeId = string.Empty;
                string Manifest = string.Empty;

                // Entries are produced in GetListCodeLogiciel's order, not in wizard order.
                foreach (string l in LogID)
                {
                    CodeLogiciel = l.Substring(0, 2);
                    TypeInstall = l.Substring(2, 1);

                    
                    //essai de rapprochement avec liste de logiciels 
                    foreach (WLink w in Assoc)
                    {
                        //Rapprochement type util/codelog
                        if (w.Type == FormatTypeUser(EtatUtilisateur).ToUpper() && w.Code == CodeLogiciel)
                        {
                            nom = w.Nom;
                            exeName = w.ExeName;
                            exeId = w.ExeId;
                            Manifest = w.Manifest;
                            WLogiciel soft = new WLogiciel(CodeLogiciel, TypeInstall, GetDateEnd(TypeInstall,dServer), 0,
                                                            nom, TypeInstallation(TypeInstall),
                                                            exeName, exeId, FormatTypeUser(EtatUtilisateur), Manifest, null);

                            setup.Add(soft);
                        }
                    } 
                }

            }
            catch
            {
                // Any exception ends decoding, and the entries already added are returned.
                EtatUtilisateur = string.Empty;
            }

            return setup;
        }

        /// <summary>
        /// Méthode pour decrypter les information enregistré au registre
        /// </summary>
        /// <param name="Wizard"></param>
        /// <param name="Module"></param>
        /// <param name="Ticks"></param>
        /// <returns></returns>
        public static List<WLogiciel> DecrypteWizardByRegistry(string Wizard, bool Module, string Ticks)
        {
            // Ticks is converted before the try block, so an empty or non-decimal value throws to
            // the caller instead of falling back to the current time.
            long ticks = System.Convert.ToInt64(Ticks);
            DateTime dServer = System.DateTime.Now;//date du démarrage du decodage
            if (Ticks.Trim() != string.Empty) dServer = ServerCodeToDateStart(Ticks);//Ou date de demarrage
            Wizard = Wizard.TrimEnd();
            List<WLogiciel> setup = new List<WLogiciel>();
            string EtatUtilisateur = string.Empty;
            try
            {
                // Layout: two characters, a two-character user state at index 2, two characters,
                // four characters, then the code groups from index 10 up to the last two
                // characters. Worked example: a 15-character wizard yields a 3-character code, one
                // group. Fewer than 12 characters throws and yields an empty list.
                int len = Wizard.Length;
                string[] names = { Wizard.Substring(0, 2) , Wizard.Substring(len-2, 2) };
                EtatUtilisateur = Wizard.Substring(2, 2);
                string maybe = Wizard.Substring(4, 2);
                string uniqueKey = Wizard.Substring(6, 4);
                string code = Wizard.Substring(10, len - 12);

                //je recupère les associations à chaque logiciel
                List<WLink> Assoc = GetListeCorrolation("99");

                //séparation des logiciels
                List<string> LogID = GetListCodeLogiciel(code, Module);

                string CodeLogiciel = string.Empty;
                string TypeInstall = string.Empty;

                string nom = string.Empty;
                string exeName = string.Empty;
                string exeId = string.Empty;
                string Manifest = string.Empty;

                foreach (string l in LogID)
                {
                    CodeLogiciel = l.Substring(0, 2);
                    TypeInstall = l.Substring(2, 1);


                    //essai de rapprochement avec liste de logiciels 
                    foreach (WLink w in Assoc)
                    {
                        //Rapprochement type util/codelog
                        if (w.Type == FormatTypeUser(EtatUtilisateur).ToUpper() && w.Code == CodeLogiciel)
                        {
                            nom = w.Nom;
                            exeName = w.ExeName;
                            exeId = w.ExeId;
                            Manifest = w.Manifest;
                            WLogiciel soft = new WLogiciel(CodeLogiciel, TypeInstall, GetDateEnd(TypeInstall, dServer), 0,
                                                            nom, TypeInstallation(TypeInstall),
                                                            exeName, exeId, FormatTypeUser(EtatUtilisateur), Manifest, null);

                            setup.Add(soft);
                        }
                    }
                }

            }
            catch
            {
                EtatUtilisateur = string.Empty;
            }

            return setup;
        }

        public static void TryUpdateParamDta(string pathOld,HelperStamp info)
        {
            // An empty pathOld means the old PARAM.DTA is looked for in the new install folder
            // itself.
            if (pathOld == string.Empty) pathOld = info.InstallDir;
            // Nothing here is wrapped in a try. A missing FIC01 folder or an I/O failure while
            // copying or writing propagates to the caller.
            FileInfo f = new FileInfo(pathOld + "\\PARAM.DTA");
            HelperIniFile calnorio;
            //on veut récupérer les données réseaux
            bool donneesLocales = HelperUNC.GetValue(info.DataDir);
            //sauvegarde dans un dossier en fonction du type d'architecture
            string pathOut = string.Empty;
            // When HelperUNC.GetValue returns true, the file goes under InstallDir\FIC01.
            // Otherwise it goes under DataDir\FIC01, and the RESEAU and DISTANT keys are written
            // below.
            if (f.Exists)
            {
                if (donneesLocales) pathOut = info.InstallDir + "\\FIC01\\" + "PARAM.DTA";
                else pathOut = info.DataDir + "\\FIC01\\" + "PARAM.DTA";
                // A PARAM.DTA already at the destination, as on a reinstall, is replaced.
                f.CopyTo(pathOut, true);
                calnorio = new HelperIniFile(pathOut);
            }
            else 
            {
                // With no earlier PARAM.DTA, a new file is seeded with the default COMPOSANTS
                // lines before the common keys are written.
                if (donneesLocales) calnorio = new HelperIniFile(info.InstallDir + "\\FIC01\\PARAM.DTA");
                else calnorio = new HelperIniFile(info.DataDir + "\\FIC01\\PARAM.DTA");
                calnorio.IniWriteValue("COMPOSANTS", "SY00", "255,008,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "SO00", "255,008,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "IM00", "255,008,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "CS00", "255,008,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "CT00", "255,008,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "PE00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "RU00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "PA00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "PF00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "PS00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "PI00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "EA00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
                calnorio.IniWriteValue("COMPOSANTS", "PT00", "255,007,031,005,65535,,,,,,,,,,,,,,,,,,,,,,,,,,,");
            }
            // The trailing commas are stripped again by GetFIC01From. A DataDir of "D:\DATA\" is
            // written as "D:\DATA\FIC01,,,," and read back as "D:\DATA\FIC01".
            calnorio.IniWriteValue("COMPOSANTS", "REPERTOIREF", info.DataDir.TrimEnd('\\') + "\\FIC01,,,,,,,,,,,,,,,,");
            calnorio.IniWriteValue("COMPOSANTS", "VERSION", "2,,,,,");
            // USER is rewritten for each software, so the last entry's user type is the one kept.
            // With an empty Logiciels list, USER, RESEAU and DISTANT are not written at all.
            foreach (WLogiciel s in info.Logiciels)
            {
                calnorio.IniWriteValue("COMPOSANTS", "USER", s.TypeUser + ",,,,,,,,,,,,,,,,");
                if (!donneesLocales)
                {
                    calnorio.IniWriteValue("COMPOSANTS", "RESEAU", "1");
                    calnorio.IniWriteValue("COMPOSANTS", "DISTANT", info.DataDir.TrimEnd('\\') + "\\FIC01");
                }
            }
        }
        #endregion

        #region SECURITY Updating

        /// <summary>
        /// Store les données securisée
        /// </summary>
        /// <param name="info"></param>
        public static void StoreSecureToXml(HelperStamp info)
        {
            // Passes the whole stamp on unchanged. Which of its data is stored is decided by
            // HelperSectionConfiguration.AddSecureToXml.
            HelperSectionConfiguration.AddSecureToXml(info);
        }

        /// <summary>
        /// Test si l'identifiant de produit correspond à Ifc-expert
        /// </summary>
        /// <returns></returns>
        public static bool IsMsiIFCExpert(HelperStamp hs)
        {
            bool retour = false;
            try
            {
                // True when ProductCode contains the fixed product GUID. A null ProductCode
                // throws, and the catch rethrows it. LinkStartPrograms, ProcessUpdateSecurity and
                // GetDataPathFromPreviousVersion catch it in turn.
                retour = hs.ProductCode.Contains("{99B0B422-1D98-4EC0-9911-A41A4F3DD4D7}") ||
                         hs.ProductCode == "{99B0B422-1D98-4EC0-9911-A41A4F3DD4D7}";
                return retour;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Création des raccourcis qui pont vers l'activation
        /// </summary>
        /// <param name="info"></param>
        public static void CreateShortCutsCalnorioTools(HelperStamp info)
        {
            try
            {
                // Creates one desktop link to the activation exe in InstallDir. Any failure is
                // ignored. RemoveShortCutActivation deletes a link by this same file name.
                string Bureau = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).Trim();
                ShellShortcut lien = new ShellShortcut(Bureau + "\\Activation Calnorio.lnk");
                lien.WorkingDirectory = info.InstallDir;
                lien.Path = info.InstallDir + "\\Calnorio.Activation.UI.exe";
                lien.Save();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// création des raccourcis
        /// </summary>
        /// <param name="info"></param>
        public static void CreateShortCuts(List<WLogiciel> softs, HelperStamp info)
        {
            try
            {
                //Infos shortcut on desktop
                string Bureau = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).Trim();
                //Infos shortcut on menu start
                string menuDemarrer = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs).Trim();

                string setup;
                string links;

                //recupère un menu selon le logiciel et le sauvegarde au catalogue avec le nom du logiciel
                foreach (WLogiciel h in softs)
                {
                    setup = info.InstallDir + "\\" + h.ExeName;
                    links = "\\" + h.NomLogiciel + ".lnk";
                    #region Creation de link sur le Bureau
                    try
                    {
                        // The desktop link is saved for every software.
                        ShellShortcut lien = new ShellShortcut(Bureau + links);
                        lien.WorkingDirectory = info.InstallDir;
                        lien.Path = setup;
                        lien.Save();
                    }
                    catch (Exception)
                    {

                    }
                    #endregion

                    #region Creation de link dans le menu demarrer
                    // This is the per-user Programs folder, not the common folder that
                    // LinkStartPrograms and Removing scan.
                    if (!Directory.Exists(menuDemarrer))
                    {
                        try
                        {
                            Directory.CreateDirectory(menuDemarrer);
                        }
                        catch (Exception)
                        {

                        } 
                    }
                    // The Start menu link is created only when absent, so an existing link with
                    // this name keeps its old target.
                    if (!File.Exists(menuDemarrer + links))
                    {
                        try
                        {
                            ShellShortcut lien = new ShellShortcut(menuDemarrer + links);
                            lien.WorkingDirectory = info.InstallDir;
                            lien.Path = setup;
                            lien.Save();
                        }
                        catch (Exception)
                        {

                        }
                        
                    }
                    #endregion
                }
                // Runs after the loop. Each link failure above is swallowed on its own, so the
                // activation link is still attempted.
                CreateShortCutsCalnorioTools(info);
            }
            catch (Exception)
            {

            }
        }

        public static void RemovingShortCut(string pathdir, string manu, string pname)
        {
            try
            {
                string Bureau = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).Trim();
                string menuDemarrer = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs).Trim();
                // début de la cible des liens à retirer : le dossier d'installation
                string cible = pathdir.TrimEnd('\\').ToUpper() + "\\";

                // The trailing backslash in cible stops near-matches. With pathdir "C:\APP", a
                // link to "C:\APP2\X.EXE" is not deleted, while one to "C:\APP\X.EXE" is. Only
                // .lnk files directly in each folder are scanned, not subfolders.
                if (Directory.Exists(Bureau))
                {
                    DirectoryInfo diBureau = new DirectoryInfo(Bureau);
                    // Only the links whose target lies in pathdir, the install folder, are deleted.
                    // Each failure is skipped so the remaining links are still tried.
                    FileInfo[] raccourcis = diBureau.GetFiles("*.lnk");
                    foreach (FileInfo lnk in raccourcis)
                    {
                        try
                        {
                            IWshShortcut shortcut = (IWshShortcut)new WshShellClass().CreateShortcut(lnk.FullName);
                            if (shortcut.TargetPath.ToUpper().StartsWith(cible)) lnk.Delete();
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }

                if (Directory.Exists(menuDemarrer))
                {
                    DirectoryInfo diMenuD = new DirectoryInfo(menuDemarrer);
                    // As on the desktop, only the links of the per-user Programs root that point
                    // into pathdir are deleted.
                    FileInfo[] raccourcis = diMenuD.GetFiles("*.lnk");
                    foreach (FileInfo lnk in raccourcis)
                    {
                        try
                        {
                            IWshShortcut shortcut = (IWshShortcut)new WshShellClass().CreateShortcut(lnk.FullName);
                            if (shortcut.TargetPath.ToUpper().StartsWith(cible)) lnk.Delete();
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public static void RemoveShortCutActivation()
        {
            try
            {
                string Bureau = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).Trim();

                // Deletes the link by its exact file name, whatever it points to.
                if (Directory.Exists(Bureau))
                {
                    DirectoryInfo diBureau = new DirectoryInfo(Bureau);
                    FileInfo[] raccourcis = diBureau.GetFiles("Activation Calnorio.lnk");
                    foreach (FileInfo lnk in raccourcis)
                    {
                        try
                        {
                            lnk.Delete();
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// retourne le wizard à partir d'un répertoire serveur
        /// </summary>
        /// <param name="pathdir"></param>
        /// <returns></returns>
        public static string WizardFromSetupDta(string pathdir)
        {
            try
            {
                // SETUP.DTA's first line is read and skipped, and the second line is returned as
                // the wizard. A file with a single line returns null. A missing file or a read
                // error returns an empty string.
                string wizard = string.Empty;
                string SetupDtaPath = pathdir + "\\SETUP.DTA";
                StreamReader sr = File.OpenText(SetupDtaPath);
                string code = sr.ReadLine();
                wizard = sr.ReadLine();
                sr.Close();
                return wizard;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// retourne le path de la base fic01 telle qu'elle est décrite dans PARAM.DTA
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetFIC01From(string path)
        {
            try
            {
                // Reads REPERTOIREF from the PARAM.DTA under the FIC01 folder of the given path.
                // Commas become spaces and are then trimmed, undoing the padding that
                // TryUpdateParamDta writes.
                HelperIniFile ini = new HelperIniFile(path + "\\FIC01\\PARAM.DTA");
                string res = ini.IniReadValue("COMPOSANTS", "REPERTOIREF");
                res = res.Replace(',', ' ');
                return res.Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// helper pour retourne le répertoire de données de la version précédente patchée
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static string GetDataPathFromPreviousVersion(HelperStamp hs)
        {
            try
            {
                // The registry value is taken from one of two keys, depending on IsMsiIFCExpert.
                // The folder it names is then read as the old install folder holding
                // FIC01\PARAM.DTA.
                if(IsMsiIFCExpert(hs)) return GetFIC01From(HelperRegistry.TryRead("Software\\IFC", "REPERT", false, false));
                return GetFIC01From(HelperRegistry.TryRead("Software\\CALNORIO", "REPERT", false, false));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static void Removing(WLink log, HelperStamp info)
        {
            // No try covers this method, so the first failed delete propagates to
            // RemoveSetByWizard, and earlier deletes stay done.
            if (File.Exists(info.InstallDir + "\\" + log.ExeName))
            {
                File.Delete(info.InstallDir + "\\" + log.ExeName);
            }
            //Suppression de l'ancien fichier de config
            if (File.Exists(info.InstallDir + "\\" + log.ExeName + ".config"))
            {
                File.Delete(info.InstallDir + "\\" + log.ExeName + ".config");
            }

            //On les supprime de tous les links
            #region Recherche des links
            //links desktop
            FileInfo[] links = LinkDesktop();


            // LinkDesktop and LinkStartPrograms return null when their folder cannot be read, and
            // there is then no link to remove.
            foreach (FileInfo lnk in links ?? new FileInfo[0])
            {
                WshShell shell = new WshShellClass();
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(lnk.FullName);
                // Links are matched by whether their target path contains the exe name,
                // case-insensitive.
                if (shortcut.TargetPath.ToUpper().Contains(log.ExeName.ToUpper()))
                {
                    lnk.Delete();
                }
            }
            //menu programmes
            links = LinkStartPrograms(info);

            foreach (FileInfo lnk in links ?? new FileInfo[0])
            {
                WshShell shell = new WshShellClass();
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(lnk.FullName);
                if (shortcut.TargetPath.ToUpper().Contains(log.ExeName.ToUpper()))
                {
                    lnk.Delete();
                }
            }

            #endregion

        }
        
        /// <summary>
        /// Permet de determiner si le wizard doit être transformé ou pas
        /// </summary>
        /// <param name="wizard"></param>
        /// <returns></returns>
        private static string DetectAndFormat(string wizard)
        {
            try
            {
                string res = string.Empty;
                // A wizard containing "0143" anywhere has its first ten characters replaced by a
                // fixed eight-character head. DecrypteWizard then reads its user state and code
                // from the new positions.
                if (wizard.Contains("0143"))
                {
                    res = "FED40201" + wizard.Substring(10, wizard.Length - 10);
                }else res = wizard;
//On teste si le type util est 01 ou Vide
                if (res == string.Empty) res = "FED40201PIAMTAWOA";
                else res = res.ToUpper().Replace("0P","OP");
                return res;
            }
            catch (Exception)
            {
                return string.Empty;
            }        
        }

        /// <summary>
        /// Retourne une liste de fichiers à retirer des links
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static List<string> GetOldExeToRemove(string path)
        {
            List<string> lstr = new List<string>();
            try
            {
                // Decodes the previous install's SETUP.DTA with Module set and no server code. It
                // keeps each non-empty exe name and adds the two fixed exe names. An empty path or
                // any failure returns null, which TryUpdateShortCuts treats as nothing to do.
                if (path != string.Empty)
                {
                    string p = path + "\\SOURCES";
                    string wizard = WizardFromSetupDta(p);
                    wizard = DetectAndFormat(wizard);
                    HelperLogiciel h = new HelperLogiciel();
                    List<WLogiciel> Cat = h.DecrypteWizard(wizard, true, string.Empty);
                    foreach (WLogiciel c in Cat)
                    {
                        if(c.ExeName!=string.Empty)
                        lstr.Add(c.ExeName);
                    }
                    //on rajoute l'activation standart
                    lstr.Add("CRISTAL.EXE");
                    lstr.Add("FVIOUTIL.EXE");
                    return lstr;
                }
                else
                    return null;
            }
            catch  (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Essai de mise à jour des fichiers link
        /// </summary>
        /// <param name="targets"></param>
        /// <param name="pathOld"></param>
        /// <param name="links"></param>
        private static void TryUpdateShortCuts(List<string> targets, string pathOld, FileInfo[] links,string NewPath)
        {
            // Only targets whose file still exists in pathOld\SOURCES are processed.
            if (targets == null || links == null) return;
            foreach (string l in targets)
            {
                if (l != string.Empty)
                {
                    FileInfo fito = new FileInfo(pathOld + "\\SOURCES\\" + l);
                    if (fito.Exists)
                    {
                        foreach (FileInfo lin in links)
                        {
                            try
                            {
                                WshShell shell = new WshShellClass();
                                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(lin.FullName);
                                // This test is case-sensitive, unlike the exact-target test below.
                                // Any link whose target contains either fixed exe name is deleted.
                                if (shortcut.TargetPath.Contains("CRISTAL") || shortcut.TargetPath.Contains("FVIOUTIL"))
                                {
                                    lin.Delete();
                                }
                                // A link pointing exactly at the old file, ignoring case, is
                                // retargeted to NewPath. Its working folder is set to NewPath and
                                // its icon to NewPath\bin\<exe>.ico. A failure on one link skips
                                // only that link.
                                if (shortcut.TargetPath.ToUpper() == fito.FullName.ToUpper())
                                {
                                    shortcut.TargetPath = NewPath + "\\" + l;
                                    shortcut.WorkingDirectory = NewPath;
                                    shortcut.IconLocation = NewPath + "\\bin\\" + l + ".ico";
                                    shortcut.Save();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        public static string ProcessUpdateSecurity(HelperStamp stamp)
        {
            try
            {
                //On recherche le repertoire précédent
                string pathOld = HelperRegistry.TryRead("Software\\CALNORIO", "REPERT", false, false);
                bool IsIfc = IsMsiIFCExpert(stamp);
                if (IsIfc) pathOld = HelperRegistry.TryRead("Software\\IFC", "REPERT", false, false);
                if (pathOld != string.Empty)
                {
                    List<string> lstr = GetOldExeToRemove(pathOld);
                    TryUpdateShortCuts(lstr, pathOld, LinkDesktop(),stamp.InstallDir);
                    TryUpdateShortCuts(lstr, pathOld, LinkStartPrograms(stamp),stamp.InstallDir);
                    //On essai d'atteindre l'@ supposée des barres de raccourcis 
                    if (Environment.OSVersion.Version.Major >= 6) TryUpdateShortCuts(lstr, pathOld, LinkTaskBar(),stamp.InstallDir);
                }
                //trim le résultat pour présentation
                return pathOld.Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// permet de supprimer le secure desuet
        /// </summary>
        private static void TryRemoveOldSecure(HelperStamp stamp)
        {
            try
            { 
                List<string> lstr = new List<string>();
                lstr.Add("SYSYS.SYSx");
                lstr.Add("TRSYS.SYSx");
                lstr.Add("WOSYS.SYSx");
                lstr.Add("CSSYS.SYS");
                lstr.Add("CTSYS.SYS");
                lstr.Add("EASYS.SYS");
                lstr.Add("EXSYS.SYS");
                lstr.Add("IESYS.SYS");
                lstr.Add("IMSYS.SYS");
                lstr.Add("LESYS.SYS");
                lstr.Add("MTSYS.SYS");
                lstr.Add("OPSYS.SYS");
                lstr.Add("PASYS.SYS");
                lstr.Add("PESYS.SYS");
                lstr.Add("PISYS.SYS");
                lstr.Add("PPSYS.SYS");
                lstr.Add("RUSYS.SYS");
                lstr.Add("SYSYS.SYS");
                lstr.Add("TRSYS.SYS");
                lstr.Add("WOSYS.SYS");

                #region suppression de fichiers .SYS
                    string fichier = "";
                    // For each software, deletes C:\<code>.SYS; code "SY" gives C:\SY.SYS.
                    // Attributes are reset first because FileInfo.Delete refuses read-only files.
                    // One try covers both passes, so the first failure silently ends the whole
                    // cleanup.
                    foreach (WLogiciel l in stamp.Logiciels)
                    {
                        fichier = l.CodeLogiciel + ".SYS";
                        FileInfo fi = new FileInfo(@"C:\" + fichier);
                        if (fi.Exists)
                        {
                            fi.Attributes = FileAttributes.Normal;
                            fi.Delete();
                        }
                    }
                #endregion

                #region Suppression sur le pathOld
                    // Repeats ProcessUpdateSecurity's registry lookup to find the previous folder.
                    // The old exes listed by GetOldExeToRemove are deleted from its SOURCES
                    // subfolder, and a null list ends here through the catch.
                    string pathOld = HelperRegistry.TryRead("Software\\CALNORIO", "REPERT", false, false);
                    if (IsMsiIFCExpert(stamp)) pathOld = HelperRegistry.TryRead("Software\\IFC", "REPERT", false, false);
                    if (pathOld != string.Empty)
                    {
                        List<string> listExe = GetOldExeToRemove(pathOld);
                        foreach (string s in listExe)
                        {
                            FileInfo fi = new FileInfo(pathOld + "\\SOURCES\\" + s);
                            if (fi.Exists || fi.FullName.Contains("CRISTAL") || fi.FullName.Contains("FVIOUTIL")) fi.Delete();
                        }

                    }
                #endregion
            }
            catch (Exception)
            {

            }
        }

        public static void FinalizeSecure(HelperStamp stamp,string pathOld)
        {
            try
            {
                // Shortcuts are created before the old files are removed. With a previous folder
                // only the activation link is added; otherwise a link is created for each software
                // in the stamp.
                if (pathOld != string.Empty)
                {
                    CreateShortCutsCalnorioTools(stamp);
                }
                else
                {
                    CreateShortCuts(stamp.Logiciels, stamp);
                }
                //suppression du Secure si il pointait sur un autre répertoire 
                TryRemoveOldSecure(stamp);
           }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region SHORTCUTS

        /// <summary>
        /// retourne le répertoire de la barre de raccourci du démarrage rapide 
        /// </summary>
        /// <returns></returns>
        private static FileInfo[] LinkTaskBar()
        {
            try
            {
                // Builds the path under the roaming application-data folder. A missing folder
                // makes GetFiles throw, so the method returns null.
                string chemin = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                                    + "\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar";
                DirectoryInfo dtb = new DirectoryInfo(chemin);
                return dtb.GetFiles("*.lnk");
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// retourne le répertoire des Tous les programmes
        /// </summary>
        /// <returns></returns>
        private static FileInfo[] LinkStartPrograms(HelperStamp hs)
        {
            try
            {
                

                // Lists the .lnk files of the common Programs folder, in the subfolder chosen by
                // IsMsiIFCExpert. A missing subfolder, or an exception from IsMsiIFCExpert,
                // returns null.
                StringBuilder builder = new StringBuilder(260);
                SHGetSpecialFolderPath(IntPtr.Zero, builder, CSIDL_COMMON_PROGRAMS, false);
                string prog = builder.ToString();
                DirectoryInfo dinfo;
                if (IsMsiIFCExpert(hs)) dinfo= new DirectoryInfo(prog + "\\Example Publisher\\IFC-Expert");
                else dinfo = new DirectoryInfo(prog + "\\Example Software House");
                    
                
                return dinfo.GetFiles("*.lnk");
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Retourne le répertoire du bureau qui peut avoir plusieurs raccourcis
        /// </summary>
        /// <returns></returns>
        private static FileInfo[] LinkDesktop()
        {
            try
            {
                // Only the current user's desktop is scanned. Links placed on the shared desktop
                // are not returned here.
                string bureau = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop).Trim();
                //C'est un chemin unique
                DirectoryInfo dinfo = new DirectoryInfo(bureau);
                return dinfo.GetFiles("*.lnk");
            }
            catch (Exception)
            {

                return null;
            }
        } 
        #endregion

        #endregion
    }
}
