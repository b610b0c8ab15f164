/*
 * Holds one activation exchange: the request sent for this machine (client, wizard string, disk,
 * MAC, machine id, version year) and the fields of the server's reply. The constructor clears
 * every server field to empty or zero, stores the request values, and then passes the wizard
 * string through the RequestWizard setter. That setter derives the licence and the dongle and
 * location flags, so they do not need to be supplied. In the same way, setting ServerDate also
 * rewrites ServerCode.
 */
using System;
using System.Collections;
using System.Management;
using Calnorio.Common;

using Calnorio.Setup.Common;


namespace Calnorio.Security
{
    /// <summary>
    /// Summary description for MyRequestActivator.
    /// </summary>
    [Serializable()]
    public class MyRequestActivator : System.Runtime.Serialization.ISerializable 
    {
      #region attributs

      #region REQUEST

      private string _reqclient = null;
        private string _reqwizard = null;
        private string _reqlicence = null;
        private string _reqdisk = null;
        private string _reqmac = null;
        private string _reqmid = null;
        private string _reqanneeversion = null;

        /// <summary>
        /// Both flags start false, but any later RequestWizard assignment recomputes them and
        /// replaces values set through their own properties.
        /// </summary>
        private bool _reqDongle = false;
        private bool _reqDemo = false;

        private bool _reqLocation = false;

        /// <summary>
        /// Never set by the constructor, so both dates stay DateTime.MinValue until assigned.
        /// </summary>
        DateTime _reqWizardStart;
        DateTime _reqWizardEnd;

        private long _reqelapsed = 0;
        #endregion

        #region SERVER
        private int _srvrowinstall = 0;
        private string _srvclient = null;
        private string _srvwizard = null;
        private string _srvdisk = null;
        private string _srvmac = null;
        private string _srvmid = null;
        private string _srvlicence = null;
        private string _srvResultProcess = null;
        private int _srvNumberInstall = 0;

        private DateTime _srvDate;
        private string _srvCode;
        #endregion

        #endregion

      #region properties

      #region Request
      public string RequestAnneeVersion
      {
          get { return _reqanneeversion; }
          set { _reqanneeversion = value; }
      }

      public string RequestLicence
      {
        get { return _reqlicence; }
        set { _reqlicence = value; }
      }

      public string RequestWizard
      {
        get { return _reqwizard; }
        set 
        { 
          _reqwizard = value;
          // Each "WO" is removed before the search, so a W that is part of "WO" does not count.
          // For example, "AWOB" becomes "AB" and gives false.
          _reqDongle = value.Replace("WO", string.Empty).Contains("W");
          _reqLocation = value.Replace("WO", string.Empty).Contains("Z");

          // Drops the last two characters of the trimmed value. A null value throws on the first
          // Replace.
          string s = value.Trim().Remove(value.Trim().Length - 2);

          // The licence is everything from index 10 of the shortened string. A trimmed value of 20
          // characters is cut to 18, which leaves 8 licence characters. A trimmed value shorter
          // than 12 characters makes Remove or Substring throw.
          this._reqlicence = s.Substring(10);
        }
      }

      public string RequestDisk
      {
        get { return _reqdisk; }
        set { _reqdisk = value; }
      }

      public string RequestMac
      {
        get { return _reqmac; }
        set { _reqmac = value; }
      }

      public string RequestMid
      {
        get { return _reqmid; }
        set { _reqmid = value; }
      }

      public string RequestClient
      {
        get { return _reqclient; }
        set { _reqclient = value; }
      }

      public bool RequestDongle
      {
        get { return _reqDongle; }
        set { _reqDongle = value; }
      }

      public bool RequestDemo
      {
        get { return _reqDemo; }
        set { _reqDemo = value; }
      }

      public DateTime RequestWizardStart
      {
        get { return _reqWizardStart; }
        set { _reqWizardStart = value; }
      }

      public DateTime RequestWizardEnd
      {
        get { return _reqWizardEnd; }
        set { _reqWizardEnd = value; }
      }

      public long RequestElapsed
      {
        get { return _reqelapsed; }
        set { _reqelapsed = value; }
      }

      public bool RequestLocation
      {
        get { return _reqLocation; }
        set { _reqLocation = value; }
      }

      #endregion

      #region Server

      public int ServerRowInstall
      {
        get { return _srvrowinstall; }
        set { _srvrowinstall = value; }
      }

