using System.Security.Cryptography;

namespace Calnorio.Security
{
    /// <summary>
    /// Protection des données par le magasin de la machine ou de l'utilisateur
    /// </summary>
    internal class DPAPI
    {
        private DataProtectionScope _scope;

        public DPAPI(Store store)
        {
            _scope = (store == Store.USE_MACHINE_STORE) ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }

        public byte[] Encrypt(byte[] data, byte[] entropy)
        {
            return ProtectedData.Protect(data, entropy, _scope);
        }

        public byte[] Decrypt(byte[] data, byte[] entropy)
        {
            return ProtectedData.Unprotect(data, entropy, _scope);
        }
    }
}
