/*
 * Builds an error report from an exception and an assembly, then sends it to the error-reporting
 * SOAP service. The constructor copies the static application name, version and default CAD info
 * into the report, together with exception details, up to two inner exceptions, OS, process
 * bitness, user, machine and the assembly's references. Callers can fill in the customer fields
 * before calling Submit. If the service call fails, Submit writes the report to the temp folder as
 * XML instead, and GetContents returns the same XML as a string.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using Sytatra.Services.CustomerErrorReporting;

namespace Sytatra.Services {
    public class CustomerErrorReport {

        /// <summary>
        /// Shared by all reports; a change affects only reports constructed afterwards, because the
        /// constructor copies these values.
        /// </summary>
        static string _ApplicationName = "Application";
        static string _ApplicationVersion = "1.0";
        static string _CADInfo = String.Empty;
        ErrorData _data = new ErrorData();

        public static string ApplicationName { get { return _ApplicationName; } set { _ApplicationName = value; } }
        public static string ApplicationVersion { get { return _ApplicationVersion; } set { _ApplicationVersion = value; } }
        public static string DefaultCADInfo { get { return _CADInfo; } set { _CADInfo = value; } }

        public string CustomerName { get { return _data.CustomerName; } set { _data.CustomerName = value; } }
        public string CustomerEmail { get { return _data.CustomerEmail; } set { _data.CustomerEmail = value; } }
        public string CustomerComments { get { return _data.CustomerComments; } set { _data.CustomerComments = value; } }
        public string AdditionalInfo { get { return _data.AdditionalInfo; } set { _data.AdditionalInfo = value; } }
        /// <summary>
        /// Starts as DefaultCADInfo and can be overridden for this report alone.
        /// </summary>
        public string CADInfo { get { return _data.CADInfo; } set { _data.CADInfo = value; } }

        /// <summary>
        /// ex must have been thrown so that TargetSite is set, and neither argument may be null,
        /// since both are dereferenced.
        /// </summary>
        public CustomerErrorReport(Exception ex, Assembly asm) { createDataFromException(ex, asm); }

        /// <summary> Submit an error by attempting to call the ReportError on the web service.  If it fails for 
        /// some reason, return false. </summary>
        public bool Submit() {
            try {
                // A fresh proxy takes its URL from settings, and the string the service returns is
                // ignored.
                CustomerErrorReporting.CustomerErrorReporting svc = new Sytatra.Services.CustomerErrorReporting.CustomerErrorReporting();
                svc.ReportError(_data);
                return true;
            }
            catch {
                // Any failure, such as a bad URL or a network error, keeps the report on disk
                // instead and returns false.
                serialize();
            }
            return false;
        }

        /// <summary>
        /// StringWriter reports UTF-16, so this XML declares utf-16, unlike the file written by
        /// serialize.
        /// </summary>
        public string GetContents() {
            XmlSerializer xmlOut = new XmlSerializer(typeof(ErrorData));
            StringWriter sw = new StringWriter();
            xmlOut.Serialize(sw, _data);
            string contents = sw.ToString();
            sw.Close();
            return contents;
        }
        void createDataFromException(Exception ex, Assembly asm) {
            _data.ApplicationName = _ApplicationName;
            _data.ApplicationVersion = _ApplicationVersion;
            _data.CADInfo = _CADInfo;
            _data.ExceptionType = ex.GetType().ToString();
            _data.ExceptionTarget = ex.TargetSite.ToString();
            _data.ExceptionMessage = ex.Message;
            _data.ExceptionStackTrace = ex.StackTrace;
            // Only two levels are recorded: "Inner 1: Type: message" and, on a new line, "Inner 2:
            // Type: message".
            if (ex.InnerException != null) {
                _data.ExceptionInnerInfo = "Inner 1: " + ex.InnerException.GetType().Name +
                    ": " + ex.InnerException.Message;
                if (ex.InnerException.InnerException != null) {
                    _data.ExceptionInnerInfo += System.Environment.NewLine +
                        "Inner 2: " + ex.InnerException.InnerException.GetType().Name +
                        ": " + ex.InnerException.InnerException.Message;

                }
            }
            _data.EnvironmentOS = System.Environment.OSVersion.ToString();
            _data.EnvironmentInfo = buildEnvironmentInfo();
            _data.AssemblyName = asm.FullName;
            _data.AssemblyDebugInfo = buildAssemblyInfo(asm);
        }
        string buildEnvironmentInfo() {
            // IntPtr.Size is 8 in a 64-bit process, so this gives the process's bitness, not the
            // operating system's.
            string info = "bits: " + (System.IntPtr.Size == 8 ? "64" : "32") + System.Environment.NewLine;
            info += "user: " + System.Environment.UserName + System.Environment.NewLine;
            info += "machine: " + System.Environment.MachineName + System.Environment.NewLine;
            return info;
        }
        /// <summary>
        /// One line per referenced assembly, written as a space, the name, then "v" and the
        /// version; "(none)" appears only for a null array.
        /// </summary>
        string buildAssemblyInfo(Assembly asm) {
            AssemblyName[] names = asm.GetReferencedAssemblies();
            string info = "Referenced Assemblies: " + System.Environment.NewLine;
            if (names != null) {
                foreach (AssemblyName name in names) {
                    info += " " + name.Name + " v" + name.Version.ToString() + System.Environment.NewLine;
                }
            }
            else {
                info += "(none)";
            }
            return info;
        }
        void serialize() {
            XmlSerializer xmlOut = new XmlSerializer(typeof(ErrorData));
            // The application name and the tick count are joined with no separator, so the default
            // name gives "Application" followed by digits and ".LOG".
            string filename = Path.Combine(Path.GetTempPath(), _ApplicationName + DateTime.Now.Ticks.ToString() + ".LOG");
            StreamWriter writer = new StreamWriter(filename);
            xmlOut.Serialize(writer, _data);
            writer.Close();
        }
    }
}
