using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using VelbeDor.Updater.Actions;
using VelbeDor.Updater.Utils;

namespace VelbeDor.Updater
{
    /// <summary>
    /// The updater's shared state and steps: the settings Main reads, the run's log, the published
    /// release (&lt;UpdateLocation&gt;/&lt;ApplicationName&gt;.xml holding
    /// &lt;release version=".." package="App.zip" hash=".."/&gt;, the package beside it), applying a
    /// manifest with backups for Rollback, and the updater's own replacement.
    /// </summary>
    static class Controller
    {
        private static ILogger _logger;
        private static readonly StringBuilder _log = new StringBuilder();
        /// <summary>
        /// What the last Update changed: each target with its backup, or null for an added file.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> _changes = new List<KeyValuePair<string, string>>();
        private static string _selfUpdateSource;
        [ThreadStatic]
        private static bool _showing;

        internal static string AppName { get; set; }
        internal static string Location { get; set; }
        internal static int ParentWaitTime { get; set; }
        internal static string KeyFile { get; set; }
        internal static bool ReportBack { get; set; }
        internal static bool Service { get; set; }
        internal static string[] OriginalArgs { get; set; }
        internal static bool ShouldWaitForParent { get; set; }
        internal static bool ForceUpdateMode { get; set; }
        internal static Version NewVersion { get; private set; }

        /// <summary>
        /// The window that shows the log and status from now on.
        /// </summary>
        internal static void Initialize(ILogger logger)
        {
            _logger = logger;
        }

        internal static void AddToLog(string msg, bool toFile = true)
        {
            lock (_log)
            {
                _log.AppendLine(msg);
            }
            if (toFile)
            {
                Logger.WriteLine(msg);
            }
            show(msg);
        }

        internal static void AddToLog(string msg, Exception ex)
        {
            string line = msg + ": " + ex.GetType().Name + ": " + ex.Message;
            lock (_log)
            {
                _log.AppendLine(line);
            }
            Logger.WriteException(msg, ex);
            show(line);
        }

        /// <summary>
        /// True while a line that is logged already is handed to the window to be shown.
        /// </summary>
        internal static bool IsShowingLine
        {
            get { return _showing; }
        }

        private static void show(string line)
        {
            if (_logger == null)
            {
                return;
            }
            _showing = true;
            try
            {
                _logger.AddToLog(line, false);
            }
            finally
            {
                _showing = false;
            }
        }

        /// <summary>
        /// Sets the window's status, which logs the text too; without a window it is only logged.
        /// </summary>
        internal static void ShowStatus(string msg)
        {
            if (_logger != null)
            {
                _logger.ShowStatus(msg);
            }
            else
            {
                AddToLog(msg);
            }
        }

        internal static string GetLog()
        {
            lock (_log)
            {
                return _log.ToString();
            }
        }

        internal static bool IsCurrentUserElevated()
        {
            return ProcessLauncher.IsCurrentUserElevated();
        }

        /// <summary>
        /// The installed version is the file version of KeyFile (relative to the updater's folder),
        /// 0.0.0.0 when it is missing. ForceUpdateMode asks for the update anyway.
        /// </summary>
        internal static bool CheckNeedsUpdate(string appName, string location, out Version fromVersion, out Version toVersion)
        {
            fromVersion = fileVersion(Path.Combine(updaterFolder(), KeyFile ?? string.Empty)) ?? new Version(0, 0, 0, 0);
            XElement release = readRelease(appName, location);
            toVersion = release == null ? fromVersion : new Version((string)release.Attribute("version"));
            AddToLog("Installed version: " + fromVersion + " Published version: " + (release == null ? "none" : toVersion.ToString()) + (ForceUpdateMode ? " (forced)" : ""));
            return ForceUpdateMode || (release != null && toVersion > fromVersion);
        }

        /// <summary>
        /// Null when no release is published; otherwise the package, checked against the release's
        /// hash and unpacked.
        /// </summary>
        internal static Manifest GetUpdate(string appName, string location)
        {
            XElement release = readRelease(appName, location);
            if (release == null)
            {
                return null;
            }
            NewVersion = new Version((string)release.Attribute("version"));
            return Manifest.CreateFromLocation(appName, combine(location, (string)release.Attribute("package")), (string)release.Attribute("hash"));
        }

