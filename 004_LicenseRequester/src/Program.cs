/*
 * Runs the license requester: it reads the feature list and version from the config file, then
 * checks out a license from the license file beside the executable. When a key is passed on the
 * command line, it authorizes with that key first. With a key and a second argument starting with
 * /S, the work moves to a console path that logs instead of showing dialogs. Any exception is
 * reported in a dialog with a sound rather than ending the program.
 */
using System;
using VelbeDor;
using VelbeDor.License;
using System.IO;
using System.Windows.Forms;
using System.Media;
using System.Reflection;

using VelbeDor.Licensing;

namespace LicenseRequester
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// 
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                string assemblyDir = Path.GetDirectoryName(Application.ExecutablePath);
                DllConfig.setFile("LicenseRequester.exe.config");
                // Feature may hold several names separated by commas. If Feature is missing,
                // getValue returns null and the Split below throws into the catch block.
                string feature = (string)(DllConfig.getValue("Feature"));
                string version = (string)(DllConfig.getValue("Version"));
                string filename = Path.Combine(assemblyDir, "VelbeDor.lic");

                // silent only means an authorization key was given. inSilentMode also needs a
                // second argument such as /s or /SILENT.
                bool silent = false;
                bool inSilentMode = false;
                LicenseHandlerUI licHandler = new LicenseHandlerUI();
                string authorizationKey = null;

                if (args.Length > 0)
                {
                    // First argument is treated as the auth key 
                    authorizationKey = args[0];
                    silent = true;
                    // Second argument is used to determine the mode 
                    if (args.Length > 1)
                    {
                        if (args[1].ToUpper().StartsWith("/S"))
                        {
                            inSilentMode = true;
                        }
                    }
                }

                string[] apps = feature.Split(new char[] { ',' });


                if (inSilentMode)
                {
                    if (silent)
                    {
                        handleSilent(apps, version, authorizationKey);
                        return; 
                    }
                }

                bool success = false;
                string lastFeature = feature;
                // A single name uses the single-feature overloads. For example, "A,B" gives two
                // names, so the array overloads are used, and LastSuccessfulFeature reports which
                // one was checked out for the message.
                if (apps.Length == 1)
                {
                    if (silent)
                    {
                        licHandler.Authorize(authorizationKey, feature, version, filename);
                    }
                    success = licHandler.Checkout(feature, version, filename);
                }
                else
                {
                    if (silent)
                    {
                        licHandler.Authorize(authorizationKey, apps, version, filename);
                    }
                    success = licHandler.Checkout(apps, version, filename);
                    lastFeature = licHandler.LastSuccessfulFeature;
                }
                if (success)
                {
                    // Just so we get some feedback 
                    showMessage("Verified that you have access to a license for: " + Environment.NewLine
                        + "  Feature: " + lastFeature + Environment.NewLine + "  Version: " + version);
                }


            }
            catch (Exception ex)
            {
                // The dialog shows the exception type and message along with contact details.
                SystemSounds.Exclamation.Play();
                showMessage("The License Requester encountered an unexpected error: " + Environment.NewLine
                    + "Type: " + ex.GetType().Name + Environment.NewLine + "Message: " + ex.Message + Environment.NewLine + Environment.NewLine
                    + "Northwind Help Desk:" + Environment.NewLine
                    + "  + E-mail: support@helpdesk.example" + Environment.NewLine
                    + "  + Phone: +1 555 0100");

            }

        }

        private static void showMessage(string msg)
        {
            Form1 f = new Form1(msg);
            f.ShowDialog();
        }

        /// <summary>
        /// Tries each feature in order with dialogs suppressed and stops at the first existing
        /// license, leaving suppression on. Only when none is found does it turn dialogs back on
        /// and authorize with the key, then print the boolean result through the console viewer.
        /// </summary>
        private static void handleSilent(string[] apps, string ver, string auth)
        {
            ConsoleOutputViewer out1 = new ConsoleOutputViewer();
            LicenseManager.SetView(out1);
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string lic = Path.Combine(path, "VelbeDor.lic");

            foreach (string app in apps)
            {
                LicenseManager.SetDialogsSuppressed(true);
                bool rVal = LicenseManager.Checkout(app, ver, lic);
                if (rVal)
                {
                    out1.ShowMessage("Already have a license for: " + app + " v" + ver);
                    return;
                }
            }
            LicenseManager.SetDialogsSuppressed(false);
            bool rVal2 = LicenseManager.AuthorizeStandalone(auth, lic);
            out1.ShowMessage("Success: " + rVal2);
        }


    }
}
