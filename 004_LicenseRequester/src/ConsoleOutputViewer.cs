/*
 * Implements IView for runs without a user interface: messages and errors go to the console and
 * are appended to a log file beside the executable, and every yes/no question is answered yes. The
 * log file name is fixed on the first logged line, so each instance writes to one file.
 */
using System;
using System.IO;
using System.Reflection;

using VelbeDor.Licensing;


namespace LicenseRequester
{
    class ConsoleOutputViewer : IView
    {
        #region IView Members

        public void ShowMessage(string msg)
        {
            Console.WriteLine(msg);
            logMessage("Message: " + msg);
        }

        public void ShowError(string msg)
        {
            Console.WriteLine(msg);
            logMessage("Error: " + msg);
        }

        public bool AskYesNo(string msg)
        {
            // Answers yes without showing msg or waiting for input.
            return true;
        }

        #endregion

        private string _filename = string.Empty;

        private void logMessage(string msg)
        {
            // An empty name means nothing has been logged yet by this instance.
            if (_filename == string.Empty)
            {
                getFilename();
            }
            File.AppendAllText(_filename, msg + Environment.NewLine);
        }

        private void getFilename()
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _filename = Path.Combine(dir, "VelbeDor_Licensing_" + DateTime.Now.Ticks.ToString() + ".log");
        }
    }

}