      public int ServerNumberInstalled
      {
          get { return _srvNumberInstall; }
          set { _srvNumberInstall = value; }
      }

      public string ServerLicence
      {
        get { return _srvlicence; }
        set { _srvlicence = value; }
      }

      public string ServerWizard
      {
        get { return _srvwizard; }
        set { _srvwizard = value; }
      }

      public string ServerDisk
      {
        get { return _srvdisk; }
        set { _srvdisk = value; }
      }

      public string ServerMac
      {
        get { return _srvmac; }
        set { _srvmac = value; }
      }

      public string ServerMid
      {
        get { return _srvmid; }
        set { _srvmid = value; }
      }

      public string ServerClient
      {
        get { return _srvclient; }
        set { _srvclient = value; }
      }

      public string ServerResult
      {
        get { return _srvResultProcess; }
        set { _srvResultProcess = value; }
      }

      /// <summary>
      /// Code from Ticks 
      /// </summary>
      public string ServerCode
      {
        get { return _srvCode; }
        set { _srvCode = value; }
      }
      /// <summary>
      /// Wizard date
      /// </summary>
      public DateTime ServerDate
      {
        get { return _srvDate; }
        // Derives ServerCode from the date, so a ServerCode assigned earlier is overwritten.
        set 
        { 
          DateTime dtRef = new DateTime(2001, 01, 01);
          // Whole days since 1 Jan 2001. A day is 864,000,000,000 ticks, and the integer division
          // drops any partial day.
          long deltatey = (value.Ticks - dtRef.Ticks)/(10L * 1000L * 3600L * 24L);

          string sCode = deltatey.ToString().Trim();
          // Only 9- and 10-digit day counts are rearranged, by moving the digits after the sixth
          // to the front. For example, 123456789 becomes "789123456". Other lengths pass through
          // unchanged.
          if (sCode.Length == 9)
            sCode = sCode.Substring(6, 3) + sCode.Substring(0, 6);
          else if (sCode.Length == 10)
            sCode = sCode.Substring(6, 4) + sCode.Substring(0, 6);

          long ticks = Convert.ToInt64(sCode);

          // Stored as upper-case hex. "789123456" gives "2F091180", and 8000 days (no rotation)
          // gives "1F40".
          _srvCode = ticks.ToString("x").ToUpper();

          // The date is stored only after the code is built, so a failed conversion leaves both
          // the date and the code as they were.
          _srvDate = value; 
        }
      }

      #endregion

      #endregion

      private Hashtable _dico = new Hashtable();
      public Hashtable Dico
      {
        get { return (_dico); }
        set { _dico = value; }
      }

      public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      {
      }
      
      #region Constructor

      /// <summary>
      /// Constructor subversion anterieure à 4.0
      /// </summary>
      public MyRequestActivator(string client,
                                string wizard,
                                string disk,
                                string mac,
                                string mid, 
                                string Annee)
      {
        /////////////////////////////////////
        /// demande
        /////////////////////////////////////
        this._reqDemo = false;
        this._reqDongle = false;
        this._reqelapsed = 0;
        this._reqLocation = false;

        // The version year is stored as given and is not checked.
        this._reqanneeversion = Annee;

        /////////////////////////////////////
        /// résultat
        /////////////////////////////////////
        this._srvrowinstall = 0;
        // The server reply fields start as empty strings and zeros rather than null. They keep
        // those values until the reply is copied in through the Server properties.
        this._srvResultProcess = string.Empty;
        this._srvwizard = string.Empty;
        this._srvmid = string.Empty;
        this._srvmac = string.Empty;
        this._srvdisk = string.Empty;
        this._srvclient = string.Empty;
        this._srvlicence = string.Empty;
        this._srvNumberInstall = 0;
        // Stays empty until ServerCode or ServerDate is assigned.
        this._srvCode = string.Empty;

        /////////////////////////////////////
        /// demande vers le serveur
        /////////////////////////////////////
        this._reqclient = client;
        this._reqdisk = disk;
        this._reqmac = mac;
        this._reqmid = mid;

        // This must come before the next line, because RequestWizard fills _reqlicence. Swapping
        // the two lines would replace the derived licence with an empty string.
        this._reqlicence = string.Empty;
        // The property is used instead of the field so that the licence and the dongle and
        // location flags are derived from the wizard string. A null wizard throws here.
        this.RequestWizard = wizard;
      }

      #endregion
    }
}
