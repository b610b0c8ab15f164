using Calnorio.Security;

namespace Calnorio.Setup.Common
{
    /// <summary>
    /// Stockage des données sécurisées de l'installation
    /// </summary>
    public class HelperSectionConfiguration
    {
        /// <summary>
        /// Enregistre le stamp, crypté par sa clé DES, dans stamp.xml de son répertoire d'installation
        /// </summary>
        /// <param name="info"></param>
        public static void AddSecureToXml(HelperStamp info)
        {
            info.SaveToPath = string.Empty;
            info.WriteToXml();
        }
    }
}
