using System;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace VelbeDor.Updater
{
    static class Program
    {
        static int _ExitCode;
        [STAThread]
        static int Main(string[] args)
        {
            // Allows TLS 1.0, 1.1 and 1.2 for every HTTPS call this process makes, including the
            // status report, so it must be set before any network use.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                |System.Net.SecurityProtocolType.Tls11
                |System.Net.SecurityProtocolType.Tls12;

            Controller.AddToLog("Entering Main");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Controller.AppName = Properties.Settings.Default.ApplicationName;
            Controller.Location = Properties.Settings.Default.UpdateLocation;
            Controller.ParentWaitTime = Properties.Settings.Default.ParentWaitTimeout;
            Controller.KeyFile = Properties.Settings.Default.KeyFile;
            Controller.ReportBack = Properties.Settings.Default.ReportBack;
            // Starts in service mode whenever there is no interactive session. The switches
            // checked next can turn this flag off.
            // Mono's UserInteractive is always false: there a process counts as interactive in its
            // default AppDomain (mono-service runs services in another one).
            bool interactive = Environment.UserInteractive || (Type.GetType("Mono.Runtime") != null && AppDomain.CurrentDomain.IsDefaultAppDomain());
            Controller.Service = !interactive;
            Controller.OriginalArgs = args;
            var settings = new VELBEDORUpdaterSettings();
            // Any of these switches clears Controller.Service. The host chosen below depends on
            // UserInteractive, not on this flag.
            if (args.Any(a => a.ToUpper() == "-AUTOCLOSE")
                | args.Any(a => a.ToUpper() == "-AUTOCLOSE")
                | args.Any(a => a.ToUpper() == "-BACKGROUND")
                | args.Any(a => a.ToUpper() == "-UPDATEHASH"))
            {
                Controller.Service = false;
            }
            if (!Controller.Service)
            {
                if (args.Length > 0)
                    Controller.AddToLog("Running with User Interface.  CmdLine: " + string.Join(",", args));
                else
                    Controller.AddToLog("Running with User Interface.");
            }
            else
            {
                // Log why we are running as a service, which is probably WRONG.
                if (args.Length > 0)
                    Controller.AddToLog("Running as a service.  CmdLine: " + string.Join(",", args));
                else
                    Controller.AddToLog("Running as a service.");
            }
            if (args.Length>0 && args[0].ToUpper().EndsWith(".ZIP"))
            {
                Controller.Location = System.IO.Path.GetDirectoryName(args[0]);
            }

            // -SELFUPDATE takes the target folder from the token after the switch; without one it
            // is no self-update.
            if (getFromArgs("-SELFUPDATE", args).Length > 0)
            {
                Controller.Location = getFromArgs("-SELFUPDATE", args);
                Controller.ShouldWaitForParent = true; // Always wait for parent when self-updating
                // Yields the token after "-COMMAND", or "" when the switch is absent.
                var commandFromService = getFromArgs("-COMMAND", args);
                if (!string.IsNullOrEmpty(commandFromService))
                {
                    int command = 0;
                    // A non-numeric value leaves CommandFromTaskTray at its default. A positive
                    // value later makes postSelfUpdate hand the update back to the service.
                    if (int.TryParse(commandFromService, out command))
                    {
                        settings.CommandFromTaskTray = (UpdaterService.CustomCommandEnum)command;
                    }
                    Controller.AddToLog("Updater self-update from service command " + settings.CommandFromTaskTray.ToString());
                    settings.AutoClose = true; // Automatically close the updater when restarting
                }
                settings.Action = VELBEDORUpdaterSettings.eUpdateAction.SelfUpdate;
            }
            if (args.Any(a => a.ToUpper() == "-WAIT"))
                Controller.ShouldWaitForParent = true;
            if (args.Any(a => a.ToUpper() == "-FORCE"))
                Controller.ForceUpdateMode = true;
            else
                Controller.ForceUpdateMode = false;
            // UpdaterFile Association Hit.
            if (args.Length > 0 && args[0].ToUpper().EndsWith(".ZIP"))
            {
                // This runs after the -SELFUPDATE block, so when the first argument is a .zip, the
                // archive's folder becomes Location (the current directory for a bare file name).
                Controller.Location = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(args[0]));
                settings.Action = VELBEDORUpdaterSettings.eUpdateAction.Validate;
                if (args.Any(a => a.ToUpper() == "-UPDATEHASH"))
                    settings.Action = VELBEDORUpdaterSettings.eUpdateAction.ReHash;
            }
            if (args.Any(a => a.ToUpper() == "-NOCHECK"))
                settings.DoubleCheckUpdate = false;
            if (args.Any(a => a.ToUpper() == "-AUTOCLOSE"))
                settings.AutoClose = true;
            if (args.Any(a => a.ToUpper() == "-AUTOCLOSEONOK"))
                settings.AutoCloseOnOk = true;
            // With no arguments the shutdown timer is disabled, so startShutdownTimer does nothing
            // and the window stays open.
            if (args.Length == 0)
                settings.NeedsShutdownTimer = false;
            // Even when a switch above cleared Controller.Service, a non-interactive process still
            // runs under ServiceBase.
            if (interactive)
            {
                var f = new VelbeDorUpdater(settings);
                if (args.Any(a => a.ToUpper() == "-MIN"))
                    f.WindowState = FormWindowState.Minimized;
                Controller.Initialize(f);
                Application.Run(f);
            }
            else
            {
                settings.Service = true;
                ServiceBase.Run(new ServiceBase[] { new UpdaterService(settings) });
            }
            // Set only by ExitApplication, so it stays 0 if the form closes any other way.
            return _ExitCode;
        }
        /// <summary>
        /// Matches case-insensitively, so name must be given in upper case. Returns the token after
        /// the first match, or "" when nothing matches or nothing follows it.
        /// </summary>
        static string getFromArgs(string name, string[] args)
        {
            int i = 0;
            foreach(var a in args)
            {
                if (a.ToUpper() == name)
                    return i + 1 < args.Length ? args[i + 1] : "";
                i++;
            }
            return "";
        }

        /// <summary>
        /// Stores the code for Main to return, then ends the message loop so Application.Run
        /// returns.
        /// </summary>
        public static void ExitApplication(int code)
        {
            _ExitCode = code;
            Application.Exit();
        }
    }
}
