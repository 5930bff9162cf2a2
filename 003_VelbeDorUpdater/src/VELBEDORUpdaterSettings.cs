/*
 * Holds the options for one updater run. Properties are publicly readable but can only be set
 * inside this assembly. The parameterless constructor describes an interactive update: double
 * check on, no auto close, shutdown timer on, task-tray command Unknown. The other constructor
 * applies the same defaults but records the command it was given and marks the run as a service
 * run.
 */
using System;

namespace VelbeDor.Updater
{
    public class VELBEDORUpdaterSettings
    {
        /// <summary>
        /// The enum is int-backed with no explicit values, so the members are numbered 0 through 4
        /// in declaration order, starting with Update.
        /// </summary>
        public enum eUpdateAction : int
        {
            Update,
            UpdateWithCheck,
            SelfUpdate,
            Validate,
            ReHash
        }

        public VELBEDORUpdaterSettings()
        {
            Action = eUpdateAction.Update;
            DoubleCheckUpdate = true;
            AutoClose = false;
            AutoCloseOnOk = false;
            Service = false;
            NeedsShutdownTimer = true;
            CommandFromTaskTray = UpdaterService.CustomCommandEnum.Unknown;
        }

        /// <summary>
        /// Used for service runs: Service ends up true, and the supplied command replaces the
        /// Unknown default.
        /// </summary>
        public VELBEDORUpdaterSettings(UpdaterService.CustomCommandEnum cmd)
        {
            Action = eUpdateAction.Update;
            DoubleCheckUpdate = true;
            AutoClose = false;
            AutoCloseOnOk = false;
            Service = false;
            NeedsShutdownTimer = true;
            CommandFromTaskTray = cmd;
            Service = true;
        }

        public eUpdateAction Action
        {
            get;
            internal set;
        }

        public bool DoubleCheckUpdate
        {
            get;
            internal set;
        }

        public bool AutoClose
        {
            get;
            internal set;
        }

        public bool AutoCloseOnOk
        {
            get;
            internal set;
        }
        public bool NeedsShutdownTimer
        {
            get;
            internal set;
        }

        public UpdaterService.CustomCommandEnum CommandFromTaskTray
        {
            get;
            internal set;
        }
        public bool Service
        {
            get;
            internal set;
        }

    }
}
