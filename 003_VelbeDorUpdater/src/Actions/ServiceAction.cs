/*
 * Starts or stops a Windows service by name as a step of the update. CreateFromXML parses its
 * attributes ignoring case and fills in defaults. TestReady filters by Run against service mode,
 * then looks the service up; the first time it reads the status, it stores it in
 * _statusOnStartOfRun. Execute uses that stored status to skip an After-timed start of a service
 * that was stopped when first seen. It then starts or stops the service and waits up to
 * WaitForServiceTime. Start or stop failures return false only for vital actions.
 */
using VelbeDor.Updater.Utils;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceProcess;

namespace VelbeDor.Updater.Actions
{
    internal class ServiceAction : UpdateAction
    {
        internal enum ServiceTimingEnum { Before, After}
        internal enum ServiceActionEnum { Start, Stop }
        internal enum ServiceRunEnum { Standalone, Service, All }

        internal ServiceTimingEnum Timing { get; set; }
        internal ServiceActionEnum ServiceActionType { get; set; }
        internal string ServiceName { get; set; }
        internal ServiceRunEnum Run { get; set; }
        internal bool RecordOutput { get; set; }
        /// <summary>
        /// When true, a service found stopped at the readiness check stays stopped after the
        /// update.
        /// </summary>
        internal bool RespectState { get; set; }
        /// <summary>
        /// How long Execute waits for the target status: 30 seconds unless WaitFor gives another
        /// number of seconds.
        /// </summary>
        internal TimeSpan WaitForServiceTime { get; set; }

        /// <summary>
        /// Together these record the status seen by this object's first readiness check. Until then
        /// Running is assumed, which never triggers the RespectState skip.
        /// </summary>
        private bool _initialStatusKnown = false;
        ServiceControllerStatus _statusOnStartOfRun = ServiceControllerStatus.Running;
        private ServiceAction() : base()
        {
            this.IsVital = true;
            this.RespectState = true;
            this.Run = ServiceRunEnum.All;
            this.WaitForServiceTime = TimeSpan.FromSeconds(30);

            this.IsExecuted = false;
        }

        internal static ServiceAction CreateFromXML(XElement elem)
        {
            string sName = elem.Attribute("name").Value;

            ServiceTimingEnum sTmg = ServiceTimingEnum.After;
            string sVal = elem.Attribute("timing").Value;
            // ignoreCase is true, so after or AFTER is accepted.
            if (!Enum.TryParse(sVal, true, out sTmg))
            {
                throw new ArgumentException("The Manifest Service Action Timing: " + sVal + " is unexpected!");
            }

            ServiceActionEnum sAction = ServiceActionEnum.Stop;
            sVal = elem.Attribute("action").Value;
            if (!Enum.TryParse(sVal, true, out sAction))
            {
                throw new ArgumentException("The manifest service action: " + sVal + " for service " + sName+ " is unexpected.");
            }

            ServiceRunEnum sRun = ServiceRunEnum.All;
            sVal = XmlUtils.GetAttributeValue(elem, "run", ServiceRunEnum.All.ToString());
            if (!Enum.TryParse(sVal, true, out sRun))
            {
                throw new ArgumentException("The Manifest service Action Run: " + sVal + " is unexpected!");
            }
            bool isVital = true;
            XAttribute vitalAttrib = elem.Attributes().FirstOrDefault(a => a.Name == "IsVital");
            if (vitalAttrib != null)
            {
                // Same parsing as in FileAction: true or false in any case is accepted, and other
                // text throws.
                isVital = bool.Parse(vitalAttrib.Value) || vitalAttrib.Value.ToUpperInvariant() == "TRUE";
            }
            bool respectState = true;
            XAttribute respectStateAttrib = elem.Attributes().FirstOrDefault(a => a.Name == "RespectState");
            if (respectStateAttrib != null)
            {
                respectState = bool.Parse(respectStateAttrib.Value) || respectStateAttrib.Value.ToUpperInvariant() == "TRUE";
            }
            XAttribute waitFor = elem.Attributes().FirstOrDefault(a => a.Name == "WaitFor");
            int waitForVal = 30;
            if (waitFor != null)
            {
                // A non-numeric WaitFor falls back to 30: 45 gives 45 seconds, while abc gives 30.
                if (!Int32.TryParse(waitFor.Value, out waitForVal))
                {
                    waitForVal = 30;
                }
            }

            // The initializer runs after the constructor, so these values replace its defaults.
            return new ServiceAction()
            {
                ServiceName = sName,
                Timing = sTmg,
                ServiceActionType = sAction,
                Run = sRun,
                RecordOutput = XmlUtils.GetAttributeValue(elem, "recordOutput", false),
                IsVital = isVital,
                RespectState = respectState,
                WaitForServiceTime = TimeSpan.FromSeconds(waitForVal),
            };

        }

        public override string ToString()
        {
            return Timing.ToString() + ": " + ServiceName + ": " + ServiceActionType.ToString();
        }

        internal void Validate(Manifest mf)
        {

        }

