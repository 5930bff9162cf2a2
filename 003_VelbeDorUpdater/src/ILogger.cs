/*
 * A logging contract: add a line, optionally also to file, or show status.
 */
namespace VelbeDor.Updater
{
    public interface ILogger
    {
        void AddToLog(string msg, bool toFile = false);
        void ShowStatus(string msg);
    }
}
