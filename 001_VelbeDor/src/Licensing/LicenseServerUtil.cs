using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace VelbeDor.Licensing
{
    /// <summary>
    /// Helper utilities for starting, stopping, and controlling the license service
    /// </summary>
    public static class LicenseServerUtil
    {

        /// <summary>
        /// Check whether the given license service is installed as a service
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool DoesLicenseServiceExist(string name)
        {
            var _services = ServiceController.GetServices();
            return _services.Any(s => string.Equals(s.ServiceName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Start a license service with a given timeout.  If the service
        /// is unable to start within the timeout, then throw.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="timeOutMilliseconds"></param>
        public static void StartService(string name, int timeOutMilliseconds)
        {
            var _service = new ServiceController(name);
            _service.Start();
            // Throws System.ServiceProcess.TimeoutException if the state is not reached in time,
            // with the start request already sent.
            var _timeout = new TimeSpan(0, 0, 0, 0, timeOutMilliseconds);
            _service.WaitForStatus(ServiceControllerStatus.Running, _timeout);
        }

        /// <summary>
        /// Stop a license service with a given timeout.  If the service
        /// is unable to stop within the timeout, then throw.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="timeOutMilliseconds"></param>
        public static void StopService(string name, int timeOutMilliseconds)
        {
            var _service = new ServiceController(name);
            _service.Stop();
            var _timeout = new TimeSpan(0, 0, 0, 0, timeOutMilliseconds);
            _service.WaitForStatus(ServiceControllerStatus.Stopped, _timeout);
        }

        public static string GetServiceStatus(string name)
        {
            var _controller = new ServiceController(name);
            return _controller.Status.ToString();    
        }



        /// <summary>
        /// Get the logging file from the service's command line (if it exists).
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetLogFile(string name)          
        {
            // The service's command line is read from its ImagePath value under the services
            // registry key.
            var _serviceEntry = @"SYSTEM\CurrentControlSet\services\" + name;
            var _key = Registry.LocalMachine.OpenSubKey(_serviceEntry);
            if (_key != null)
            {
                var _val = _key.GetValue("ImagePath");
                if (_val != null)
                {
                    //split this line into items appropriately
                    var _split = Regex.Matches(_val.ToString(), @"(?<match>[^\s""]+)|(?<match>""[^""]*"")").Cast<Match>()
                        .Select(m => m.Groups["match"].Value)
                        .ToList();

                    for (int i = 0; i < _split.Count; i++)
                    {
                        _split[i] = _split[i].Replace("\"", "");
                    }

                    // The match is exact and case-sensitive; a "-dlog" as the final token makes
                    // the index step past the end and throw.
                    var _pos = _split.IndexOf("-dlog");
                    if (_pos >= 0)
                    {
                        return _split[_pos + 1];
                    }
                }
            }
            return string.Empty;            
        }

        /// <summary>
        /// Factory method for getting a license file from a license file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static LicenseFile GetLicenseFile(string filename)
        {
            return new LicenseFile(filename);
        }

        /// <summary>
        /// Get a list of all processes corresponding to RLM
        /// </summary>
        /// <returns>List of processes corresponding to RLM.exe</returns>
        public static List<Process> GetAllLMProcesses()
        {
            var prcs = Process.GetProcesses();
            var lmProcs = new List<Process>();

            foreach (var prc in prcs)
            {
                if (prc.ProcessName.ToUpper() == "RLM")
                {
                    lmProcs.Add(prc);
                }
            }
            if (lmProcs.Count == 0)
            {
                // Returns null instead of an empty list when no RLM process runs, so callers must
                // check for null.
                return null;
            }

            return lmProcs;

        }

        private static bool is64BitMode()
        {
            return IntPtr.Size == 8;
        }


    }
}
