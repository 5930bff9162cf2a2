/*
 * Hosts the updater as a Windows service that stays idle until a custom command arrives. Commands
 * 130 and 131 each run one update synchronously through a new RunUpdateController with a
 * ServiceLogger, and the shutdown timer that run starts stops the service. A lock taken with a 30
 * s wait keeps runs from overlapping; a command that cannot get the lock in time is skipped with
 * only the closing log line. Other lifecycle events are only logged.
 */
namespace VelbeDor.Updater
{
    using Properties;
    using System;
    using System.ComponentModel;
    using System.ServiceProcess;
    using System.Threading;
    using System.Timers;

    // Had to install this service with 2 slightly different names, so we can upgrade it properly. 
    public class UpdaterService : ServiceBase
    {
        /// <summary>
        /// Replaced on every accepted command; only the latest run's controller is kept.
        /// </summary>
        private RunUpdateController _updaterServiceController;
        private IContainer components;
        private object _lockObject = new object();
        /// <summary>
        /// How long a new command waits for a running update before it is dropped.
        /// </summary>
        private TimeSpan _timeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// The same settings object serves every command, so values changed by one run carry into
        /// the next.
        /// </summary>
        private VELBEDORUpdaterSettings _settings;

        /// <summary>
        /// Windows service custom commands must be 128 to 255, so both values fit. Casting an
        /// unlisted number to this enum prints the number itself in the logs.
        /// </summary>
        public enum CustomCommandEnum : int
        {
            ClarityTaskServer = 130,
            ClarityHost = 131,
            Unknown = -1
        }

        public UpdaterService(VELBEDORUpdaterSettings settings)
        {
            InitializeComponent();
            _settings = settings;
        }

        /// <summary>
        /// Matches the name ProjectInstaller registers.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "VELBEDORUpdaterService";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Controller.AddToLog("SERVICE: PowerEvent: " + powerStatus.ToString());
            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Controller.AddToLog("SERVICE: SessionChange Event: " + changeDescription.Reason.ToString() + " Session: " + changeDescription.SessionId.ToString());
            base.OnSessionChange(changeDescription);


        }

        /// <summary>
        /// Starting does no work; updates run only in response to custom commands.
        /// </summary>
        protected override void OnStart(string[] args)
        {
        }

        protected override void OnStop()
        {
            Controller.AddToLog("SERVICE STOP.");
        }

        protected override void OnShutdown()
        {
            Controller.AddToLog("SERVICE: SHUTDOWN");
            base.OnShutdown();
        }

        protected override void OnCustomCommand(int command)
        {
            Controller.AddToLog("Service Received Command: " + ((CustomCommandEnum)command).ToString());
            base.OnCustomCommand(command);
            Controller.AddToLog("Processing custom command: " + ((CustomCommandEnum)command).ToString() + " on " + Environment.MachineName);
            // When the lock is not free within _timeout, the command is ignored.
            if (Monitor.TryEnter(_lockObject, _timeout))
            {
                try
                {
                    switch (command)
                    {
                        case (int)CustomCommandEnum.ClarityTaskServer:
                            _settings.CommandFromTaskTray = CustomCommandEnum.ClarityTaskServer;
                            // The elapsed handler is passed in, so the run's shutdown timer stops
                            // this service.
                            _updaterServiceController = new RunUpdateController(_settings, new ServiceLogger(), _shutdownTimer_Elapsed, this.ServiceName);
                            // Runs on the service's command thread, holding the lock until the
                            // whole update finishes.
                            _updaterServiceController.DoUpdate();
                            break;
                        case (int)CustomCommandEnum.ClarityHost:
                            _settings.CommandFromTaskTray = CustomCommandEnum.ClarityHost;
                            _updaterServiceController = new RunUpdateController(_settings, new ServiceLogger(), _shutdownTimer_Elapsed, this.ServiceName);
                            _updaterServiceController.DoUpdate();
                            break;
                    }
                }
                finally
                {
                    Monitor.Exit(_lockObject);
                }
            }
            Controller.AddToLog("Processed custom command: " + ((CustomCommandEnum)command).ToString());
        }

        private void _shutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Controller.AddToLog("Shutting down service");
            // Called from a timer thread; the timer keeps firing until the process ends, since
            // nothing here stops it.
            this.Stop();
        }
    }
}
