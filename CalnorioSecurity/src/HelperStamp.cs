/*
 * Keeps an installation's licence stamp: product identity, install and data folders, machine
 * fingerprint values, a server code with activation times derived from it, and several flags. The
 * stamp is stored as XML in a stamp.xml file or a memory stream, DES-encrypted when a key is
 * given. WriteToXml first takes product details from an installer context and copies them to the
 * current user's registry, then fills the fingerprint fields, picks the target file and
 * serializes. DecryptStampTo and ReadFromXml read the file back into a new instance; if the file
 * is missing, DecryptStampTo first writes a fresh stamp built from the registry copy whose install
 * folder matches. Setting ServerCode recomputes Start, End and Elaps.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Collections.Generic;
using static Calnorio.Security.HelperLogiciel;
namespace Calnorio.Security
{
    /// <summary>
    /// Only public read/write properties without XmlIgnore go into the XML. When reading,
    /// XmlSerializer builds the object through the parameterless constructor, so ignored members
    /// such as DESKey, fingerprint, Context and SaveToPath come back with constructor defaults
    /// rather than saved values.
    /// </summary>
    [Serializable]
    public class HelperStamp
    {
        #region Member Private
        /// <summary>
        /// Relative file name that WriteToXml falls back to when no other target is chosen, so it
        /// resolves against the process's current directory; the constructor also puts it into
        /// DESFileCrypt.
        /// </summary>
        private const string SerializedFile = @"stamp.xml";
        private string _client;
        private string _wizard;
        /// <summary>
        /// Raw server code as last assigned; only SetServerCode writes it, and that method also
        /// derives _start, _end and _elaps from it.
        /// </summary>
        private string _servercode;
        private string _manufacturer;
        private string _productName;
        private string _productCode;
        private string _dsk;
        private string _mac;
        private string _mid;
        private string _installDir;
        private string _dataDir;
        private string _desfile;
        private string _deskey;
        private Guid _guid;
        private bool _reseau;
        private bool _KeySecure;
        private bool _verifyupdate;
        private bool _WD5toWD11;
        private bool _actif;
        /// <summary>
        /// Backing field of StateModify.
        /// </summary>
        private bool _stateActivation;
        private bool _InCreatingCustomer;
        private HelperFingerPrint _fingerprint;
        private InstallContext _context;
        private List<WLogiciel> _logiciels;
        /// <summary>
        /// _end, _start and _elaps hold hexadecimal text produced by HelperSecure.GetHexa, normally
        /// derived from the server code by SetServerCode.
        /// </summary>
        private string _end;
        private string _start;
        private string _elaps;
        /// <summary>
        /// Target file for WriteToXml; after a write it holds the full path actually used.
        /// </summary>
        private string _savetoPath;
        private int _nombre;
        private string _mail;
        #endregion

        #region XML

        public string Mail
        {
            get { return _mail; }
            set { _mail = value; }
        }

        /// <summary>
        /// Creation du fichier Xml par la Wizard de fabrication
        /// </summary>
        [XmlIgnore]
        public bool InCreatingCustomer
        {
            get
            {
                return _InCreatingCustomer;
            }
            set
            {
                _InCreatingCustomer = value;
            }
        }

        /// <summary>
        /// guid du logiciel
        /// </summary>
        public Guid Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        /// <summary>
        /// Autorisation a utiliser la cle d'encryption cachée
        /// </summary>
        public bool KeySecure
        {
            get
            {
                return _KeySecure;
            }
            set
            {
                _KeySecure = value;
            }
        }

        /// <summary>
        /// Nombre de reinstallation
        /// </summary>
        public int Nombre
        {
            get
            {
                return _nombre;
            }
            set
            {
                _nombre = value;
            }
        }

        /// <summary>
        /// Nom du Client
        /// </summary>
        public string Client
        {
            get
            {
                return _client;
            }
            set
            {
                _client = value;
            }
        }

        /// <summary>
        /// Guid du logiciel installé
        /// </summary>
        public string Wizard
        {
            get
            {
                return _wizard;
            }
            set
            {
                _wizard = value;
            }
        }


        /// <summary>
        /// Code du serveur
        /// </summary>
        public string ServerCode
        {
            get
            {
                return _servercode;
            }
            set
            {
                // Goes through SetServerCode, so every assignment also recomputes Start, End and
                // Elaps when the code parses. This includes the assignments in the constructor and
                // those the serializer makes while reading a stamp.
                SetServerCode(value);
            }
        }

        /// <summary>
        /// Constructeur Client
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                _manufacturer = value;
            }
        }

        /// <summary>
        /// Nom de l'eXecutable
        /// </summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                _productName = value;
            }
        }

        /// <summary>
        /// Code du programme 
        /// </summary>
        public string ProductCode
        {
            get
            {
                return _productCode;
            }
            set
            {
                _productCode = value;
            }
        }

        /// <summary>
        /// fingerprint
        /// </summary>
        public string PatentDsk
        {
            get
            {
                return _dsk;
            }
            set
            {
                _dsk = value;
            }
        }

        /// <summary>
        /// fingerprint
        /// </summary>
        public string PatentMac
        {
            get
            {
                return _mac;
            }
            set
            {
                _mac = value;
            }
        }

        /// <summary>
        /// fingerprint
        /// </summary>
        public string PatentMid
        {
            get
            {
                return _mid;
            }
            set
            {
                _mid = value;
            }
        }
        /// <summary>
        /// Repertoire d'installation
        /// </summary>
        public string InstallDir
        {
            get
            {
                return _installDir;
            }
            set
            {
                _installDir = value;
            }
        }

        /// <summary>
        /// Repertiore des données
        /// </summary>
        public string DataDir
        {
            get { return _dataDir; }
            set { _dataDir = value; }
        }

        /// <summary>
        /// Not saved in the XML. When it is empty, WriteToXml derives the target from InstallDir;
        /// after a write it is replaced by the file's full path.
        /// </summary>
        [XmlIgnore]
        public string SaveToPath
        {
            get
            {
                return _savetoPath;
            }
            set
            {
                _savetoPath = value;
            }
        }

        /// <summary>
        /// flag Reseau
        /// </summary>
        public bool Reseau
        {
            get
            {
                return _reseau;
            }
            set
            {
                _reseau = value;
            }
        }

        /// <summary>
        /// flag VerifyUpdate
        /// </summary>
        public bool VerifyUpdate
        {
            get
            {
                return _verifyupdate;
            }
            set
            {
                // Routed through SetVerifyUpdate, which only stores the value.
                SetVerifyUpdate(value);
            }
        }

        /// <summary>
        /// flag Wd55.db en wd11.db
        /// </summary>
        public bool WD55toWD11
        {
            get
            {
                return _WD5toWD11;
            }
            set
            {
                _WD5toWD11 = value;
            }
        }

        /// <summary>
        /// flag Actif si le serveur a indiqué son Client
        /// </summary>
        public bool Actif
        {
            get
            {
                return _actif;
            }
            set { _actif = value; }
        }


        /// <summary>
        /// flag StateModify pour le réseau, si le serveur a répondu il faut réactiver le client
        /// </summary>
        public bool StateModify
        {
            get
            {

                return _stateActivation;
            }
            set
            {
                _stateActivation = value;
            }
        }

        /// <summary>
        /// Members fingerPrint
        /// </summary>
        [XmlIgnore]
        public HelperFingerPrint fingerprint
        {
            get
            {
                return _fingerprint;
            }
            set
            {
                _fingerprint = value;
            }
        }

        /// <summary>
        /// DES file crypt
        /// </summary>
        [XmlIgnore]
        public string DESFileCrypt
        {
            get
            {
                return _desfile;
            }
            set
            {
                _desfile = value;
            }
        }

        /// <summary>
        /// DES key
        /// </summary>
        [XmlIgnore]
        public string DESKey
        {
            get
            {
                return _deskey;
            }
            set
            {
                _deskey = value;
            }
        }

        /// <summary>
        /// installcontext parameters
        /// </summary>
        [XmlIgnore]
        public InstallContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
            }
        }


        /// <summary>
        /// Saved in the XML as a list of WLogiciel entries; the constructor leaves it null.
        /// </summary>
        public List<WLogiciel> Logiciels
        {
            get
            {
                return _logiciels;
            }
            set { _logiciels = value; }
        }

        /// <summary>
        /// Date du debut de l'activation
        /// </summary>
        public string Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }
        /// <summary>
        /// Date de la fin de l'activation
        /// </summary>
        public string End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
            }
        }
        /// <summary>
        /// Duree de l'activation
        /// </summary>
        public string Elaps
        {
            get
            {
                return _elaps;
            }
            set
            {
                _elaps = value;
            }
        }
        #endregion

        #region Member Public

        /// <summary>
        /// Constructeur
        /// </summary>
        public HelperStamp()
        {
            Client = string.Empty;
            Wizard = string.Empty;
            // This assignment runs SetServerCode on an empty string, whose hex parse fails and is
            // ignored; only the raw value is kept until the later assignment below replaces it.
            ServerCode = string.Empty;
            WD55toWD11 = false;
            Actif = false;
            StateModify = false;
            Reseau = false;
            // Sets the field directly; going through SetVerifyUpdate would store the same value.
            _verifyupdate = true;
            Guid = Guid.Empty;
            Manufacturer = string.Empty;
            ProductName = string.Empty;
            ProductCode = string.Empty;
            // A code without '-' parses part 0 as 0 but then fails on part 2, so the exception is
            // swallowed and Start, End and Elaps are left unset here; the lines below reset them
            // to empty.
            ServerCode = "0000000000000";
            PatentMid = string.Empty;
            PatentMac = string.Empty;
            PatentDsk = string.Empty;
            InstallDir = string.Empty;
            DataDir = string.Empty;

            // instance fingerprint
            fingerprint = new HelperFingerPrint().Get();

            // Default Values
            DESKey = "Password";
            // Because of the non-empty default key set just above, WriteToXml and ReadFromXml with
            // bCrypted true use DES unless a caller clears DESKey.
            DESFileCrypt = SerializedFile;

            Context = null;
            Logiciels = null;
            Elaps = string.Empty;
            Start = string.Empty;
            End = string.Empty;
            SaveToPath = string.Empty;
            InCreatingCustomer = false;
            Nombre = 0;
            Mail = string.Empty;
        }

        /// <summary>
        /// Crypt to the DES key
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="sKey"></param>
        public void EncryptTo(FileStream fs, string sKey)
        {
            // DES
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // Key and IV are both the ASCII bytes of sKey. DES needs exactly 8 bytes for each, so
            // a key of any other length makes these assignments throw before anything is written.
            des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

            // encrypt and serialize
            EncryptAndSerialize(fs, this, des);
        }

        /// <summary>
        /// Works like the FileStream overload but on a memory stream. Disposing the CryptoStream
        /// inside EncryptAndSerialize closes ms, so the returned stream's bytes are reached with
        /// ToArray rather than by reading it.
        /// </summary>
        public MemoryStream EncryptTo(MemoryStream ms, string sKey)
        {
            // DES
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

            // encrypt and serialize
            EncryptAndSerialize(ms, this, des);
            return ms;
        }

        /// <summary>
        /// Reads one HelperStamp from fs. A null key means the file holds plain XML; otherwise the
        /// bytes pass through a DES decryptor first. A wrong key, or plain text read as encrypted,
        /// fails with a cryptographic or XML exception, which propagates to the caller.
        /// </summary>
        private static HelperStamp DecryptAndDeserialize(FileStream fs, SymmetricAlgorithm key)
        {
            try
            {
                if (key == null)
                {
                    // No encryption - just do a normal deserialize
                    // Serializer
                    XmlSerializer xs = new XmlSerializer(typeof(HelperStamp));
                    return (HelperStamp)xs.Deserialize(fs);
                }
                else
                {
                    // Using encryption - need a crytpo stream
                    CryptoStream stream = new CryptoStream(fs, key.CreateDecryptor(), CryptoStreamMode.Read);
                    try
                    {
                        // Serializer
                        XmlSerializer xs = new XmlSerializer(typeof(HelperStamp));
                        return (HelperStamp)xs.Deserialize(stream);
                    }
                    finally
                    {
                        // Disposing the CryptoStream also closes fs; the caller's using block then
                        // disposes it again, which has no further effect.
                        if (stream != null)
                            stream.Dispose();
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Rebuilds installer parameters from the registry copy made by TryBackupContextInfo. Each
        /// product subkey whose InstallDir names the folder of CurrentDir (a stamp file path) fills
        /// the context, and a later match overwrites an earlier one. With no match the context
        /// comes back with no parameters; any exception yields null.
        /// </summary>
        private static InstallContext TryReadBackupInfoContext(string CurrentDir)
        {
            try
            {
                InstallContext icontext = new InstallContext();


                string installDir = string.Empty;

                // le produit sauvegardé dont le répertoire d'installation contient le stamp
                using (RegistryKey root = Registry.CurrentUser.OpenSubKey(@"Software\Calnorio2011"))
                {
                    // A missing root key gives an empty loop instead of a null dereference.
                    foreach (string product in (root == null) ? new string[0] : root.GetSubKeyNames())
                    {
                        using (RegistryKey regkey = root.OpenSubKey(product))
                        {
                            installDir = regkey.GetValue("InstallDir", string.Empty).ToString();
                            // Appending a file name and taking its directory strips trailing
                            // separators. Example: InstallDir "C:\App\" becomes
                            // "C:\App\stamp.xml", then "C:\App"; CurrentDir "C:\App\stamp.xml"
                            // also gives "C:\App", so they match, ignoring case.
                            if (string.Equals(Path.GetDirectoryName(installDir.TrimEnd('\\', '/') + @"\stamp.xml"), Path.GetDirectoryName(CurrentDir), StringComparison.OrdinalIgnoreCase))
                            {
                                // These parameter names are the ones WriteToXml reads; the
                                // registry value Manufacturer maps back to "Manu".
                                icontext.Parameters["ProductName"] = product;
                                icontext.Parameters["TargetDir"] = installDir;
                                icontext.Parameters["TargetDataDir"] = regkey.GetValue("DataDir", string.Empty).ToString();
                                icontext.Parameters["ProductCode"] = regkey.GetValue("ProductCode", string.Empty).ToString();
                                icontext.Parameters["Manu"] = regkey.GetValue("Manufacturer", string.Empty).ToString();
                            }
                        }
                    }
                }

                return icontext;
            }
            catch (Exception)
            {

                return null;
            }
        }





        /// <summary>
        /// Decrypt Stamp
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="sKey"></param>
        public HelperStamp DecryptStampTo(string filename, string sKey)
        {
            // Returns a new instance read from filename and leaves this one untouched. An empty
            // filename means stamp.xml in this instance's InstallDir, and an empty sKey means the
            // file is read as plain XML.
            try
            {

                if (filename == string.Empty)
                    filename = InstallDir + @"\stamp.xml";

                // When the file is missing, a default stamp carrying the registry-backed context
                // for this path is written through WriteToXml before the open below.
                if (File.Exists(filename) == false)
                {

                    HelperStamp stamp = new HelperStamp();

                    InstallContext context = TryReadBackupInfoContext(filename);

                    stamp.Context = context;

                    stamp.WriteToXml();


                }


                // des stays null for an empty sKey, which DecryptAndDeserialize treats as
                // unencrypted.
                DESCryptoServiceProvider des = null;

                if (sKey != string.Empty)
                {
                    des = new DESCryptoServiceProvider();
                    des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);
                    des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(sKey);

                }

                // fichier stamp existant
                using (FileStream fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read))
                {
                    return DecryptAndDeserialize(fs, des);
                }


            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Opens filename for reading and closes it at once, so it succeeds only if the file exists
        /// and can be opened for reading; failures propagate.
        /// </summary>
        private void TryCloseStamp(string filename)
        {
            try
            {
                FileStream fs = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read);

                fs.Flush();
                fs.Close();
                fs.Dispose();
            }
            catch (Exception)
            {

                throw;
            }

        }




        /// <summary>
        /// encryt and serialize
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="obj"></param>
        /// <param name="key"></param>
        public static void EncryptAndSerialize(FileStream fs, HelperStamp obj, SymmetricAlgorithm key)
        {
            // Disposing the CryptoStream at the end of the using block writes the final padded
            // block and also closes fs, so fs cannot be written afterwards.
            using (CryptoStream stream = new CryptoStream(fs, key.CreateEncryptor(), CryptoStreamMode.Write))
            {
                XmlSerializer xs = new XmlSerializer(typeof(HelperStamp));
                xs.Serialize(stream, obj);
            }

        }

        /// <summary>
        /// Works like the FileStream overload; ms is closed afterwards, though its buffer stays
        /// readable through ToArray.
        /// </summary>
        public static void EncryptAndSerialize(MemoryStream ms, HelperStamp obj, SymmetricAlgorithm key)
        {
            using (CryptoStream stream = new CryptoStream(ms, key.CreateEncryptor(), CryptoStreamMode.Write))
            {
                XmlSerializer xs = new XmlSerializer(typeof(HelperStamp));
                xs.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="fs"></param>
        private void Serialize(FileStream fs)
        {
            // Serialize
            XmlSerializer xs = new XmlSerializer(typeof(HelperStamp));
            // Writes plain XML at fs's current position and leaves fs open.
            xs.Serialize(fs, this);
        }




        /// <summary>
        /// Writes plain XML into ms and leaves the position at the end, so a reader must seek back
        /// to 0 first; errors propagate.
        /// </summary>
        private MemoryStream Serialize(MemoryStream ms)
        {
            try
            {
                // Serialize
                XmlSerializer xs = new XmlSerializer(typeof(HelperStamp));
                xs.Serialize(ms, this);
                return ms;

            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Close And Dispose File Stream
        /// </summary>
        /// <param name="f"></param>
        private static void CloseAndDispose(FileStream f)
        {
            try
            {
                // Close already disposes a FileStream, so the Dispose after it does nothing more.
                f.Close();
                f.Dispose();
            }
            catch (Exception)
            {

                throw;
            }
        }

        #endregion

        #region Member XML Read & Write

        /// <summary>
        /// Read the stamp file from the given folder
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bCrypted"></param>
        /// <returns>the stamp read, or null</returns>
        public HelperStamp ReadFromXml(string path, bool bCrypted)
        {
            // path is a folder, and stamp.xml is appended to it. An encrypted read uses this
            // instance's DESKey. Null comes back both when the file is absent and when reading
            // fails, for example on a wrong key or on an encrypted file read with bCrypted false,
            // so callers cannot tell these cases apart.
            try
            {
                string file = path + @"\stamp.xml";

                // test file if exist
                FileInfo fi = new FileInfo(file);

                if (fi.Exists)
                {
                    // file exists
                    if (bCrypted == true)
                        return DecryptStampTo(file, DESKey);
                    else
                        return DecryptStampTo(file, string.Empty);
                }
                else
                {
                    // file stamp n'existe pas
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Set members ServerCode, Start, End, Elaps
        /// </summary>
        /// <param name="ServerCode"></param>
        private void SetServerCode(string ServerCode)
        {
            // Expects at least three '-'-separated hexadecimal parts: part 0 is the activation
            // length handed to GetTicksEnd, part 2 the start value, and part 1 is not read.
            // Example: "1E-0-64" gives a length of 30 and a start of "100".
            try
            {
                // The raw code is stored before parsing, so a malformed code is still kept and
                // saved even though Start, End and Elaps then keep their previous values.
                _servercode = ServerCode;

                string[] arr = ServerCode.Split('-');

                string sTicksA = arr[0];

                // The hex part is parsed as Int64, printed in decimal and converted to Int32, so a
                // value above Int32.MaxValue throws OverflowException and ends in the silent
                // catch.
                int ticksForActivation = Convert.ToInt32(Int64.Parse(sTicksA, System.Globalization.NumberStyles.HexNumber).ToString());

                string sStart = arr[2];

                // The start is passed on as decimal text; for example, "64" becomes "100".
                string strStart = Int64.Parse(sStart, System.Globalization.NumberStyles.HexNumber).ToString();

                string id_ptime = strStart; // heure de démarrage

                long dStart = HelperSecure.TicksToActivate(id_ptime);

                // set long dStart value
                _start = HelperSecure.GetHexa(dStart);

                // Fin de l'abonnement
                long dEnd = HelperSecure.GetTicksEnd(dStart, ticksForActivation);

                End = HelperSecure.GetHexa(dEnd);

                // La durée de l'abonnement
                long dDiff = dEnd - dStart;

                // Elaps is the hex form of the difference between the computed end and start
                // values.
                Elaps = HelperSecure.GetHexa(dDiff);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Set VerifyUpdate flag
        /// </summary>
        /// <param name="value"></param>
        private void SetVerifyUpdate(Boolean value)
        {
            _verifyupdate = value;
        }

        /// <summary>
        /// Write the stamp to its XML file
        /// </summary>
        public void WriteToXml()
        {
            // Writes this stamp, replacing any existing file. Any installer context fills the
            // product fields and is copied to the registry. The fingerprint values replace the
            // Patent fields unless the stamp is being built through InCreatingCustomer. Then the
            // target file is chosen.
            FileStream fs = null;

            string sFileName = string.Empty;

            try
            {

                //Parsing le contexte
                if (Context != null)
                {
                    // These parameter names match those TryReadBackupInfoContext rebuilds from the
                    // registry, so a context recovered there can be fed back through here.
                    Manufacturer = Context.Parameters["Manu"].ToString();
                    ProductName = Context.Parameters["ProductName"].ToString();
                    DataDir = Context.Parameters["TargetDataDir"].ToString();
                    InstallDir = Context.Parameters["TargetDir"].ToString();
                    ProductCode = Context.Parameters["ProductCode"].ToString();

                    // Registry failures are swallowed inside this call, so the file is still
                    // written.
                    TryBackupContextInfo(Context);
                }

                // si nous sommes lancé par l'interface, pas besoin d'écraser le
                // fingerprint avec les valeurs de l'utilisateur.

                if (InCreatingCustomer == false)
                {
                    PatentMac = fingerprint.mac;
                    PatentMid = fingerprint.mid;
                    PatentDsk = fingerprint.hdd;

                    // le repertoire du stamp

                    if (InstallDir == string.Empty)
                        InstallDir = Directory.GetCurrentDirectory();

                    // An explicit SaveToPath wins; otherwise the target is stamp.xml in
                    // InstallDir. In creating mode only SaveToPath is used, and an empty one falls
                    // through to the default name below.
                    if (SaveToPath == string.Empty)
                        sFileName = InstallDir + @"\stamp.xml";
                    else
                        sFileName = SaveToPath;
                }
                else
                    sFileName = SaveToPath;

                // Example: InCreatingCustomer true with no SaveToPath gives "stamp.xml", resolved
                // against the current directory.
                if (sFileName == string.Empty)
                    sFileName = SerializedFile;

                // File Stream 
                fs = File.Open(sFileName, FileMode.Create);

                // An empty DESKey writes plain XML; otherwise the file is DES-encrypted with that
                // key, which must encode to 8 ASCII bytes.
                if (DESKey == string.Empty)
                    Serialize(fs);
                else
                {
                    EncryptTo(fs, DESKey);
                }

                // Recording the full path makes later calls on this instance write to the same
                // file, even if InstallDir changes.
                SaveToPath = fs.Name;

                // Close file 
                fs.Close();

            }
            catch (Exception)
            {

                throw;
            }
        }


        /// <summary>
        /// Returns the XML in a new memory stream, encrypted with DESKey when crypt is true. Any
        /// failure returns null, including an empty DESKey with crypt true, where the key
        /// assignment throws.
        /// </summary>
        public MemoryStream WriteToMemoryXml(bool crypt)
        {
            try
            {
                MemoryStream ms = new MemoryStream();

                if (crypt == true)
                {
                    return EncryptTo(ms, DESKey);
                }
                else
                    return Serialize(ms);



            }
            catch (Exception)
            {
                return null;

            }
        }





        #endregion

        #region Member REgistre


        /// <summary>
        /// Stores the given values under a key of the current user's registry
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="Dico"></param>
        /// <param name="bEncrypt"></param>
        public static void TryStoreCurrentUser(string sKey, Dictionary<string, string> Dico, bool bEncrypt)
        {
            // Opens sKey under HKEY_CURRENT_USER for writing and creates it if missing; if
            // creation fails, nothing is written. Each pair becomes a string value, optionally
            // passed through HelperCrypto.CryptMachine first. Every error is swallowed, so callers
            // get no signal of failure.
            try
            {
                RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sKey, true);


                // Existe-il ?
                if (regkey == null)
                {
                    // registry don't exist's
                    try
                    {
                        regkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sKey);
                    }
                    catch (Exception)
                    {
                        // problème de droit
                        regkey = null;
                    }
                }

                if (regkey != null)
                {
                    foreach (KeyValuePair<string, string> p in Dico)
                    {
                        if (bEncrypt == true)
                            regkey.SetValue(p.Key, HelperCrypto.CryptMachine(p.Value), Microsoft.Win32.RegistryValueKind.String);
                        else
                            regkey.SetValue(p.Key, p.Value, Microsoft.Win32.RegistryValueKind.String);
                    }
                    // Existing values with the same names are overwritten, and other values under
                    // the key are kept.
                    regkey.Close();
                }



            }
            catch (Exception)
            {
                // on ne fait rien
            }
        }

        /// <summary>
        /// Try to backup Context Info to registry
        /// </summary>
        /// <param name="Context"></param>
        private void TryBackupContextInfo(InstallContext Context)
        {
            // Mirrors the installer parameters under a per-product subkey named by ProductName, so
            // TryReadBackupInfoContext can rebuild the context later. The values must stay
            // unencrypted, since that method reads them without decrypting.
            try
            {
                // la clé
                string skey = @"Software\Calnorio2011\" + Context.Parameters["ProductName"].ToString();

                // on instanci
                Dictionary<string, string> dico = new Dictionary<string, string>();

                // on store


                dico.Add("InstallDir", Context.Parameters["TargetDir"].ToString());
                dico.Add("DataDir", Context.Parameters["TargetDataDir"].ToString());
                dico.Add("ProductCode", Context.Parameters["ProductCode"].ToString());
                dico.Add("Manufacturer", Context.Parameters["Manu"].ToString());

                // A missing parameter makes one of the ToString calls above throw, and the catch
                // then skips the store entirely, so no partial set is written.
                TryStoreCurrentUser(skey, dico, false);
            }
            catch (Exception)
            {
                // on ne fait rien
            }
        }


        #endregion


        #region Wizard


        /// <summary>
        /// Always returns exactly one entry: the Guid as text (default format, 36 characters with
        /// hyphens) when it is set, otherwise the Wizard string, which may be empty.
        /// </summary>
        public List<string> GetWizards()
        {
            try
            {
                List<string> li = new List<string>();

                if (this.Guid != Guid.Empty)
                    li.Add(this.Guid.ToString());
                else
                    li.Add(Wizard);


                return li;
            }
            catch (Exception)
            {

                throw;
            }
        }




        #endregion
    }
}
