/*
 * Interface for a window that callers can close with a DialogResult, and whose Win32 handle they
 * can get.
 */
using System.Windows.Forms;

namespace VelbeDor.Updater
{
    internal interface IViewableWindow
    {
        void CloseWithResult(DialogResult dialogResult);

        IWin32Window Win32Window();
    }
}
