/*
 * Plays the installer and then a calling application. It decodes the wizard into products, stores
 * the stamp and reads it back through security.security and ActivationProcessor. The store call
 * has to come first, because every later read goes to the stamp file on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calnorio.Security;
using security;
using static Calnorio.Security.HelperLogiciel;

namespace example
{
    /// <summary>
    /// Joue l'installeur puis une application appelante : client, wizard, code serveur
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Needs exactly three arguments: client, wizard and server code. Any other count
            // prints the usage line and exits with code 1.
            if (args.Length != 3)
            {
                Console.WriteLine("usage: example CLIENT WIZARD SERVERCODE");
                return 1;
            }

            List<WLogiciel> softs = new HelperLogiciel().DecrypteWizard(args[1], true, args[2]);

            HelperStamp stamp = new HelperStamp();
            stamp.Client = args[0];
            stamp.Wizard = args[1];
            stamp.ServerCode = args[2];
            stamp.Logiciels = softs;
            // Two GetDirectoryName calls give the parent of the folder holding the security
            // assembly. ComTests uses the same folder for the stamp.
            stamp.InstallDir = Path.GetDirectoryName(Path.GetDirectoryName(typeof(security.security).Assembly.Location));
            HelperLogiciel.StoreSecureToXml(stamp);
            Console.WriteLine("stamp: " + stamp.SaveToPath);

            // Each product's code, name, installed type and expiry date, as decoded from the
            // wizard.
            foreach (WLogiciel s in softs)
                Console.WriteLine("{0}  {1,-12} {2,-15} {3:dd/MM/yyyy}", s.CodeLogiciel, s.NomLogiciel, s.TypeInstalle, s.DateExpire);

            ISecure com = new security.security();
            Console.WriteLine("GetClientCode: " + com.GetClientCode());
            Console.WriteLine("GetWizardCode: " + com.GetWizardCode());
            Console.WriteLine("GetSecureCode: " + com.GetSecureCode());
            foreach (WLogiciel s in softs)
                Console.WriteLine("ApplicationState({0}): {1}", s.CodeLogiciel, com.ApplicationState(s.CodeLogiciel));

            // A fresh HelperStamp reads the stamp from disk instead of reusing stamp.
            // ActivationProcessor therefore sees what was actually written.
            ActivationProcessor ap = new ActivationProcessor(new HelperStamp().ReadFromXml(stamp.InstallDir, true));
            Console.WriteLine("isPatentMachine: " + ap.isPatentMachine());
            Console.WriteLine("isComplete: " + ap.isComplete());
            return 0;
        }
    }
}
