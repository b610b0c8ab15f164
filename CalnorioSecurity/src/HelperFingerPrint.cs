using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Calnorio.Security
{
    /// <summary>
    /// Empreinte de l'ordinateur courant : machine, carte réseau, volume système
    /// </summary>
    public class HelperFingerPrint
    {
        #region locals
        private string _mid = string.Empty;
        private string _mac = string.Empty;
        private string _hdd = string.Empty;
        #endregion

        #region Properties
        /// <summary>
        /// nom de la machine
        /// </summary>
        public string mid
        {
            get { return _mid; }
        }

        /// <summary>
        /// adresse physique de la première carte réseau active
        /// </summary>
        public string mac
        {
            get { return _mac; }
        }

        /// <summary>
        /// identité du volume système
        /// </summary>
        public string hdd
        {
            get { return _hdd; }
        }
        #endregion

        /// <summary>
        /// Lit l'empreinte de l'ordinateur courant
        /// </summary>
        /// <returns></returns>
        public HelperFingerPrint Get()
        {
            _mid = Environment.MachineName;

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    _mac = ni.GetPhysicalAddress().ToString();
                    break;
                }
            }

            // le volume du framework est le volume système
            DriveInfo di = new DriveInfo(Path.GetPathRoot(RuntimeEnvironment.GetRuntimeDirectory()));
            _hdd = di.VolumeLabel + di.DriveFormat + di.TotalSize;

            return this;
        }
    }
}