        /// <summary>
        /// SHA-256 of the file as upper-case hex.
        /// </summary>
        internal static string CalculateHash(string file)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(file))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }
        }

        /// <summary>
        /// Writes the hash of the release's package into the release (a local folder only).
        /// </summary>
        internal static void Rehash(string appName, string location)
        {
            string path = Path.Combine(location, appName + ".xml");
            XDocument doc = XDocument.Load(path);
            string package = Path.Combine(location, (string)doc.Root.Attribute("package"));
            string hash = CalculateHash(package);
            doc.Root.SetAttributeValue("hash", hash);
            doc.Save(path);
            AddToLog("Hash of " + package + " written to " + path + ": " + hash);
        }

        /// <summary>
        /// Scripts and services timed Before, files (each existing target backed up first),
        /// executables, services and scripts timed After, then messages. A vital action that fails
        /// throws; Rollback then puts back what this run changed.
        /// </summary>
        internal static void Update(string appName, Manifest man)
        {
            UpdateAction.SetTempFolder(man.Location);
            _changes.Clear();
            string backupFolder = Path.Combine(Path.GetTempPath(), appName + "Backup" + DateTime.Now.Ticks.ToString());
            run(man.Scripts.Where(s => s.Timing == ScriptAction.ScriptTimingEnum.Before));
            run(man.Services.Where(s => s.Timing == ServiceAction.ServiceTimingEnum.Before));
            foreach (FileAction file in man.Files.Where(f => f.ShouldExecute))
            {
                string backup = null;
                if (File.Exists(file.Path))
                {
                    backup = file.GetBackupFile(backupFolder, man.Location);
                    Directory.CreateDirectory(Path.GetDirectoryName(backup));
                    File.Copy(file.Path, backup, true);
                }
                _changes.Add(new KeyValuePair<string, string>(file.Path, backup));
                file.Execute();
            }
            run(man.Executables);
            run(man.Services.Where(s => s.Timing == ServiceAction.ServiceTimingEnum.After));
            run(man.Scripts.Where(s => s.Timing == ScriptAction.ScriptTimingEnum.After));
            run(man.Messages);
        }

        private static void run(IEnumerable<UpdateAction> actions)
        {
            foreach (UpdateAction action in actions.Where(a => a.ShouldExecute))
            {
                AddToLog("Running " + action);
                if (!action.Execute() && action.IsVital)
                {
                    throw new InvalidOperationException("The vital update action " + action + " failed.");
                }
            }
        }

        /// <summary>
        /// Restores the backed-up targets and removes the added files of the last Update, newest first.
        /// </summary>
        internal static void Rollback()
        {
            for (int i = _changes.Count - 1; i >= 0; i--)
            {
                string target = _changes[i].Key, backup = _changes[i].Value;
                try
                {
                    if (backup != null)
                    {
                        File.Copy(backup, target, true);
                        AddToLog("Rollback: restored " + target);
                    }
                    else if (File.Exists(target))
                    {
                        File.Delete(target);
                        AddToLog("Rollback: removed " + target);
                    }
                }
                catch (Exception ex)
                {
                    AddToLog("Rollback failed for " + target, ex);
                }
            }
            _changes.Clear();
        }

        /// <summary>
        /// By content; true when the target is missing.
        /// </summary>
        internal static bool IsSourceDifferent(string source, string target)
        {
            return !File.Exists(target) || CalculateHash(source) != CalculateHash(target);
        }

        /// <summary>
        /// By file version when both files have one, else by last write time; true when the target
        /// is missing.
        /// </summary>
        internal static bool IsSourceNewer(string source, string target)
        {
            if (!File.Exists(target))
            {
                return true;
            }
            Version sourceVersion = fileVersion(source), targetVersion = fileVersion(target);
            if (sourceVersion != null && targetVersion != null)
            {
                return sourceVersion > targetVersion;
            }
            return File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(target);
        }

        /// <summary>
        /// Remembers the new updater found in the package; the update then starts it instead of
        /// applying the package itself.
        /// </summary>
        internal static void QueueSelfUpdate(string sourcePath)
        {
            _selfUpdateSource = sourcePath;
        }

        internal static bool CheckSelfUpdate()
        {
            return _selfUpdateSource != null;
        }

        /// <summary>
        /// Starts the queued new updater to replace this one: -SELFUPDATE &lt;this updater's folder&gt;
        /// [-COMMAND n], then the original arguments.
        /// </summary>
        internal static void ExecuteSelfUpdate(int command)
        {
            string args = "-SELFUPDATE " + quote(updaterFolder()) + (command > 0 ? " -COMMAND " + command.ToString() : "") + " " + joinArgs(OriginalArgs);
            AddToLog("Starting the new updater: " + _selfUpdateSource + " " + args);
            Process.Start(new ProcessStartInfo(_selfUpdateSource, args) { UseShellExecute = false });
        }

        /// <summary>
        /// Starts path with the original arguments less -SELFUPDATE and -COMMAND (with their
        /// values), plus -WAIT so that it waits for this process to end.
        /// </summary>
        internal static void ExecuteProcessRestart(string path)
        {
            var args = new List<string>();
            for (int i = 0; i < OriginalArgs.Length; i++)
            {
                string arg = OriginalArgs[i].ToUpper();
                if (arg == "-SELFUPDATE" || arg == "-COMMAND")
                {
                    i++;
                }
                else if (arg != "-WAIT")
                {
                    args.Add(OriginalArgs[i]);
                }
            }
            args.Add("-WAIT");
            AddToLog("Restarting " + path + " " + joinArgs(args));
            Process.Start(new ProcessStartInfo(path, joinArgs(args)) { UseShellExecute = false });
        }

        /// <summary>
        /// The process that started this one, or null when it is gone or cannot be found.
        /// </summary>
        internal static Process GetParentProcess()
        {
            try
            {
                int parentId;
                if (File.Exists("/proc/self/stat"))
                {
                    // "pid (name) state ppid ...": the name may hold spaces, so read after its ')'.
                    string stat = File.ReadAllText("/proc/self/stat");
                    parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                }
                else
                {
                    var info = new PROCESS_BASIC_INFORMATION();
                    int size;
                    if (NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref info, Marshal.SizeOf(info), out size) != 0)
                    {
                        return null;
                    }
                    parentId = info.InheritedFromUniqueProcessId.ToInt32();
                }
                // On Linux a parent that has ended leaves its children to pid 1.
                return parentId > 1 ? Process.GetProcessById(parentId) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Throws System.TimeoutException when the process outlives the wait. It polls, since Mono
        /// cannot wait for a process that it did not start.
        /// </summary>
        internal static void WaitForParent(int seconds, int pid)
        {
            Process parent;
            try
            {
                parent = Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                return;
            }
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!parent.HasExited)
            {
                if (DateTime.Now > deadline)
                {
                    throw new System.TimeoutException("The parent process " + pid.ToString() + " did not exit within " + seconds.ToString() + " seconds.");
                }
                System.Threading.Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Starts this updater again with the same arguments, asking Windows for elevation.
        /// </summary>
        internal static void ReInvokeAsAdmin()
        {
            try
            {
                Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location, joinArgs(OriginalArgs)) { Verb = "runas", UseShellExecute = true });
            }
            catch (Exception ex)
            {
                AddToLog("Unable to restart the updater as administrator", ex);
            }
        }

        private static XElement readRelease(string appName, string location)
        {
            string path = combine(location, appName + ".xml");
            if (!isUrl(location) && !File.Exists(path))
            {
                AddToLog("No release published at " + path);
                return null;
            }
            return XDocument.Load(path).Root;
        }

        private static bool isUrl(string location)
        {
            Uri uri;
            return Uri.TryCreate(location, UriKind.Absolute, out uri) && !uri.IsFile;
        }

        private static string combine(string location, string name)
        {
            return isUrl(location) ? location.TrimEnd('/') + "/" + name : Path.Combine(location, name);
        }

        private static Version fileVersion(string path)
        {
            Version version;
            return File.Exists(path) && Version.TryParse(FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty, out version) ? version : null;
        }

        private static string updaterFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        private static string joinArgs(IEnumerable<string> args)
        {
            return string.Join(" ", args.Select(quote));
        }

        private static string quote(string arg)
        {
            return arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '"' }) < 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr ExitStatus, PebBaseAddress, AffinityMask, BasePriority, UniqueProcessId, InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr process, int infoClass, ref PROCESS_BASIC_INFORMATION info, int length, out int returnLength);
    }
}
