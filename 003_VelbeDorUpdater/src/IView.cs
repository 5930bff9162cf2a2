/*
 * A view contract with the same two calls, with toFile always given explicitly.
 */
namespace VelbeDor.Updater
{
    interface IView
    {
        void AddToLog(string msg, bool toFile);
        void ShowStatus(string msg);
    }
}
