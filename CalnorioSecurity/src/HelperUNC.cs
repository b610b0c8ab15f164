namespace Calnorio.Common
{
    /// <summary>
    /// Nature d'un chemin : local ou réseau
    /// </summary>
    public class HelperUNC
    {
        /// <summary>
        /// Vrai si le chemin est sur cet ordinateur, faux s'il est sur le réseau (\\serveur\partage)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool GetValue(string path)
        {
            return !path.StartsWith(@"\\");
        }
    }
}
