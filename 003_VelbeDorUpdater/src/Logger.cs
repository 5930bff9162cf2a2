/*
 * Writes the updater's log text to a single file in the temp folder. The file's name is chosen on
 * the first call and reused for the rest of the process. Each write appends to the file, opening
 * and closing it every time. The name prefix depends on Controller.Service at the moment of that
 * first call, so that flag must already be set before anything is logged.
 */
using System;
using System.IO;
using System.Text;

namespace VelbeDor.Updater
{
    static class Logger
    {
        /// <summary>
        /// An empty string means no file name has been chosen yet; the first call of any public
        /// method fills it in.
        /// </summary>
        static private string _Filename = String.Empty;

        static internal string GetLogFile()
        {
            if (_Filename == String.Empty)
            {
                _Filename = getFilename();
            }
            return _Filename;
        }

        static internal void WriteLine(String msg)
        {
            if (_Filename == String.Empty)
            {
                _Filename = getFilename();
            }
            File.AppendAllText(_Filename, msg + Environment.NewLine);
        }

        /// <summary>
        /// Builds one multi-line entry: the caller's message, the exception type and message, then
        /// the inner exception's type and message (one level only, if present), then the stack
        /// trace. WriteLine adds one more newline after it.
        /// </summary>
        static internal void WriteException(string msg, Exception ex)
        {
            if (_Filename == String.Empty)
            {
                _Filename = getFilename();
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("An unexpected error occurred: " + msg);
            sb.AppendLine("EXCEPTION DATA: " + ex.GetType().Name + ": " + ex.Message);
            if (ex.InnerException != null)
            {
                sb.AppendLine("  ===> Inner Exception: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
            }
            sb.AppendLine("StackTrace:");
            sb.AppendLine(ex.StackTrace);
            Logger.WriteLine(sb.ToString());
        }

        static private string getFilename()
        {
            string temp = Path.GetTempPath();
            // Ticks keep names distinct between runs, e.g. VelbeDorUpdater.638000000000000000.log.
            // Service runs use their own prefix.
            string path = Path.Combine(temp, "VelbeDorUpdater." + DateTime.Now.Ticks.ToString() + ".log");
            if(Controller.Service)
            {
                path = Path.Combine(temp, "VelbeDorUpdaterService." + DateTime.Now.Ticks.ToString() + ".log");
            }
            return path;
        }
    }
}
