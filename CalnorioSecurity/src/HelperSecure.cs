using System;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using Calnorio.Setup.Common;

namespace Calnorio.Security
{
  [Flags]
  enum CryptProtectFlags
  {
    CRYPTPROTECT_UI_FORBIDDEN = 0x1,
    CRYPTPROTECT_LOCAL_MACHINE = 0x4,
    CRYPTPROTECT_CRED_SYNC = 0x8,
    CRYPTPROTECT_AUDIT = 0x10,
    CRYPTPROTECT_NO_RECOVERY = 0x20,
    CRYPTPROTECT_VERIFY_PROTECTION = 0x40
  }

  enum Store
  {
    USE_MACHINE_STORE = 1,
    USE_USER_STORE = 2
  }

  public class HelperSecure
  {
    #region function
    #region réservé
    /// <summary>
    /// Retounre une date avec un offset en jour en partant du 1 janv. 2001
    /// </summary>
    /// <param name="elapsedTicks"></param>
    /// <returns></returns>
    public static DateTime ComputeDateByTicksCentury(Int32 elapsedTicks)
    {
      try
      {
        // Day offsets are counted from 1 Jan 2001, the same base ServerDate uses. Negative values
        // go backwards; out-of-range results throw.
        return new DateTime(2001, 1, 1).AddDays(elapsedTicks);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Calcul le nouveau tics avec un offset en jour
    /// </summary>
    /// <param name="tickstart"></param>
    /// <param name="days"></param>
    /// <returns></returns>
    public static Int64 GetTicksEnd(Int64 tickstart, Int32 days)
    {
      try
      {
        DateTime dt = new DateTime(tickstart);
        return dt.AddDays(days).Ticks;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Calcul du long en fonction du code
    /// </summary>
    /// <param name="sServerCode"></param>
    /// <returns></returns>
    public static Int64 TicksToActivate(string sServerCode)
    {
      try
      {
        Int64 l = 0;

        // An empty code gives 0. A null code is not caught here and goes on to the conversion.
        if (sServerCode == string.Empty)
          return l;

        // The code is read as decimal, not hex. Each unit is one day of ticks, 864,000,000,000,
        // added to a fixed tick offset.
        l = Convert.ToInt64(sServerCode);
        l *= 24 * 3600 * 10000L;
        l += 631139040000000000L;

        return l;
      }
      catch (Exception)
      {
        
        throw;
      }
    }
    #endregion

    /// <summary>
    /// Retour la partie Hexa(Alphanumerique) d'un long
    /// </summary>
    /// <param name="l"></param>
    /// <returns></returns>
    public static string GetHexa(Int64 l)
    {
      try
      {
        String hexCode = string.Empty;
        // Upper-case hex form of l, for example 255 becomes "FF".
        hexCode = l.ToString("x").ToUpper();
        return hexCode;
      }
      catch (Exception)
      {
        throw;
      }
    }

    public static void InstallingCert(string dir)
    {
      try
      {
        // The process is started without waiting, so the certificate may not be installed yet when
        // this returns. Exit status is not checked.
        Process ps = new Process();

        ps.StartInfo.FileName = "cmd.exe";
        ps.StartInfo.WorkingDirectory = dir;
        string certificat = "localMachine My";
               
        // Needs certmgr on the path and wsekey.p7b in dir, the working directory. Output goes to
        // certificat.log there.
        string arg = "certmgr -add -all -c wsekey.p7b -s -r " + certificat;
        
        ps.StartInfo.Arguments = "/c " + arg + " > certificat.log";

        ps.Start();
        ps.Dispose();
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Determine si une clé APIX est branchée
    /// </summary>
    /// <returns></returns>
    public static bool PlugedKey()
    {
      bool bPlugged = true;
      UInt16 status;
      UInt16 WsePassword = 0xEAB6;
      try
      {
        status = Superpro.RNBOsproInitialize(Superpro.packet);

        // Only status 0 or 75 from initialization counts as usable. Each status then takes a
        // different check below.
        if ((status != 0) &&(status != 75))
        {
          bPlugged = false;
        }
        else if (status!=75)
        {  
          status = Superpro.RNBOsproFindFirstUnit(Superpro.packet, WsePassword);

          if (status != 0)
          {
            bPlugged = false;
          }
        }
        else
        {
          status = Superpro.RNBOsproGetFullStatus(Superpro.packet);
          if (status != 0)
          {
            bPlugged = false;
          }
        }

        // The shared packet is cleared after every check. An exception skips this step, because
        // the rethrow leaves before it runs.
        for (int i = 0; i <= Superpro.packet.Length - 1; i++)
          Superpro.packet.SetValue(null, i);

        return bPlugged;
      }
      catch (Exception)
      {

        throw;
      }
    }

    #endregion
  }
}
