/*
 * Exposes stamp data to COM clients through ISecure, with no class-generated interface. Every
 * public method finds the folder above the one holding the executing assembly, loads the stamp
 * there through HelperStamp, and returns one value from it. Nothing is cached, so each call
 * rereads the file. Failures become an empty string or 0 rather than exceptions.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Calnorio.Security;

namespace security
{
    public interface ISecure
    {
        int ApplicationState(string AppName);
        string GetSecureCode();
        string GetWizardCode();
        string GetClientCode();
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class security : ISecure
    {
        private string GetDirectoryAssembly()
        {
            try
            {
                // CodeBase is a URI, so LocalPath turns it into a file path and GetDirectoryName
                // drops the file name.
                string directory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                var searchString = "file:\\";
                if (directory.StartsWith(searchString)) directory = directory.Replace(searchString, string.Empty).Trim();
                return directory;
            }
            catch (Exception)
            {
                // Falls back to the system directory, so callers then look in its parent.
                return System.Environment.SystemDirectory;
            }
        }

        /// <summary>
        /// Returns days remaining for an application or module code, and 0 when nothing matches or
        /// anything fails.
        /// </summary>
        private int CheckApplicationByName(string app)
        {
            try
            {
                var test = 0;
                var directory = Directory.GetParent(GetDirectoryAssembly().Trim()).ToString();
                var stamp = new HelperStamp().DecryptStampTo(directory + @"\stamp.xml", "Password");
                var logiciels = stamp.Logiciels;
                foreach (var logiciel in logiciels)
                {
                    if (logiciel.CodeLogiciel == app)
                    {
                        if (logiciel.TypeInstalle == "Achat")
                        {
                            // Day is the day of the month, so on the 10th this gives 355.
                            var days = 365 - DateTime.Now.Day;
                            test = days;
                        }
                        else
                        {
                            // Gives a negative count once DateExpire is past.
                            var date = logiciel.DateExpire - DateTime.Today;
                            test = date.Days;
                        }
                        // Stops only on an application match. A module match keeps looping, so a
                        // later match overwrites the result.
                        break;
                    }
                    foreach (var module in logiciel.Modules)
                    {
                        if (module.Code != app) continue;
                        test = 365 - DateTime.Now.Day;
                    }
                }
                return test;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns ServerCode, or an empty string when the stamp can't be read.
        /// </summary>
        public string GetSecureCode()
        {
            try
            {
                var directory = Directory.GetParent(GetDirectoryAssembly()).FullName;
                var stamp = new HelperStamp().ReadFromXml(directory, true);
                return stamp.ServerCode;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public string GetWizardCode()
        {
            try
            {
                var directory = Directory.GetParent(GetDirectoryAssembly()).FullName;
                var stamp = new HelperStamp().ReadFromXml(directory, true);
                return stamp.Wizard;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public string GetClientCode()
        {
            try
            {
                var directory = Directory.GetParent(GetDirectoryAssembly()).FullName;
                var stamp = new HelperStamp().ReadFromXml(directory, true);
                return stamp.Client;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public int ApplicationState(string AppName)
        {
            try
            {
                // CheckApplicationByName catches its own exceptions and returns 0, so the rethrow
                // below is rarely reached.
                return CheckApplicationByName(AppName);
            }
            catch (Exception)
            {
                throw;
            }
        }

    }

}
