using System;
using System.Management;

namespace Calnorio.Security
{
    /// <summary>
    /// base sur la version 2.7.5
    /// </summary>
  public class ActivationProcessor
  {
    private HelperStamp _hs;

     /// <summary>
     /// Blob
     /// </summary>
    public HelperStamp stamp
    {
      get { return _hs; }
      set { _hs = value; }
    }

    public ActivationProcessor(HelperStamp st)
    {
      stamp = st;
    }

    /// <summary>
    /// du info du stamp determine si elle corresponde à l'ordinateur courant(default : true)
    /// </summary>
    /// <returns></returns>
    public bool isPatentMachine()
    {
      try
      {
        bool isp;

        /// si on test sur un dongle
        bool isdongle = false;

        // isdongle is always false, so only the machine id and MAC address are compared, and both
        // must match.
        if (isdongle)
          isp = (stamp.PatentDsk == stamp.fingerprint.hdd);
        else
          isp = ((stamp.PatentMid == stamp.fingerprint.mid) &&
                 (stamp.PatentMac == stamp.fingerprint.mac));

        return isp;
      }
      catch (Exception)
      {
        throw;
      }
    }
    /// <summary>
    /// test si le stamp est complet
    /// c'est à dire si il a reçu une réponse du serveur
    /// </summary>
    /// <returns></returns>
    public bool isComplete()
    {
      try
      {
        bool bc = false;
        // Complete means a client is set and the server code differs from the all-zero text. A
        // null Client also counts as set.
        bc = ((stamp.Client != string.Empty) &&
              (stamp.ServerCode != "0000000000000"));
        return bc;
      }
      catch (Exception)
      {
        throw;
      }
    }
  }
}
