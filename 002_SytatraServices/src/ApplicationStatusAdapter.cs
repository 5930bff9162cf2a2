/*
 * Asks a SOAP service for the newest release of a named application and can download that release.
 * ApplicationVersionCheck owns one ApplicationStatus proxy and one WebClient. Server points the
 * proxy at another host. IsThereANewVersion or GetLatestVersion query the service and cache the
 * answer in Latest. DownloadAsync saves the file to a temp path, and its completion handler copies
 * it into the chosen folder. Each successful query stamps a per-application file that
 * IsItTimeToCheckForUpdate reads to space out checks, and query failures go to LastException
 * instead of being thrown.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;
using Sytatra.Services.ApplicationStatus;

namespace Sytatra.Services {
    /// <summary>
    /// Read-only wrapper whose getters read straight through to the service's AppVersion, so a null
    /// AppVersion makes every getter throw.
    /// </summary>
    public class ApplicationVersion {
        AppVersion _appVer;

        public ApplicationVersion(AppVersion ver) { _appVer = ver; }
        public string Name { get { return _appVer.Name; } }
        public string Version { get { return _appVer.Version; } }
        public string URL { get { return _appVer.Url; } }
        public bool DirectDownload { get { return _appVer.DirectDownload; } }

        /// <summary>
        /// A name "Tool" with version "2.1" gives "Tool: 2.1".
        /// </summary>
        public override string ToString() { return Name + ": " + Version; }
    }

    public class ApplicationVersionCheck {
        ApplicationVersion _latestVersion;
        /// <summary>
        /// Whole days that must pass since the last recorded check; 0 turns checking off, and the
        /// parameterless constructor uses 3.
        /// </summary>
        int _daysBetweenCheck;
        DateTime _nextUpdateCheck;
        /// <summary>
        /// Starts with the URL from settings until Server replaces it.
        /// </summary>
        ApplicationStatus.ApplicationStatus _statusService = new ApplicationStatus.ApplicationStatus();
        WebClient _client = new WebClient();
        /// <summary>
        /// These carry one download from DownloadAsync to the completion handler, so they describe
        /// only the most recent call.
        /// </summary>
        string _tempFile, _targetFolder;
        Uri _uri;
        string _server;
        /// <summary>
        /// Set by a failed query; a later successful query leaves it unchanged.
        /// </summary>
        Exception _lastException;
        IApplicationVersionView _view;

        public ApplicationVersionCheck(int daysBetweenChecks) { 
            _daysBetweenCheck = daysBetweenChecks;
            _client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(_client_DownloadFileCompleted);
        }
        public ApplicationVersionCheck() {
            _daysBetweenCheck = 3;
            _client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(_client_DownloadFileCompleted);
        }

        public ApplicationVersion Latest { get { return _latestVersion; } }
        public WebClient WebClient { get { return _client; } }
        public string Server { get { return _server; } set { setServer(value); } }
        public System.Exception LastException { get { return _lastException; } }
        public IApplicationVersionView View { set { _view = value; } }

        /// <summary>
        /// True only when the service answers and its version parses as strictly higher than
        /// installedVersion; a null answer, unparsable versions or any exception give false. The
        /// check date is written only after the call returns, so a failed call leaves the next
        /// check due.
        /// </summary>
        public bool IsThereANewVersion(string appName, string installedVersion) {
            try {
                AppVersion av = _statusService.GetLatestAppVersion(appName, installedVersion);
                writeLastCheckDate(appName);
                if (null == av) {
                    return false;
                }
                _latestVersion = new ApplicationVersion(av);
                return isNewer(installedVersion, _latestVersion.Version);
            }
            catch (Exception ex) {
                _lastException = ex;
            }
            return false;
        }
        /// <summary>
        /// Same query without the comparison; null covers both a missing answer and a failure.
        /// </summary>
        public ApplicationVersion GetLatestVersion(string appName, string installedVersion) {
            try {
                AppVersion av = _statusService.GetLatestAppVersion(appName, installedVersion);
                writeLastCheckDate(appName);
                if (null == av) { return null; }
                _latestVersion = new ApplicationVersion(av);
                return _latestVersion;
            }
            catch (Exception ex) {
                _lastException = ex;
            }
            return null;
        }

        /// <summary>
        /// Process.Start hands the URL to the shell, which normally opens it in the default
        /// browser.
        /// </summary>
        public void ShowURL(ApplicationVersion appVersion) {
            System.Diagnostics.Process.Start(appVersion.URL);
        }
        /// <summary>
        /// Blocks until the file is written; the name-choosing completion handler runs only for
        /// DownloadAsync.
        /// </summary>
        public void Download(ApplicationVersion appVersion, string filepath) {
            _uri = new Uri(appVersion.URL);
            _client.DownloadFile(appVersion.URL, filepath);
        }
        public void DownloadAsync(ApplicationVersion appVersion, string folder) {
            _targetFolder = folder;
            _uri = new Uri(appVersion.URL);
            // GetTempFileName creates an empty, uniquely named file that the download then
            // overwrites.
            _tempFile = Path.GetTempFileName();
            if (_view != null) { _view.ShowMessage("Downloading " + appVersion.Name + " to " + _tempFile, "info"); }
            _client.DownloadFileAsync(_uri, _tempFile);
        }
        /// <summary>
        /// A cancelled download reaches the completion handler with Cancelled set, so nothing is
        /// copied.
        /// </summary>
        public void CancelDownload() { _client.CancelAsync(); }

        /// <summary>
        /// TimeSpan.Days counts whole days and the test is strictly greater. With 3, a check 3 days
        /// 23 hours ago gives 3 and false, so 4 full days are needed. With no readable stamp the
        /// last check is DateTime.MinValue and the result is true.
        /// </summary>
        public bool IsItTimeToCheckForUpdate(string appName) {
            if (0 == _daysBetweenCheck) { return false; }
            DateTime previousCheck = getLastCheckDate(appName);
            if ((DateTime.Now - previousCheck).Days > _daysBetweenCheck) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// System.Version needs two to four numeric parts and compares them as numbers, so "2.9" is
        /// older than "2.10". Equal versions give false, and a null or malformed string is traced
        /// and also gives false.
        /// </summary>
        private bool isNewer(string installedVersion, string latestVersion) {
            try {
                Version current = new Version(installedVersion);
                Version latest = new Version(latestVersion);
                if (current < latest) {
                    return true;
                }
            }
            catch (Exception ex) {
                string logmsg = "Unable to compare versions: '" + installedVersion + "' vs. '" + latestVersion +
                    "' - " + ex.GetType().Name + ": " + ex.Message;
                Trace.Write(logmsg);
            }
            return false;
        }

        /// <summary>
        /// Stamps local time in the current culture's format; I/O failures are ignored, so the
        /// check simply comes due again.
        /// </summary>
        private void writeLastCheckDate(string appName) {
            try {
                string filepath = getFileName(appName);
                System.IO.File.WriteAllText(filepath, DateTime.Now.ToString(), System.Text.Encoding.UTF8);
            }
            catch { }
        }
        /// <summary>
        /// A missing file or text that no longer parses, for example after a culture change, yields
        /// DateTime.MinValue, which makes a check due.
        /// </summary>
        private DateTime getLastCheckDate(string appName) {
            try {
                string filepath = getFileName(appName);
                if (!System.IO.File.Exists(filepath)) { return DateTime.MinValue; }
                string text = System.IO.File.ReadAllText(filepath, System.Text.Encoding.UTF8);
                return DateTime.Parse(text);
            }
            catch { }
            return DateTime.MinValue;
        }
        /// <summary>
        /// Copies only a finished, uncancelled download; File.Copy will not overwrite an existing
        /// target, and that exception reaches the view as a copy error.
        /// </summary>
        private void _client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
            try {
                if (e.Cancelled || e.Error != null || !File.Exists(_tempFile)) {
                    return;
                }
                string targetfile = getDownloadedFileName();
                string targetpath = Path.Combine(_targetFolder, targetfile);
                File.Copy(_tempFile, targetpath);
                if (_view != null) { _view.ShowMessage("Copying " + _tempFile + " to " + targetpath, "Copying"); }
            }
            catch (Exception ex) {
                if (_view != null) { _view.ShowMessage("An error occurred copying your file to its final location: " + ex.Message, ex.GetType().Name + " Error"); }
            }
        }

        /// <summary>
        /// Tries the Content-Disposition filename first, then the last URL segment if it contains a
        /// dot, and otherwise uses "Sytatra.zip".
        /// </summary>
        private string getDownloadedFileName() {
            if (_client.ResponseHeaders == null) { return "Sytatra.zip"; }
            // try getting a filename from the headers
            try {
                // Content-Disposition: attachment; filename=DWF6Publisher.Acad.2009.x86.msi
                string disposition = _client.ResponseHeaders["Content-Disposition"];
                // Takes everything after the first '=', so filename="setup.msi" yields setup.msi
                // once the quotes are trimmed. A missing header leaves disposition null, and the
                // resulting exception falls through to the URL.
                int ix = disposition.IndexOf('=');
                if (ix > 0) {
                    string filename = leafName(disposition.Substring(ix + 1).Trim().Trim('"'));
                    if (filename != null) {
                        return filename;
                    }
                }
            }
            catch { }
            // try to get a filename from the URL
            string urlFileName;
            try {
                urlFileName = leafName(_uri.Segments[_uri.Segments.Length - 1]);
                if (urlFileName != null && urlFileName.Contains(".")) {
                    return urlFileName;
                }
            }
            catch { }
            return "Sytatra.zip";
        }

        /// <summary>
        /// Path.GetFileName drops any directory part, so "dir/../x.exe" becomes "x.exe". Empty,
        /// ".", ".." and names with invalid characters return null, which keeps the copy inside the
        /// target folder.
        /// </summary>
        private static string leafName(string name) {
            if (name == null) { return null; }
            string leaf = Path.GetFileName(name.Trim());
            if (leaf == null || leaf.Length == 0 || leaf == "." || leaf == ".." ||
                leaf.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                return null;
            }
            return leaf;
        }

        /// <summary>
        /// The stamp file has no extension and sits directly in local application data, named after
        /// appName with the nine characters : / \ | ? * &gt; &lt; " changed to underscores, so
        /// "Tool/Pro" becomes "Tool_Pro".
        /// </summary>
        private string getFileName(string appName) {
            string localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string app = appName;
            app = app.Replace(":", "_");
            app = app.Replace("/", "_");
            app = app.Replace("\\", "_");
            app = app.Replace("|", "_");
            app = app.Replace("?", "_");
            app = app.Replace("*", "_");
            app = app.Replace(">", "_");
            app = app.Replace("<", "_");
            app = app.Replace("\"", "_");
            return Path.Combine(localAppData, app);
        }
        private void setServer(string server) {
            _server = server;
            // HTTPS unless the server names its own scheme, such as http:// for one on this machine.
            _statusService.Url = (server.Contains("://") ? "" : "https://") + server + "/ApplicationStatus.asmx";
        }
    }
}
