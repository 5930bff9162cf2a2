/*
 * Sends both log and status text to Logger.WriteLine for windowless service runs.
 */
namespace VelbeDor.Updater
{
    class ServiceLogger : ILogger
    {
        public void AddToLog(string msg, bool toFile = false)
        {
            Logger.WriteLine(msg);
        }

        public void ShowStatus(string msg)
        {
            Logger.WriteLine(msg);
        }
    }
}
