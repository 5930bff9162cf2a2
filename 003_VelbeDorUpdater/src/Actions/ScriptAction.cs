/*
 * Runs a script or program listed in the manifest as an update step. CreateFromXML reads its
 * settings, and Validate resolves FullPath under the manifest folder; Validate must succeed before
 * Execute, which launches FullPath. TestReady only filters by Run against whether the updater runs
 * as a service. Execute passes the updater folder, the update folder and the script folder as
 * environment variables. It tries a non-elevated launch through ProcessLauncher when Elevated is
 * false and the current user is elevated, and otherwise uses Process.Start. The result is whether
 * the process exited within 20 seconds; its exit code is only logged.
 */
using VelbeDor.Updater.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace VelbeDor.Updater.Actions
{
    internal class ScriptAction : UpdateAction
    {

        internal enum ScriptTypeEnum { BAT, DotNet}
        internal enum ScriptTimingEnum { Before, After }
        /// <summary>
        /// Standalone runs only outside service mode, Service only inside it, and All in both.
        /// </summary>
        internal enum ScriptRunEnum { Standalone, Service, All }

        internal ScriptTypeEnum Type { get; set; }
        internal ScriptTimingEnum Timing { get; set; }
        internal ScriptRunEnum Run { get; set; }
        internal string Path { get; set; }
        internal string SourcePath { get; set; }
        /// <summary>
        /// Set only by Validate, and only once the file is found.
        /// </summary>
        internal string FullPath { get; private set; }
        /// <summary>
        /// Captures standard output and error into the log, and only on the Process.Start path.
        /// </summary>
        internal bool RecordOutput { get; set; }
        internal bool Test { get; set; }
        internal bool Elevated { get; set; }

        private ScriptAction() : base()
        {
            Type = ScriptTypeEnum.BAT;
            IsExecuted = false;
            // Elevated by default, so the non-elevated launch must be asked for with elevated set
            // to false.
            Elevated = true;
            Test = false;
        }

        internal static ScriptAction CreateFromXML(XElement elem)
        {
            ScriptAction aScript = new ScriptAction();
            // The script attribute is required and is relative to the manifest folder.
            aScript.SourcePath = elem.Attribute("script").Value;
            aScript.Elevated = XmlUtils.GetAttributeValue(elem, "elevated", true);

            ScriptTimingEnum sTmg = ScriptTimingEnum.After;
            string sVal = elem.Attribute("timing").Value;
            // This parse is case-sensitive: the value must be exactly Before or After.
            if (!Enum.TryParse(sVal, out sTmg))
            {
                throw new ArgumentException("The Manifest Script Action Timing: " + sVal + " is unexpected!");
            }
            aScript.Timing = sTmg;

            ScriptRunEnum sRun = ScriptRunEnum.Standalone;
            // A missing run attribute means Standalone here, unlike ServiceAction, whose default
            // is All.
            sVal = XmlUtils.GetAttributeValue(elem, "run", ScriptRunEnum.Standalone.ToString());
            if (!Enum.TryParse(sVal, out sRun))
            {
                throw new ArgumentException("The Manifest Script Action Run: " + sVal + " is unexpected!");
            }
            aScript.Run = sRun;
            
            XAttribute recAttr = elem.Attributes("RecordOutput").FirstOrDefault();
            if (recAttr != null)
            {
                // True or Yes in any case turns recording on; any other text leaves it off.
                string value = recAttr.Value.ToUpper();
                aScript.RecordOutput = (value == "TRUE" || value == "YES");
            }

            return aScript;
        }

        public override string ToString()
        {
            return Timing.ToString() + ": " + SourcePath;
        }

        internal void Validate(Manifest mf)
        {
            //some actions will infer the full path
            string testPath = System.IO.Path.Combine(mf.Location.TrimEnd(new char[] {'\\'}), this.SourcePath);
            // Tokens are expanded after the manifest folder is prepended, so tokens such as
            // [UPDATEFOLDER] or %VAR% in the script name are resolved on the combined path.
            testPath = UpdateAction.replaceTokens(testPath);

            if (!File.Exists(testPath))
            {
                throw new FileNotFoundException("The script action file: " + SourcePath + " was not found!");
            }
            FullPath = testPath;
        }

        /// <summary>
        /// Example: with Run set to Service and the updater not in service mode, ShouldExecute
        /// becomes false.
        /// </summary>
        internal override bool TestReady()
        {
            ShouldExecute = true;
            if (Run == ScriptRunEnum.All)
            {
                return ShouldExecute;
            }

            if (!Controller.Service && Run != ScriptRunEnum.Standalone)
            {
                ShouldExecute = false;
            }
            else if (Controller.Service && Run == ScriptRunEnum.Standalone)
            {
                ShouldExecute = false;
            }

            return ShouldExecute;
        }
        internal override bool Execute()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FullPath);
            // Shell execute must be off for the environment variables and the output redirection
            // below to take effect.
            startInfo.UseShellExecute = false;

            // The working folder is the updater's own folder, not the script's; the script folder
            // is passed in SCRIPTFOLDER.
            startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            Controller.AddToLog("  Script Working Folder: " + startInfo.WorkingDirectory);
            startInfo.EnvironmentVariables.Add("UPDATERPROGFOLDER", startInfo.WorkingDirectory);

            bool result = false;

            startInfo.EnvironmentVariables.Add("UPDATEFOLDER", _TempFolder);
            startInfo.EnvironmentVariables.Add("SCRIPTFOLDER", System.IO.Path.GetDirectoryName(FullPath));

            ProcessLauncher launcher = new ProcessLauncher();
            bool doDefaultLaunch = true;
            // The non-elevated path is tried only when Elevated is false and the updater itself
            // runs elevated. In every other case the script inherits the updater's rights through
            // Process.Start.
            if (!Elevated)
            {
                if (ProcessLauncher.IsCurrentUserElevated())
                {
                    try
                    {
                        Controller.AddToLog("  Launching process not elevated: " + FullPath);
                        int processId = -1;

                        bool gotBackEarly = false;
                        // A non-interactive session, as under a service, launches as the current
                        // user and sets gotBackEarly, which rules out a second launch.
                        if (!Environment.UserInteractive)
                        {
                            Controller.AddToLog("  Launching process not elevated, current user.");
                            processId = launcher.StartProcessAsCurrentUser(FullPath, startInfo.EnvironmentVariables.GetEnumerator(), null, startInfo.WorkingDirectory, false);
                            gotBackEarly = true;
                        }
                        else
                        {
                            Controller.AddToLog("  Launching process not elevated, process user.");
                            processId = launcher.LaunchProcessNotElevated(FullPath, startInfo.EnvironmentVariables.GetEnumerator(), startInfo.WorkingDirectory, false);
                        }

                        // A negative id means the launcher failed, so doDefaultLaunch stays true
                        // and Process.Start follows. Any other id ends this branch without a
                        // default launch.
                        if (processId < 0)
                        {

                            Controller.AddToLog("  Failed to launch process not elevated.  Reverting to start process.");
                        }
                        else
                        {
                            Process started;
                            try
                            {
                                started = Process.GetProcessById(processId);
                                if (processId > 0)
                                {
                                    doDefaultLaunch = false;
                                }
                            }
                            catch
                            {
                                // A process that is gone before it can be looked up counts as
                                // success, with no wait.
                                Controller.AddToLog("Warn:  Process " + processId.ToString() + " launched but was not found directly after.  The process might have quickly closed.");
                                doDefaultLaunch = false;
                                return true;
                            }
                            // The process found is waited for, up to 20 seconds, like the default launch.
                            using (Process p2 = started)
                            {
                                if (p2 != null && processId > 0)
                                {
                                    // This uses the same 20 second limit as the default path. The
                                    // result is true only if the process exited in time, whatever
                                    // its exit code.
                                    bool hasReturned = p2.WaitForExit(20000);
                                    string finalResult = "";
                                    try
                                    {
                                        // ExitCode throws while the process is still running, so
                                        // after a timeout the reason is logged instead.
                                        finalResult = p2.ExitCode.ToString();
                                    }
                                    catch (Exception pex2)
                                    {
                                        finalResult = "Unable to determine: " + pex2.GetType().Name + ": " + pex2.Message;
                                    }
                                    Controller.AddToLog("  Script Result Code: " + hasReturned.ToString() + " " + finalResult);
                                    result = hasReturned;
                                    if (!result || gotBackEarly)
                                    {
                                        doDefaultLaunch = false;
                                    }
                                }
                                else
                                {
                                    Controller.AddToLog("Warn:  Process " + processId.ToString() + " launched but was not found directly after.  The process might have quickly closed.");
                                    doDefaultLaunch = false;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // For failures before a process was found, doDefaultLaunch is still true,
                        // so Process.Start runs next with the updater's rights.
                        Controller.AddToLog(String.Format("Unable to launch {0}.  Launching the process with current user permissions.  Error: ", FullPath) + ex.ToString());
                    }
                }
            }

            if (doDefaultLaunch)
            {
                Controller.AddToLog("  Launching process as current user elevation: " + FullPath);
                if (RecordOutput)
                {
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                }
                Controller.AddToLog("  Process.Start: " + FullPath);
                using (Process p = Process.Start(startInfo))
                {

                    if (RecordOutput)
                    {
                        // Standard error is read alongside, so that neither pipe fills and blocks the script.
                        var errorRead = p.StandardError.ReadToEndAsync();
                        // ReadToEnd waits for the script to close its output, so with recording
                        // on, the 20 second limit only starts after that.
                        string outputText = p.StandardOutput.ReadToEnd();
                        if (!String.IsNullOrEmpty(outputText))
                        {
                            Controller.AddToLog("  Output: " + outputText);
                        }
                        string errorText = errorRead.Result;
                        if (!String.IsNullOrEmpty(errorText))
                        {
                            Controller.AddToLog("  Error: " + errorText);
                        }
                    }
                    //wait for 20 seconds, return false if didn't exit.
                    bool hasReturned = p.WaitForExit(20000);
                    string finalResult = "";
                    try
                    {
                        finalResult = p.ExitCode.ToString();
                    }
                    catch (Exception pex2)
                    {
                        finalResult = "Unable to determine: " + pex2.GetType().Name + ": " + pex2.Message;
                    }
                    Controller.AddToLog("  Script Result Code in Process.Start: " + hasReturned.ToString() + " " + finalResult);
                    // The exit code is ignored: any exit within the limit counts as success.
                    result = hasReturned;
                    var processElevated = ProcessLauncher.isProcessElevated(p.Handle);
                }

            }
            return result;
        }
    }
}
