using System;
using Microsoft.Win32;
using Calnorio.Security;

namespace Calnorio.Setup.Common
{
    /// <summary>
    /// Lecture des informations d'installation dans le registre
    /// </summary>
    public class HelperRegistry
    {
        /// <summary>
        /// Lit une valeur du registre, vide si la clé ou la valeur n'existe pas
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <param name="crypted">valeur cryptée par HelperCrypto.CryptMachine</param>
        /// <param name="currentUser">HKEY_CURRENT_USER sinon HKEY_LOCAL_MACHINE</param>
        /// <returns></returns>
        public static string TryRead(string key, string name, bool crypted, bool currentUser)
        {
            try
            {
                RegistryKey root = currentUser ? Registry.CurrentUser : Registry.LocalMachine;
                using (RegistryKey regkey = root.OpenSubKey(key))
                {
                    object value = (regkey == null) ? null : regkey.GetValue(name);
                    if (value == null)
                        return string.Empty;
                    if (crypted)
                        return HelperCrypto.UncryptMachineToString(value.ToString());
                    return value.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Retourne le nom du produit (sous-clé de root) qui contient le wizard
        /// </summary>
        /// <param name="root"></param>
        /// <param name="wizard"></param>
        /// <returns></returns>
        public static string _getProductNameBy(string root, string wizard)
        {
            using (RegistryKey regkey = Registry.CurrentUser.OpenSubKey(root))
            {
                if (regkey != null)
                {
                    foreach (string product in regkey.GetSubKeyNames())
                    {
                        using (RegistryKey sub = regkey.OpenSubKey(product + "\\" + wizard))
                        {
                            if (sub != null)
                                return product;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Retourne l'état de lancement, 0 si absent
        /// </summary>
        public static int TryReadLaunch(string key, bool crypted, bool currentUser)
        {
            string launch = TryRead(key, "Launch", crypted, currentUser);
            return (launch == string.Empty) ? 0 : Convert.ToInt32(launch);
        }

        /// <summary>
        /// Retourne la date de fin de location, 1 janv. 2001 si absente
        /// </summary>
        public static DateTime TryReadEndRent(string key, bool crypted, bool currentUser)
        {
            string end = TryRead(key, "EndRent", crypted, currentUser);
            return (end == string.Empty) ? new DateTime(2001, 1, 1) : Convert.ToDateTime(end);
        }
    }
}
