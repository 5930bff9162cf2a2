/*
 * Runs one updater action, chosen by _settings.Action (self-update, update, validate or rehash),
 * after optionally waiting for the parent process to exit. Failures become a rollback, a status
 * report and an exit code. The form and the service each build it with a logger and a shutdown
 * handler; startShutdownTimer later fires that handler so the host closes after the run.
 * Self-update is split into preSelfUpdate, selfUpdate and postSelfUpdate, which must run in that
 * order: the first deletes the target and saves its ACLs in _acls, the second copies, and the
 * third reapplies those ACLs before restarting. Most run-wide values (name, location, wait
 * settings) are read from the static Controller.
 */
using System.Threading;
using VelbeDor.Updater.Properties;
using System.ServiceProcess;
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Timers;
namespace VelbeDor.Updater
{
    class RunUpdateController
    {
        private string _serviceName;
        private ILogger logger;
        /// <summary>
        /// Holds only the timer from the latest startShutdownTimer call, so StopShutdownTimer stops
        /// that one alone.
        /// </summary>
        private System.Timers.Timer _shutdownTimer;
        /// <summary>
        /// Owned by the caller and written here: NeedsShutdownTimer is forced on before self-update
        /// restarts, so a later run on the same object sees the change.
        /// </summary>
        private readonly VELBEDORUpdaterSettings _settings;
        /// <summary>
        /// May be null, in which case startShutdownTimer does nothing and the host never gets a
        /// shutdown callback.
        /// </summary>
        private readonly ElapsedEventHandler _eventHandlerForShutdown;
        /// <summary>
        /// Null whenever the service constructor is used, so every prompt branch in DoUpdate falls
        /// back to logging there.
        /// </summary>
        private readonly IViewableWindow _parentForm;
        /// <summary>
        /// Filled by preSelfUpdate and read by postSelfUpdate. It stays null when the target file
        /// did not exist or its ACLs could not be read, and then no ACLs are applied to the new
        /// copy.
        /// </summary>
        protected FileSecurity _acls;

        /// <summary>
        /// A service run is never viewable, even with a form attached, because _settings.Service is
        /// checked first.
        /// </summary>
        public bool IsViewableForm { get { return !_settings.Service && _parentForm != null; } }

