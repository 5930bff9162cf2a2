using System;
using System.IO;
using System.Windows.Forms;
using VelbeDor.Licensing;
using VelbeDor.LicensingRLM.LicenseService;

namespace VelbeDor
{
    /// <summary>
    /// Public entry point of the licensing library. Checkout and the last-result calls go to the
    /// 64-bit or 32-bit wrapper, whichever matches this process; messages go to the view set with
    /// SetView, or to a MessageBox when none is set, unless dialogs are suppressed.
    /// </summary>
    public static class LicenseManager
    {
        internal static IView view;
        internal static bool dialogsSuppressed;

        public static void SetView(IView v)
        {
            view = v;
        }

        public static void SetDialogsSuppressed(bool suppressed)
        {
            dialogsSuppressed = suppressed;
        }

        public static bool Checkout(string module, string version, string licFile)
        {
            bool result = Environment.Is64BitProcess
                ? LicenseManager64.Checkout(module, version, licFile)
                : LicenseManager32.Checkout(module, version, licFile);
            if (!result)
            {
                showError(GetLastErrorMessage());
            }
            return result;
        }

        public static int GetLastError()
        {
            return Environment.Is64BitProcess ? LicenseManager64.GetLastError() : LicenseManager32.GetLastError();
        }

        public static LicenseHandle GetLastHandle()
        {
            return Environment.Is64BitProcess ? LicenseManager64.GetLastHandle() : LicenseManager32.GetLastHandle();
        }

        public static string GetLastErrorMessage()
        {
            return Environment.Is64BitProcess ? LicenseManager64.GetLastErrorMessage() : LicenseManager32.GetLastErrorMessage();
        }

        public static int PutEnvironment(string env)
        {
            return Environment.Is64BitProcess ? LicenseManager64.PutEnvironment(env) : LicenseManager32.PutEnvironment(env);
        }

        /// <summary>
        /// Appends one line to VelbeDor_Licensing.log in the temp folder; a failure to write is ignored.
        /// </summary>
        public static void WriteLog(string msg)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "VelbeDor_Licensing.log"), DateTime.Now.ToString("s") + " " + msg + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Activates a code through the licence web service (endpoint from the caller's .config). On
        /// success the licence text received is written to licFile, after the view agrees to replace
        /// an existing file. On refusal the service's message is shown and false returned.
        /// </summary>
        public static bool AuthorizeStandalone(string code, string licFile)
        {
            try
            {
                var client = new softwareSoapClient();
                AuthResponse response = client.Authorize(code, Environment.MachineName, string.Empty, Environment.UserName);
                if (response == null || !response.Success)
                {
                    string why = response == null ? "The licence service gave no answer." : response.Message;
                    WriteLog("Activation of " + code + " refused: " + why);
                    showError(why);
                    return false;
                }
                if (File.Exists(licFile) && !askYesNo("Replace the licence file " + licFile + " with the activated licence?"))
                {
                    return false;
                }
                File.WriteAllText(licFile, response.License);
                showMessage("The licence was activated and written to " + licFile);
                return true;
            }
            catch (Exception ex)
            {
                WriteLog("Activation of " + code + " failed: " + ex.GetType().Name + ": " + ex.Message);
                showError("Unable to reach the licence service: " + ex.Message);
                return false;
            }
        }

        private static void showMessage(string msg)
        {
            if (dialogsSuppressed) return;
            if (view != null) view.ShowMessage(msg);
            else MessageBox.Show(msg, "Licensing", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static void showError(string msg)
        {
            if (dialogsSuppressed) return;
            if (view != null) view.ShowError(msg);
            else MessageBox.Show(msg, "Licensing", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static bool askYesNo(string msg)
        {
            if (view != null) return view.AskYesNo(msg);
            return MessageBox.Show(msg, "Licensing", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