        internal override bool TestReady()
        {
            this.ShouldExecute = true;
            // Filtering matches ScriptAction, but a missing run attribute defaults to All here.
            if (Run != ServiceRunEnum.All)
            {
                if (!Controller.Service && Run != ServiceRunEnum.Standalone)
                {
                    this.ShouldExecute = false;
                }
                else if (Controller.Service && Run == ServiceRunEnum.Standalone)
                {
                    this.ShouldExecute = false;
                }
            }
            if (this.ShouldExecute)
            {
                // Its return value is not used; the method changes ShouldExecute directly.
                this.serviceIsAvailable();
            }

            return this.ShouldExecute;
        }

        /// <summary>
        /// The service must be listed under exactly this name, case included. A missing vital
        /// service is skipped quietly. For a missing non-vital one, the Status read below throws,
        /// and the catch also clears ShouldExecute.
        /// </summary>
        private bool serviceIsAvailable()
        {
            ServiceController[] allServices = ServiceController.GetServices();
            ServiceController scSvc = allServices.FirstOrDefault(s => s.ServiceName == ServiceName);
            if (scSvc == null && IsVital)
            {
                ShouldExecute = false;
                return false;
            }
            // The status is read through a new controller created from the name.
            scSvc = new ServiceController() { ServiceName = this.ServiceName };

            try
            {
                // Only the first readiness check stores the status, so later checks on the same
                // object cannot overwrite it.
                if (!_initialStatusKnown)
                {
                    _statusOnStartOfRun = scSvc.Status;
                    _initialStatusKnown = true;
                }
                if (this.ServiceActionType == ServiceActionEnum.Start)
                {
                    if (scSvc.Status != ServiceControllerStatus.StartPending &&
                        scSvc.Status != ServiceControllerStatus.Running)
                    {
                        this.ShouldExecute = true;
                    }
                }
                if (this.ServiceActionType == ServiceActionEnum.Stop)
                {
                    if (scSvc.Status != ServiceControllerStatus.Stopped)
                    {
                        this.ShouldExecute = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged to file. A vital action keeps ShouldExecute, so the error surfaces again
                // in Execute.
                Controller.AddToLog("The " + ServiceName + " service has errors. Details: " + ex.Message, true);
                if (!IsVital)
                {
                    this.ShouldExecute = false;
                }
            }
            return ShouldExecute;
        }

        internal override bool Execute()
        {
            DateTime startTime = DateTime.Now;
            bool success = true;
            ServiceController scSvc = new ServiceController() { ServiceName = this.ServiceName };
            try
            {
                // A failing status read marks the result false but does not stop the steps below.
                Controller.AddToLog("The " + ServiceName + " service status is: " + scSvc.Status.ToString()
                    + " will wait for " + WaitForServiceTime.ToString(), true);
            }
            catch (Exception ex)
            {
                Controller.AddToLog("ERROR working with service " + ServiceName + " Exception: " + ex.GetType().Name + ": " + ex.Message, true);
                success = false;
            }
            // Example: a service first seen as Stopped, with an After Start action and
            // RespectState true, is left stopped and reported as success.
            if (Timing == ServiceTimingEnum.After && RespectState && ServiceActionType == ServiceActionEnum.Start && this._statusOnStartOfRun == ServiceControllerStatus.Stopped)
            {
                Controller.AddToLog("Respecting original stopped state of service " + ServiceName + ". Skipping start.", true);
                return true;
            }
            try
            {
                if (this.ServiceActionType == ServiceActionEnum.Start)
                {
                    // Only a Stopped service is started; Paused or pending states are left alone
                    // and count as success.
                    if (scSvc.Status == ServiceControllerStatus.Stopped)
                    {
                        Controller.AddToLog("Starting Service: " + ServiceName, true);
                        scSvc.Start();
                        // WaitForStatus throws once the wait runs out, and the catch turns that
                        // into a failure.
                        scSvc.WaitForStatus(ServiceControllerStatus.Running, WaitForServiceTime);
                    }
                }
            }
            catch (Exception startEx)
            {
                TimeSpan elapsed = DateTime.Now - startTime;
                Controller.AddToLog(String.Format("Error Starting Service: {0} after {1}. Details: {2}", ServiceName, elapsed, startEx.Message), true);
                // Vital actions report false and non-vital ones true, so only vital failures
                // count.
                return !this.IsVital;
            }
            try
            {
                if (this.ServiceActionType == ServiceActionEnum.Stop)
                {
                    // Any status other than Stopped, including StopPending, triggers a Stop call.
                    if (scSvc.Status != ServiceControllerStatus.Stopped)
                    {
                        Controller.AddToLog("Stopping Service: " + ServiceName, true);
                        scSvc.Stop();
                        scSvc.WaitForStatus(ServiceControllerStatus.Stopped, WaitForServiceTime);
                    }
                }
            }
            catch (Exception stopEx)
            {
                TimeSpan elapsed = DateTime.Now - startTime;
                Controller.AddToLog(String.Format("Error Stopping Service: {0} after waiting {1}. Details: {2}", ServiceName, elapsed, stopEx.Message), true);
                return !this.IsVital;
            }
            // Returns false only when the first status read failed and neither later step threw.
            return success;
        }
    }
}
