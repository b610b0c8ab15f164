namespace Calnorio.Security
{
    #region Security

    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;

    #endregion

    #region HelperCrypto

    /// <summary>
    /// The Helper to Encrypt/Decrypt data with the secret store
    /// </summary>
    public sealed class HelperCrypto
    {
        #region Constructors

        /// <summary>
        /// Private so the type is used only through its static members.
        /// </summary>
        private HelperCrypto()
        {
        }

        #endregion

        #region Crypt methods

        /// <summary>
        /// The Crypt data
        /// </summary>
        /// <param name="data">The data to encrypt in a byte array</param>
        /// <param name="flags">The flags to specify for the store to profil data</param>
        /// <returns>The encrypted data in a string</returns>
        private static string Crypt(byte[] data, CryptProtectFlags flags)
        {
            DATA_BLOB dataIn = new DATA_BLOB();
            DATA_BLOB dataEncrypted = new DATA_BLOB();
            DATA_BLOB dataEntropy = new DATA_BLOB();
            CRYPTPROTECT_PROMPTSTRUCT prompt = new CRYPTPROTECT_PROMPTSTRUCT();

            // cbSize must equal the marshalled size of the struct, or the native API rejects the
            // prompt struct.
            prompt.cbSize = Marshal.SizeOf(typeof (CRYPTPROTECT_PROMPTSTRUCT));
            prompt.hwndApp = IntPtr.Zero;
            prompt.szPrompt = null;

            // The native call reads from an unmanaged pointer, so the managed bytes are copied
            // into a global block first.
            dataIn.pbData = Marshal.AllocHGlobal(data.Length);
            if (dataIn.pbData.ToInt32() == 0)
                throw new Exception("Global Alloc failed");

            dataIn.cbData = data.Length;
            Marshal.Copy(data, 0, dataIn.pbData, data.Length);

            // The entropy blob is left empty, so no extra secret is mixed in. Uncrypt must pass
            // the same empty blob or decryption fails.
            bool success = UnsafeNativeMethods.CryptProtectData(ref dataIn, string.Empty, ref dataEntropy, IntPtr.Zero, ref prompt, flags, ref dataEncrypted);
            if (!success)
            {
                // Read the error code right after the failed call, before any other call can
                // overwrite it.
                int errorCode = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Erreur (n°{0}) lors du cryptage des données", errorCode));
            }

            byte[] dataOut = new byte[dataEncrypted.cbData];
            // Copy the result into managed memory so it can be used after the native buffers are
            // released.
            Marshal.Copy(dataEncrypted.pbData, dataOut, 0, dataEncrypted.cbData);
            Marshal.FreeHGlobal(dataIn.pbData);

            return Convert.ToBase64String(dataOut);
        }

        /// <summary>
        /// The Uncrypt data
        /// </summary>
        /// <param name="data">The data to uncrypt in a string</param>
        /// <param name="flags">The flags to specify for the store to get protected data</param>
        /// <returns>The unprotected data in a byte array to use directly or to convert in a string/image etc.</returns>
        private static byte[] Uncrypt(string data, CryptProtectFlags flags)
        {
            byte[] cryptedBytes = Convert.FromBase64String(data);
            byte[] dataOut;
            DATA_BLOB dataIn = new DATA_BLOB();
            DATA_BLOB dataEntropy = new DATA_BLOB();
            DATA_BLOB dataDecrypted = new DATA_BLOB();
            var prompt = new CRYPTPROTECT_PROMPTSTRUCT();

            prompt.cbSize = Marshal.SizeOf(typeof (CRYPTPROTECT_PROMPTSTRUCT));
            prompt.hwndApp = System.IntPtr.Zero;
            prompt.szPrompt = null;
            dataIn.pbData = Marshal.AllocHGlobal(cryptedBytes.Length);
            if (dataIn.pbData.ToInt32() == 0)
                throw new Exception("Global Alloc failed");

            dataIn.cbData = cryptedBytes.Length;
            Marshal.Copy(cryptedBytes, 0, dataIn.pbData, cryptedBytes.Length);

            // Entropy and flags must match those given to CryptProtectData for this blob.
            bool success = UnsafeNativeMethods.CryptUnprotectData(ref dataIn, string.Empty, ref dataEntropy, IntPtr.Zero, ref prompt, flags, ref dataDecrypted);
            if (!success)
            {
                int errorCode = Marshal.GetLastWin32Error();
                throw new Exception(string.Format("Erreur (n°{0}) lors du décryptage des données", errorCode));
            }

            dataOut = new byte[dataDecrypted.cbData];
            // Copy the plaintext into managed memory before returning it to the caller.
            Marshal.Copy(dataDecrypted.pbData, dataOut, 0, dataDecrypted.cbData);
            Marshal.FreeHGlobal(dataIn.pbData);

            return dataOut;
        }

        /// <summary>
        /// The Crypt data for the machine
        /// </summary>
        /// <param name="data">The data to encrypt in a byte array</param>
        /// <returns>The encrypted data for the machine in a string</returns>
        public static string CryptMachine(byte[] data)
        {
            // Machine-store blobs must be read back through UncryptMachine; the user pair below
            // uses the other store and the two are not interchangeable.
            DPAPI DpApi = new DPAPI(Store.USE_MACHINE_STORE);
            byte[] encryptedBytes = DpApi.Encrypt(data, null);
            // Base64 gives 4 chars per 3 bytes, rounded up, so a 230-byte blob becomes a 308-char
            // string.
            return Convert.ToBase64String(encryptedBytes);
        }
        /// <summary>
        /// The Uncrypt data for the machine
        /// </summary>
        /// <param name="data">The data for the machine to uncrypt in a string</param>
        /// <returns>The unprotected data for the machine in a byte array to use directly or to convert in a string/image etc.</returns>
        public static byte[] UncryptMachine(string data)
        {
            DPAPI DpApi = new DPAPI(Store.USE_MACHINE_STORE);
            // FromBase64String throws FormatException on text that is not valid Base64, before any
            // decryption is tried.
            byte[] encryptedBytes = Convert.FromBase64String(data);
            return DpApi.Decrypt(encryptedBytes, null);
        }

        /// <summary>
        /// The Crypt data for the machine
        /// </summary>
        /// <param name="data">The string to encrypt</param>
        /// <returns>The encrypted string for the machine in a string</returns>
        public static string CryptMachine(string data)
        {
            // Encoding.Unicode is UTF-16 little-endian, two bytes per char, so "abc" becomes 6
            // bytes. UncryptMachineToString must decode with the same encoding or the text comes
            // back garbled.
            byte[] dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
            return CryptMachine(dataBytes);
        }

        /// <summary>
        /// The Uncrypt data for the machine
        /// </summary>
        /// <param name="data">The Encrypted String for the machine to uncrypt in a string</param>
        /// <returns>The unprotected for the machine</returns>
        public static string UncryptMachineToString(string data)
        {
            byte[] dataBytes = UncryptMachine(data);
            // Must stay Encoding.Unicode to match CryptMachine(string).
            return System.Text.Encoding.Unicode.GetString(dataBytes);
        }

        /// <summary>
        /// The Crypt data for the user
        /// </summary>
        /// <param name="data">The data to encrypt in a byte array</param>
        /// <returns>The encrypted data for the user in a string</returns>
        public static string CryptUser(byte[] data)
        {
            DPAPI DpApi = new DPAPI(Store.USE_USER_STORE);
            byte[] encryptedBytes = DpApi.Encrypt(data, null);
            return Convert.ToBase64String(encryptedBytes);
        }

        /// <summary>
        /// The Uncrypt data for the user
        /// </summary>
        /// <param name="data">The data for the user to uncrypt in a string</param>
        /// <returns>The unprotected data for the user in a byte array to use directly or to convert in a string/image etc.</returns>
        public static byte[] UncryptUser(string data)
        {
            DPAPI DpApi = new DPAPI(Store.USE_USER_STORE);
            byte[] encryptedBytes = Convert.FromBase64String(data);
            return DpApi.Decrypt(encryptedBytes, null);
        }

        /// <summary>
        /// The Crypt data for the user
        /// </summary>
        /// <param name="data">The string to encrypt</param>
        /// <returns>The encrypted string for the user in a string</returns>
        public static string CryptUser(string data)
        {
            // Same UTF-16 rule as CryptMachine(string); UncryptUserToString must decode with this
            // encoding.
            byte[] dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
            return CryptUser(dataBytes);
        }

        /// <summary>
        /// The Uncrypt data for the user
        /// </summary>
        /// <param name="data">The Encrypted String for the user to uncrypt in a string</param>
        /// <returns>The unprotected for the user</returns>
        public static string UncryptUserToString(string data)
        {
            byte[] dataBytes = UncryptUser(data);
            return System.Text.Encoding.Unicode.GetString(dataBytes);
        }

        #endregion
    }
    #endregion
}
