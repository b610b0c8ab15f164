/*
 * Declares the crypt32 data-protection entry points and the two structures they marshal, for
 * direct calls in place of ProtectedData.
 */
using System.Runtime.InteropServices;

namespace Calnorio.Security
{
    #region crypt32

    /// <summary>
    /// Sequential layout matches the Win32 blob: a byte count followed by a pointer to an unmanaged
    /// buffer that the caller must allocate or free.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DATA_BLOB
    {
        public int cbData;
        public System.IntPtr pbData;
    }

    /// <summary>
    /// The caller must set cbSize to the structure's size before passing it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CRYPTPROTECT_PROMPTSTRUCT
    {
        public int cbSize;
        public int dwPromptFlags;
        public System.IntPtr hwndApp;
        public string szPrompt;
    }

    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Both functions return false on failure, and SetLastError lets Marshal.GetLastWin32Error
        /// give the reason.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CryptProtectData(ref DATA_BLOB pDataIn, string szDataDescr, ref DATA_BLOB pOptionalEntropy,
            System.IntPtr pvReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct, CryptProtectFlags dwFlags, ref DATA_BLOB pDataOut);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CryptUnprotectData(ref DATA_BLOB pDataIn, string ppszDataDescr, ref DATA_BLOB pOptionalEntropy,
            System.IntPtr pvReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct, CryptProtectFlags dwFlags, ref DATA_BLOB pDataOut);
    }

    #endregion
}
