namespace VelbeDor.Licensing
{
    /// <summary>
    /// Where LicenseManager sends its messages and questions when a caller sets one with SetView.
    /// </summary>
    public interface IView
    {
        void ShowMessage(string msg);
        void ShowError(string msg);
        bool AskYesNo(string msg);
    }
}
