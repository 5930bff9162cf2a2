namespace Sytatra.Services {
    /// <summary> Handed in by the caller through ApplicationVersionCheck.View to show download progress. </summary>
    public interface IApplicationVersionView {
        void ShowMessage(string message, string caption);
    }
}
