using System;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace VelbeDor.Updater.Check
{
    /// <summary>
    /// &lt;runningProcess name="a|b"/&gt;: the update may not start while one of these processes runs.
    /// Names are given without extension, as Process.GetProcessesByName expects them.
    /// </summary>
    internal class RunningProcess
    {
        internal string[] Names { get; set; }

        internal static RunningProcess CreateFromXML(XElement elem)
        {
            XAttribute name = elem.Attribute("name");
            return new RunningProcess()
            {
                Names = (name == null ? string.Empty : name.Value).Split('|').Select(n => n.Trim()).Where(n => n.Length > 0).ToArray()
            };
        }

        internal void Validate(Manifest mf)
        {
            if (Names.Length == 0)
            {
                throw new ArgumentException("A runningProcess check in the manifest names no process.");
            }
        }

        /// <summary>
        /// Throws while one of the processes runs, so the update stops before any change.
        /// </summary>
        internal bool TestReady()
        {
            foreach (string name in Names)
            {
                if (Process.GetProcessesByName(name).Length > 0)
                {
                    throw new InvalidOperationException("The process " + name + " is running. Close it and run the update again.");
                }
            }
            return true;
        }
    }
}
