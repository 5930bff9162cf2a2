/*
 * Runs a program listed in an update manifest. CreateFromXML reads its path and arguments,
 * Validate resolves the path against the manifest location and stores FullPath, and Execute starts
 * the program and waits for it to exit. Validate must run before Execute, since FullPath is set
 * nowhere else.
 */
using VelbeDor.Updater.Utils;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace VelbeDor.Updater.Actions
{
    /// <summary>
    /// &lt;executable path=".." arguments=".."/&gt;: a program in the package, run from the package
    /// folder after the files are in place. It succeeds when it exits with code 0.
    /// </summary>
    internal class ExecutableAction : UpdateAction
    {
        internal string SourcePath { get; set; }
        internal string Arguments { get; set; }
        internal string FullPath { get; private set; }

        private ExecutableAction() : base()
        {
            IsExecuted = false;
        }

        internal static ExecutableAction CreateFromXML(XElement elem)
        {
            // A missing path attribute makes Attribute return null, so reading Value throws
            // NullReferenceException.
            return new ExecutableAction()
            {
                SourcePath = elem.Attribute("path").Value,
                Arguments = XmlUtils.GetAttributeValue(elem, "arguments", string.Empty)
            };
        }

        public override string ToString()
        {
            return "Executable: " + SourcePath + " " + Arguments;
        }

        internal void Validate(Manifest mf)
        {
            // Backslashes are trimmed from both ends of the manifest location before combining,
            // and tokens are replaced afterwards, so tokens may appear in either part.
            string testPath = System.IO.Path.Combine(mf.Location.Trim(new char[] { '\\' }), this.SourcePath);
            testPath = UpdateAction.replaceTokens(testPath);
            if (!File.Exists(testPath))
            {
                throw new FileNotFoundException("The executable action file: " + SourcePath + " was not found!");
            }
            FullPath = testPath;
        }

        internal override bool TestReady()
        {
            ShouldExecute = true;
            return ShouldExecute;
        }

        internal override bool Execute()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FullPath, replaceTokens(Arguments));
            // Without the shell, FullPath must be a file the system can start directly.
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = _TempFolder;
            Controller.AddToLog("  Running " + this + " in " + startInfo.WorkingDirectory);
            using (Process p = Process.Start(startInfo))
            {
                p.WaitForExit();
                Controller.AddToLog("  Exit code: " + p.ExitCode);
                // Set whatever the exit code; only the return value reports failure.
                IsExecuted = true;
                return p.ExitCode == 0;
            }
        }
    }
}