        /// <summary>
        /// Service constructor: leaves _parentForm null, so no message boxes are owned by a window.
        /// </summary>
        public RunUpdateController(VELBEDORUpdaterSettings settings, ILogger loggerIn, ElapsedEventHandler eventHandlerForShutdown, string  serviceName)
        {
            logger = loggerIn;
            _serviceName = serviceName;
            _settings = settings;
            _eventHandlerForShutdown = eventHandlerForShutdown;
        }
        /// <summary>
        /// Form constructor; _serviceName stays null on this path.
        /// </summary>
        public RunUpdateController(VELBEDORUpdaterSettings settings, ILogger log, ElapsedEventHandler eventHandlerForShutdown, IViewableWindow parentForm = null)
        {
            logger = log;
            _settings = settings;
            _parentForm = parentForm;
            _eventHandlerForShutdown = eventHandlerForShutdown;
        }
        /// <summary>
        /// Both versions start at 0.0.0, so a report published after an early failure carries 0.0.0
        /// for any version not yet learned. The three catch blocks set exit codes: 1 for a parent
        /// timeout, 2 for denied access, and 3 for any other error (only outside a service). The
        /// returns inside the try skip the log-file line and auto-close at the end, so those paths
        /// rely on the shutdown timer or the user to close.
        /// </summary>
        internal void DoUpdate()
        {
            Version old_version = new Version(0, 0, 0);
            Version new_version = new Version(0, 0, 0);
            try
            {
                LogUpdateStart();
                // Set by -WAIT or -SELFUPDATE on the command line.
                if (Controller.ShouldWaitForParent)
                {
                    try
                    {
                        var parent = Controller.GetParentProcess();
                        if (parent != null)
                        {
                            logger.ShowStatus("Waiting for parent " + parent.Id.ToString() + " to exit before update can start...");
                            // A TimeoutException thrown here skips the filtered catch below and
                            // reaches the outer timeout handler, which abandons the update.
                            Controller.WaitForParent(Controller.ParentWaitTime, parent.Id);
                        }
                        else
                        {
                            // Throttle updater retries. Super hacky sleep here. 
                            logger.AddToLog("Unable to find parent process to wait!", false);
                            // The update still proceeds after this 5000 ms pause.
                            Thread.Sleep(5000);
                        }
                    }
                    catch (Exception ex) when (!(ex is System.TimeoutException))
                    {
                        // Every other exception from the wait is caught here, so the update carries
                        // on anyway; a timeout goes to its own handler below and stops the update.
                        logger.AddToLog("Unable to wait for parent!" + ex.ToString(), false);
                    }
                }
                // Action defaults to whatever the settings object holds; Program changes it only
                // for -SELFUPDATE and for a .zip first argument.
                switch (_settings.Action)
                {
                    case VELBEDORUpdaterSettings.eUpdateAction.SelfUpdate:
                        // We need to find the path to copy to
                        string current = Assembly.GetExecutingAssembly().Location;
                        // Keeps the running executable's file name but places it in
                        // Controller.Location. For example, running from a temp folder as
                        // Updater.exe with Location set to the install folder gives the install
                        // folder plus Updater.exe.
                        string newPath = Path.Combine(Controller.Location, Path.GetFileName(current));
                        Controller.AddToLog("In Process for -SELFUPDATE on " + Controller.Location + " from " + Assembly.GetExecutingAssembly().Location);
                        // Delete the old copy of the updater.
                        if (!preSelfUpdate(current, newPath)) break;
                        // We've deleted the file, now we write the file to disk. A failed copy is a
                        // failed update, so that nothing restarts a missing updater.
                        if (!selfUpdate(current, newPath))
                            throw new IOException("Unable to copy " + current + " to " + newPath + " for self update.");
                        // With the updater written to disk, do we restart ourselves or restart the updater service to complete the cleanup/restart
                        postSelfUpdate(current, newPath);
                        break;
                    case VELBEDORUpdaterSettings.eUpdateAction.Update:
                        // Turned off by -NOCHECK. Then old_version stays 0.0.0 in the published
                        // report.
                        if (_settings.DoubleCheckUpdate)
                        {
                            // If for some reason the update so far is not needed, don't do it.
                            if (!CheckNeedsUpdate(out old_version, out new_version))
                            {
                                logger.ShowStatus("Update not needed, exiting.");
                                // Returns before the auto-close block; closing is left to the
                                // timer CheckNeedsUpdate may have started.
                                return;
                            }
                        }
                        logger.ShowStatus("Retrieving Update for " + Controller.AppName);
                        // A null manifest means there is nothing to install.
                        Manifest man = Controller.GetUpdate(Controller.AppName, Controller.Location);
                        // If nothing to update, say so, and shutdown.

                        if (man == null)
                        {
                            logger.ShowStatus("No Update for " + Controller.AppName + "...");
                            // Uses the default 60 s. It does nothing when NeedsShutdownTimer is
                            // false, as Program sets it for a launch with no arguments.
                            startShutdownTimer();
                            return;
                        }
                        // Replaces any version CheckNeedsUpdate returned with the one Controller
                        // recorded while fetching the update.
                        new_version = Controller.NewVersion;
                        Controller.AddToLog("Temporary Location: " + man.Location);
                        Controller.AddToLog("Validating Package/Manifest...");
                        // Any exception from Validate or TestReady lands in the general catch,
                        // which rolls back, reports failure and sets code 3.
                        man.Validate();
                        man.TestReady();
                        logger.ShowStatus("Performing Update on " + Controller.AppName);
                        // Adjust process permissions if lacking admin.
                        if (man.RequiresAdmin && !Controller.IsCurrentUserElevated())
                        {
                            Controller.AddToLog("Manifest requires elevated permission, but doesn't have it.");
                            // Only a windowed run can ask the user; the service path just logs and
                            // carries on.
                            if (_parentForm != null)
                            {
                                if (MessageBox.Show(_parentForm.Win32Window(), "This update requires elevated permissions. We must re-launch the updater with administrative permissions.", "Requires Admin", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                                {
                                    Controller.AddToLog("User requested cancel rather than re-start as admin!");
                                    // Cancel closes the form with OK and leaves
                                    // Environment.ExitCode untouched.
                                    _parentForm.CloseWithResult(DialogResult.OK);
                                    return;
                                }
                                // Starts an elevated copy, then closes this one without updating.
                                Controller.ReInvokeAsAdmin();
                                _parentForm.CloseWithResult(DialogResult.OK);
                                return;
                            }
                            else
                            {
                                // The update continues without elevation; if files are denied, the
                                // UnauthorizedAccessException handler below rolls it back.
                                Controller.AddToLog("Check permissions on the Updater service.");
                            }
                        }
                        // When the updater itself is outdated, the application update is skipped
                        // for this run. A self-update is launched with the tray command so the new
                        // copy can hand work back to the service, and a forced 10 s timer closes
                        // this instance.
                        if (Controller.CheckSelfUpdate())
                        {
                            logger.ShowStatus("Need to self-update the updater...");
                            _settings.NeedsShutdownTimer = true;
                            startShutdownTimer(10000);
                            Controller.ExecuteSelfUpdate((int)_settings.CommandFromTaskTray);
                            logger.ShowStatus("Launched self update...");
                            break;
                        }
                        // Applies the manifest; an exception here is caught below and triggers
                        // Controller.Rollback.
                        Controller.Update(Controller.AppName, man);
                        logger.ShowStatus("Update Completed for " + Controller.AppName);

                        startShutdownTimer();
                        // old_version is 0.0.0 here when the double check was skipped.
                        UpdateStatusController.Publish(Controller.AppName, old_version, new_version, _settings.Service, true, Controller.GetLog());

                        break;
                    case VELBEDORUpdaterSettings.eUpdateAction.UpdateWithCheck:
                        // Thrown into the general catch, so this action always ends in rollback, a
                        // failure report and exit code 3 for a UI run.
                        throw new NotImplementedException("No Update With Check option implemented!");
                    case VELBEDORUpdaterSettings.eUpdateAction.Validate:
                        // Validation is for UI runs only; a service run throws into the general
                        // catch.
                        if (_settings.Service)
                            throw new NotImplementedException("No Validation implemented for Updater Service!");
                        logger.ShowStatus("Retrieving Update for " + Controller.AppName);
                        Manifest manValidate = Controller.GetUpdate(Controller.AppName, Controller.Location);
                        if (manValidate == null)
                        {
                            logger.ShowStatus("No Update for " + Controller.AppName + "... Shutting down.");
                            startShutdownTimer();
                            return;
                        }
                        Controller.AddToLog("Temporary Location: " + manValidate.Location);
                        Controller.AddToLog("Validating Package/Manifest...");
                        manValidate.Validate();
                        Controller.AddToLog("Validation Completed!");
                        Controller.AddToLog("Rehashing...");
                        // After a successful Validate, runs the same Rehash that the ReHash action
                        // runs alone.
                        Controller.Rehash(Controller.AppName, Controller.Location);
                        break;
                    // Chosen by Program when the first argument ends in .zip and -UPDATEHASH is
                    // present.
                    case VELBEDORUpdaterSettings.eUpdateAction.ReHash:
                        if (_settings.Service)
                            throw new NotImplementedException("No Rehash implemented for Updater Service!");
                        Controller.AddToLog("Rehashing...");
                        Controller.Rehash(Controller.AppName, Controller.Location);
                        break;
                    // An unknown action does nothing and goes straight to the auto-close check.
                    default:
                        break;

                }
            }
            catch (System.TimeoutException ex)
            {
                // Reached only from the parent wait, since the inner catch lets TimeoutException
                // pass.
                logger.AddToLog("Parent process never ended before timeout.", false);
                logger.AddToLog(ex.Message, false);
                // Get the name of the process that's not ending.
                var p = Controller.GetParentProcess();
                string parentTitle = "Parent";
                if (p != null)
                    parentTitle = p.ProcessName;
                logger.ShowStatus(parentTitle + " process still not ended. Giving up...");
                // 10 s lets the status message stay visible before the host is told to shut down.
                startShutdownTimer(10000);
                UpdateStatusController.Publish(Controller.AppName, old_version, new_version, _settings.Service, false, Controller.GetLog());
                // We can't know what got updated...
                Environment.ExitCode = 1;

            }
            catch (UnauthorizedAccessException uaex)
            {
                // Without elevation, the denial is treated as a permissions problem the user may
                // solve by re-running as admin.
                if (!Controller.IsCurrentUserElevated())
                {
                    logger.AddToLog("Detected unauthorized access to files during update.  Not a service?", false);
                    logger.AddToLog("Exception Message: " + uaex.Message, false);
                    if (IsViewableForm)
                    {
                        // Shown without an owner window, unlike the admin prompt in the Update
                        // branch.
                        var choice = MessageBox.Show("The update application for " + Controller.AppName + " does not have permission to perform the action. Do you want to request to run the update as an Administrator?", "Admin Priviledge Required", MessageBoxButtons.YesNo);
                        logger.AddToLog("Choice: " + choice.ToString(), false);
                        // Rollback runs before the answer is acted on, whichever button is
                        // pressed.
                        Controller.Rollback();
                        if (IsViewableForm)
                        {
                            if (choice == DialogResult.Yes)
                            {
                                Controller.ReInvokeAsAdmin();
                                _parentForm.CloseWithResult(DialogResult.OK);
                            }
                        }
                    }
                    else
                    {
                        // In this not-elevated branch, no status is published in either case.
                        Controller.Rollback();
                    }
                }
                else
                {
                    // Already elevated, so the denial is blamed on files in use rather than on
                    // rights.
                    logger.AddToLog("NOTE: Current user is already elevated?", false);
                    var message = "The update application was not authorized to make these changes to your software, despite having elevated permissions. This may mean that files are in use.";
                    logger.AddToLog(message, false);
                    if (IsViewableForm)
                    {
                        logger.AddToLog(message,false);
                        MessageBox.Show(message, "Unauthorized Access Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Controller.Rollback();
                    UpdateStatusController.Publish(Controller.AppName, old_version, new_version, _settings.Service, false, Controller.GetLog());
                }
                // Every denied-access outcome exits with 2, including the re-launch as admin.
                Environment.ExitCode = 2;
            }
            catch (Exception ex)
            {
                logger.AddToLog("Exception while updating...", false);
                logger.AddToLog("Type: " + ex.GetType().Name, false);
                logger.AddToLog("Message: " + ex.Message, false);
                logger.AddToLog("Stack: " + ex.StackTrace, false);
                logger.ShowStatus("Error while updating " + Controller.AppName);
                logger.ShowStatus("Attempting Rollback of " + Controller.AppName);
                Controller.Rollback();
                UpdateStatusController.Publish(Controller.AppName, old_version, new_version, _settings.Service, false, Controller.GetLog());
                // A service run leaves ExitCode as it was.
                if (!_settings.Service)
                    Environment.ExitCode = 3;
            }
            // Reached after a break or after any catch, but not after the returns inside the try.
            logger.AddToLog(Environment.NewLine + "Log File: " + Logger.GetLogFile(), false);
            Controller.AddToLog("Auto-Closing dialog Settings: " + _settings.AutoClose.ToString());
            if (!_settings.Service)
            {
                // AutoClose exits whatever the outcome; AutoCloseOnOk alone exits only on code 0.
                // For example, after a parent timeout (code 1) with only -AUTOCLOSEONOK, the
                // window stays open.
                if (_settings.AutoClose || (_settings.AutoCloseOnOk && Environment.ExitCode==0))
                {
                    Controller.AddToLog("Auto-Closing dialog. Code: " + Environment.ExitCode.ToString());
                    Program.ExitApplication(Environment.ExitCode);
                }
            }
        }
        /// <summary>
        /// Writes the version, arguments, account, elevation and bitness to the Controller log at
        /// the start of every run, so each log begins with its environment.
        /// </summary>
        internal static void LogUpdateStart()
        {
            Controller.AddToLog("VelbeDor Updater v" + Assembly.GetExecutingAssembly().GetName().Version);
            Controller.AddToLog("Command Line Arguments: " + string.Join(" ", Controller.OriginalArgs));
            Controller.AddToLog("Running As: " + WindowsIdentity.GetCurrent().Name);
            Controller.AddToLog("Elevated Permissions? " + Controller.IsCurrentUserElevated());
            Controller.AddToLog("64bit Process: " + Environment.Is64BitProcess+" 64bit OS: "+Environment.Is64BitOperatingSystem);
            Controller.AddToLog("Application Name: " + Controller.AppName);
        }
        /// <summary>
        /// Wraps Controller.CheckNeedsUpdate. When no update is needed and this is not a service,
        /// it schedules shutdown after 60 s, or after 3 s when either auto-close flag is set. The
        /// out versions are passed through as Controller set them.
        /// </summary>
        internal bool CheckNeedsUpdate(out Version fromVersion, out Version toVersion)
        {
            logger.ShowStatus("Double checking the current version...");
            if (!Controller.CheckNeedsUpdate(Controller.AppName, Controller.Location, out fromVersion, out toVersion))
            {
                logger.ShowStatus("The update is not necessary");
                if (!_settings.Service)
                {
                    double milliSecWait = 60000.0;
                    if (_settings.AutoClose || _settings.AutoCloseOnOk)
                        milliSecWait = 3000;
                    // Close the updater, but only after at least the shutdown timer passes
                    startShutdownTimer(milliSecWait);
                }
                return false; 
            }
            return true;
        }
        /// <summary>
        /// Safe to call before any timer exists.
        /// </summary>
        internal void StopShutdownTimer()
        {
            if (_shutdownTimer != null)
            {
                _shutdownTimer.Stop();
            }
        }
        /// <summary>
        /// Does nothing unless NeedsShutdownTimer is set and a handler exists. System.Timers.Timer
        /// defaults to AutoReset, so the handler keeps firing every interval until stopped.
        /// </summary>
        internal void startShutdownTimer(double milliseconds = 60000)
        {
            if (!_settings.NeedsShutdownTimer)
                return;
            if (_eventHandlerForShutdown == null)
                return;
            
            Controller.AddToLog("Starting Shutdown timer");
            // Each call builds a new timer; an earlier one keeps running on its own.
            _shutdownTimer = new System.Timers.Timer(milliseconds);
            _shutdownTimer.Elapsed += _eventHandlerForShutdown;
            _shutdownTimer.Start();
        }

        /// <summary>
        /// Always returns true. A positive CommandFromTaskTray (130 or 131) means the run came from
        /// the service, so the service is started and sent that command. Otherwise, including the
        /// default and Unknown (-1), this instance relaunches the new copy and closes itself by
        /// timer.
        /// </summary>
        public bool postSelfUpdate(string current, string newPath)
        {
            // We want to set the same ACLs we had on the installed version - allow times for the file to finish writing
            if (_acls != null)
                File.SetAccessControl(newPath,_acls);

            // SetAccessControl throws if the ACLs cannot be applied; DoUpdate's general catch then
            // handles it as a failed update.
            if (_settings.CommandFromTaskTray > 0)
            {
                Controller.AddToLog("Sending Updater Service command " + _settings.CommandFromTaskTray.ToString());
                // To ensure this updater process is closed out when ready, we have to return from this method, which we need
                // the service to execute. So sleep a second.
                System.Threading.Thread.Sleep(1000);
                // This name is tried first. VELBEDORUpdaterService, the name the installer
                // registers, is the fallback, and failures on both are only logged.
                var controller = new ServiceController("VelbeDor Updater Service");
                try
                {
                    if (controller != null)
                    {
                        controller.Start();
                        // Waits up to 10 minutes for Running before sending the command, since a
                        // stopped service cannot receive one.
                        controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(10));
                        // The service answers this in OnCustomCommand by starting its own update
                        // run.
                        controller.ExecuteCommand((int)_settings.CommandFromTaskTray);
                    }
                }
                catch (Exception ex)
                {
                    Controller.AddToLog("Unable to pass command to Upgrader Service " + ex.Message + ". Try with old service name");
                    // Retried under the name ProjectInstaller registers.
                    var oldController = new ServiceController("VELBEDORUpdaterService");
                    try
                    {
                        if (oldController != null)
                        {
                            oldController.Start();
                            oldController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(10));
                            oldController.ExecuteCommand((int)_settings.CommandFromTaskTray);
                        }
                    }
                    catch (Exception oldEx)
                    {
                        // Nothing more you can do
                        Controller.AddToLog("Unable to pass command to Upgrader Service " + oldEx.Message);
                    }
                }
            }
            else // We don't want a service to restart rather than launch because the service might be a different user.
            {
                // Forced on so this instance is told to exit 10 s after the restart is launched,
                // even when Program turned the timer off.
                _settings.NeedsShutdownTimer = true;
                startShutdownTimer(10000);
                // Starts the copy just written to newPath, so the restarted updater runs from the
                // install folder.
                Controller.ExecuteProcessRestart(newPath);
                logger.ShowStatus("Launched self update restart...");
            }
            Controller.AddToLog("Self-updating completed...");
            Controller.ShowStatus("VelbeDor Updater software self-update completed!");
            return true;
        }

        /// <summary>
        /// File.Copy without overwrite, so it relies on preSelfUpdate having removed newPath first;
        /// any exception is logged and reported as false.
        /// </summary>
        public bool selfUpdate(string current, string newPath)
        {
            try
            {
                logger.AddToLog("Starting self update copy...", false);
                File.Copy(current, newPath);
            }
            catch (Exception ex)
            {
                logger.AddToLog("Unable to copy file for self update." + ex.Message, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing target counts as success. When it exists, its ACLs are saved, its attributes
        /// reset (a read-only file cannot be deleted) and the file deleted. Any failure returns
        /// false, and DoUpdate then stops the self-update without copying.
        /// </summary>
        public bool preSelfUpdate(string current, string newPath)
        {
            logger.ShowStatus("Updating VelbeDor Updater Software itself...");
            logger.AddToLog("Self-updating from " + current + " to " + newPath, false);
            // Cleared first so ACLs captured by an earlier call are never applied to a different
            // file.
            _acls = null;
            try
            {
                if (File.Exists(newPath))
                {
                    // Save the settings for restoration after new file. Mono has no file ACLs.
                    try { _acls = File.GetAccessControl(newPath); } catch (PlatformNotSupportedException) { }
                    // Make there aren't other read-only/hidden options for this file which blocks updated.
                    File.SetAttributes(newPath, FileAttributes.Normal);
                    File.Delete(newPath);
                }
            }
            catch (Exception ex)
            {
                logger.AddToLog("Unable to delete existing file for self update." + ex.Message, false);
                return false;
            }

            return true;
        }
    }
}
