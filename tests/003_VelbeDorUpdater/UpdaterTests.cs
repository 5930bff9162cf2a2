/*
 * Drives the VelbeDor updater on temporary installed and release folders. Each test first
 * publishes a release XML and a zip package with publish, then runs the update through
 * RunUpdateController, Controller's manifest actions, the service's custom commands or the updater
 * executable under mono. It then checks the installed files, the log and the process exit code.
 * Controller keeps static settings, so the constructor resets them for every test, and Dispose
 * sets the exit code back to 0. RecordingLogger gathers the messages sent to the logger so tests
 * can search them together with Controller.GetLog.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using VelbeDor.Updater;
using VelbeDor.Updater.Actions;
using Xunit;

namespace Tests.Updater
{
    /// <summary>
    /// One class, so that these tests, which share Controller's static state, never run at once.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A unique root per test instance, so tests never see each other's files.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "UpdTests" + Guid.NewGuid().ToString("N"));
        readonly RecordingLogger _log = new RecordingLogger();
        string Installed { get { return Path.Combine(_root, "installed"); } }
        string Release { get { return Path.Combine(_root, "release"); } }

        public UpdaterTests()
        {
            Directory.CreateDirectory(Installed);
            Directory.CreateDirectory(Release);
            // Every static Controller setting that tests rely on is given a known value here,
            // because tests change ForceUpdateMode, ReportBack, OriginalArgs and Location.
            Controller.Initialize(null);
            Controller.AppName = "TestApp";
            Controller.Location = Release;
            // Built by the SDK with file version 1.0.0.0.
            Controller.KeyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sytatra.Services.dll");
            Controller.OriginalArgs = new string[0];
            Controller.ForceUpdateMode = false;
            Controller.ShouldWaitForParent = false;
            Controller.ReportBack = false;
            Controller.Service = false;
        }

        public void Dispose()
        {
            // A failed update sets the process's exit code; the test host's must stay 0.
            Environment.ExitCode = 0;
        }

        class RecordingLogger : ILogger
        {
            public readonly StringBuilder Text = new StringBuilder();
            /// <summary>
            /// Every message becomes one line of Text, whether or not it is meant for the log file.
            /// </summary>
            public void AddToLog(string msg, bool toFile = false) { Text.AppendLine(msg); }
            public void ShowStatus(string msg) { Text.AppendLine(msg); }
        }

        string installed(string name)
        {
            return Path.Combine(Installed, name);
        }

        /// <summary>
        /// Publishes TestApp.xml and App.zip (Manifest.xml and files given as name=content, or
        /// name=@path for a file on disk). {I} in the manifest stands for the installed folder.
        /// </summary>
        void publish(string manifest, string version = "2.0.0.0", string hash = "", params string[] files)
        {
            string zip = Path.Combine(Release, "App.zip");
            File.Delete(zip);
            using (var z = new ZipFile())
            {
                z.AddEntry("Manifest.xml", "<update>" + manifest.Replace("{I}", Installed) + "</update>");
                foreach (string f in files)
                {
                    // Splits at the first '=', so an entry such as f1= adds an empty file, and
                    // content may itself contain '='.
                    string name = f.Substring(0, f.IndexOf('=')), content = f.Substring(f.IndexOf('=') + 1);
                    z.AddEntry(name, content.StartsWith("@") ? File.ReadAllBytes(content.Substring(1)) : Encoding.UTF8.GetBytes(content));
                }
                z.Save(zip);
            }
            var release = new XElement("release", new XAttribute("version", version), new XAttribute("package", "App.zip"));
            // An empty hash stores the real hash from Controller.CalculateHash, null stores no
            // hash attribute, and any other value, such as 0 or 0000, is stored as a wrong hash.
            if (hash != null)
            {
                release.SetAttributeValue("hash", hash == "" ? Controller.CalculateHash(zip) : hash);
            }
            release.Save(Path.Combine(Release, "TestApp.xml"));
        }

        void doUpdate(VELBEDORUpdaterSettings.eUpdateAction action = VELBEDORUpdaterSettings.eUpdateAction.Update)
        {
            var settings = new VELBEDORUpdaterSettings() { Action = action };
            // DoUpdate finishes before returning, so the files and the log can be checked right
            // after.
            new RunUpdateController(settings, _log, null).DoUpdate();
        }

        [Fact]
        public void Update_ReplacesAddsAndDeletes_RunsExecutableAndMessage()
        {
            File.WriteAllText(installed("readme.txt"), "old");
            File.WriteAllText(installed("old.txt"), "old");
            // Replaces one file, adds one from a differently named source into a new subfolder,
            // deletes one, then runs an executable and shows a message.
            publish("<file path='{I}/readme.txt' action='AddUpdate'/><file path='{I}/sub/new.txt' source='new.txt' action='AddUpdateIfNotExist'/>"
                + "<file path='{I}/old.txt' action='DeleteIfExist'/><executable path='stub.exe'/><showMessage text='Thanks for updating'/>",
                "2.0.0.0", "", "readme.txt=new", "new.txt=added", "stub.exe=@" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceStub.exe"));
            doUpdate();
            Assert.Equal(0, Environment.ExitCode);
            Assert.Equal("new", File.ReadAllText(installed("readme.txt")));
            Assert.Equal("added", File.ReadAllText(installed("sub/new.txt")));
            Assert.False(File.Exists(installed("old.txt")));
            string log = _log.Text.ToString() + Controller.GetLog();
            // The executable from the package is the stub server started without arguments, and
            // the log records its exit code.
            Assert.Contains("Exit code: 2", log);
            Assert.Contains("Thanks for updating", log);
            Assert.Contains("Update Completed for TestApp", log);
        }

        [Fact]
        public void Update_NotNeededForTheInstalledVersion_UnlessForced()
        {
            File.WriteAllText(installed("readme.txt"), "old");
            publish("<file path='{I}/readme.txt' action='AddUpdate'/>", "1.0.0.0", "", "readme.txt=new");
            doUpdate();
            Assert.Equal("old", File.ReadAllText(installed("readme.txt")));
            Assert.Contains("Update not needed", _log.Text.ToString());
            // ForceUpdateMode makes the same release install anyway.
            Controller.ForceUpdateMode = true;
            doUpdate();
            Assert.Equal("new", File.ReadAllText(installed("readme.txt")));
        }

        [Fact]
        public void Validate_ChecksThePackage_ThenRehashes_AndRehashWritesSha256()
        {
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "", "a.txt=a");
            // Validate checks the package against its hash without installing anything.
            doUpdate(VELBEDORUpdaterSettings.eUpdateAction.Validate);
            Assert.Contains("Validation Completed!", _log.Text.ToString() + Controller.GetLog());

            // The stored hash 0 is wrong; ReHash is expected to replace it rather than reject the
            // package, and it installs nothing.
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "0", "a.txt=b");
            doUpdate(VELBEDORUpdaterSettings.eUpdateAction.ReHash);
            string expected;
            using (var sha = SHA256.Create())
            {
                // Upper-case hex, two digits per byte and no separators, the form the updater is
                // expected to write.
                expected = string.Concat(sha.ComputeHash(File.ReadAllBytes(Path.Combine(Release, "App.zip"))).Select(b => b.ToString("X2")));
            }
            Assert.Equal(expected, (string)XDocument.Load(Path.Combine(Release, "TestApp.xml")).Root.Attribute("hash"));
            Assert.False(File.Exists(installed("a.txt")));
        }

        [Theory]
        [InlineData("0000", "does not match")]
        [InlineData(null, "has no hash")]
        public void Update_RefusesAWrongOrMissingHash_AndChangesNothing(string hash, string message)
        {
            File.WriteAllText(installed("a.txt"), "old");
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", hash, "a.txt=new");
            doUpdate();
            Assert.Equal(3, Environment.ExitCode);
            Assert.Equal("old", File.ReadAllText(installed("a.txt")));
            Assert.Contains("SecurityException", _log.Text.ToString());
            Assert.Contains(message, _log.Text.ToString());
        }

        [Fact]
        public void Update_VitalFileFailingPartWay_RollsBackReplacedAndAddedFiles()
        {
            // The content is this test's unique root path, so its backup can be told apart from
            // other runs' backup folders in the temp folder.
            File.WriteAllText(installed("a.txt"), _root);
            // A file named blocker stands where the third action needs a folder, so that action
            // fails after a.txt has been replaced and b.txt added.
            File.WriteAllText(installed("blocker"), "a file where a folder is needed");
            publish("<file path='{I}/a.txt' action='AddUpdate'/><file path='{I}/b.txt' action='AddUpdate'/><file path='{I}/blocker/c.txt' action='AddUpdate'/>",
                "2.0.0.0", "", "a.txt=new", "b.txt=new", "c.txt=new");
            doUpdate();
            Assert.Equal(3, Environment.ExitCode);
            // The rollback restores the replaced file and removes the added one.
            Assert.Equal(_root, File.ReadAllText(installed("a.txt")));
            Assert.False(File.Exists(installed("b.txt")));
            // The backup lies in the run's backup folder in the temp folder.
            Assert.Contains(Directory.GetDirectories(Path.GetTempPath(), "TestAppBackup*"),
                d => File.Exists(Path.Combine(d, "a.txt")) && File.ReadAllText(Path.Combine(d, "a.txt")) == _root);
        }

        [Fact]
        public void Update_StopsBeforeAnyChange_WhileAListedProcessRuns()
        {
            File.WriteAllText(installed("a.txt"), "old");
            string running = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // Names are separated by '|'; one is absent and the other is the test process itself,
            // which is certainly running, and that one is enough to stop the update.
            publish("<file path='{I}/a.txt' action='AddUpdate'/><runningProcess name='no_such_process|" + running + "'/>", "2.0.0.0", "", "a.txt=new");
            doUpdate();
            Assert.Equal("old", File.ReadAllText(installed("a.txt")));
            Assert.Contains("The process " + running + " is running", _log.Text.ToString());
        }

        [Fact]
        public void Conditions_FileDirectoryRegistryAndProcess_SelectTheActions()
        {
            File.WriteAllText(installed("here.txt"), "x");
            string process = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // A unique key under HKCU; it is deleted right after GetUpdate, which has already
            // evaluated the conditions.
            string key = @"Software\VelbeDorUpdaterTests" + Guid.NewGuid().ToString("N");
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key).SetValue("Installed", "1");
            // Wraps one file action in a condition element.
            Func<string, string, string> when = (condition, file) => "<condition " + condition + "><file path='{I}/" + file + "' action='AddUpdate'/></condition>";
            publish(when("type='file' action='exists' key='" + installed("here.txt") + "'", "f1")
                + when("type='file' action='notexists' key='" + installed("here.txt") + "'", "f2")
                + when("type='directory' action='exists' key='" + Installed + "'", "d1")
                + when("type='directory' action='notexists' key='" + Installed + "'", "d2")
                + when("type='registry' action='exists' root='HKCU' key='" + key + "' value='Installed'", "r1")
                + when("type='registry' action='exists' root='HKCU' key='" + key + "' value='Missing'", "r2")
                + when("type='processanysession' action='exists' key='no_such_process|" + process + "'", "p1")
                + when("type='process' action='notexists' key='no_such_process'", "p2")
                + when("type='unknown'", "u1") + when("", "n1"),
                "2.0.0.0", "", "f1=", "f2=", "d1=", "d2=", "r1=", "r2=", "p1=", "p2=", "u1=", "n1=");
            // GetUpdate evaluates the conditions, and only actions whose condition holds stay in
            // Files: an unknown condition type drops its action, while an empty condition keeps
            // it.
            var man = Controller.GetUpdate("TestApp", Release);
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(key);
            Assert.Equal(new[] { "f1", "d1", "r1", "p1", "p2", "n1" }, man.Files.Select(f => Path.GetFileName(f.Path)));
        }

        [Fact]
        public void FileActionKinds_DecideWhetherToExecute()
        {
            File.WriteAllText(installed("same.txt"), "same");
            File.WriteAllText(installed("other.txt"), "before");
            File.WriteAllText(installed("exists.txt"), "x");
            File.WriteAllText(installed("newer.txt"), "x");
            File.WriteAllText(installed("delete.txt"), "x");
            publish("<file path='{I}/same.txt' action='UpdateIfDifferent'/><file path='{I}/other.txt' action='AddUpdateIfDifferent'/>"
                + "<file path='{I}/missing1.txt' action='UpdateIfDifferent'/><file path='{I}/exists.txt' action='AddUpdateIfNotExist'/>"
                + "<file path='{I}/missing2.txt' action='AddUpdateIfNotExist'/><file path='{I}/newer.txt' action='AddUpdateIfNewer'/>"
                + "<file path='{I}/delete.txt' action='DeleteIfExist'/><file path='{I}/gone.txt' action='DeleteIfExist'/>"
                + "<file path='{I}/optional.txt' action='UpdateIfNewer' IsVital='false'/>",
                "2.0.0.0", "", "same.txt=same", "other.txt=after", "missing1.txt=x", "exists.txt=x", "missing2.txt=x", "newer.txt=x", "optional.txt=x");
            // Puts the installed file a day ahead, so the package copy is not newer.
            File.SetLastWriteTimeUtc(installed("newer.txt"), DateTime.UtcNow.AddDays(1));
            var man = Controller.GetUpdate("TestApp", Release);
            man.Validate();
            // Validate and TestReady set ShouldExecute. Identical content, a missing target for
            // UpdateIfDifferent, an existing target for AddUpdateIfNotExist, a newer installed
            // file, a missing file to delete and a missing non-vital target are all skipped.
            man.TestReady();
            Assert.Equal(new[] { "other.txt", "missing2.txt", "delete.txt" }, man.Files.Where(f => f.ShouldExecute).Select(f => Path.GetFileName(f.Path)));

            publish("<file path='{I}/missing.txt' action='UpdateIfNewer'/>", "2.0.0.0", "", "missing.txt=x");
            man = Controller.GetUpdate("TestApp", Release);
            man.Validate();
            // A vital UpdateIfNewer whose target is missing makes TestReady throw instead of being
            // skipped.
            Assert.Throws<FileNotFoundException>(() => man.TestReady());
        }

        [Fact]
        public void FilePaths_RefuseTwoParentReferences_AndReplaceTokens()
        {
            Func<string, string> path = p => FileAction.CreateFromXML(XElement.Parse("<file path='" + p + "' action='AddUpdate'/>")).Path;
            // Two parent references in a path are refused, while one is kept as written.
            Assert.Throws<ArgumentException>(() => path("/opt/app/../../etc/x"));
            Assert.Equal("/opt/app/../x", path("/opt/app/../x"));
            // SetTempFolder sets the folder that [UPDATEFOLDER] expands to, and %NAME% expands to
            // the environment variable.
            UpdateAction.SetTempFolder("/tmp/pkg");
            Environment.SetEnvironmentVariable("UPDATER_TEST_DIR", "/srv/data");
            Assert.Equal("/tmp/pkg/a.txt", path("[UPDATEFOLDER]/a.txt"));
            Assert.Equal("/srv/data/b.txt", path("%UPDATER_TEST_DIR%/b.txt"));
            // Under Mono the Windows folder is "": an ordinary path is not taken for it.
            Assert.Equal("/opt/app/x", path("/opt/app/x"));
            // A package on a share keeps its leading backslashes.
            var shared = FileAction.CreateFromXML(XElement.Parse("<file path='/opt/app/a.txt' action='AddUpdate'/>"));
            // UpdateSourceLocation sets the folder that SourcePath is built from.
            shared.UpdateSourceLocation(@"\\server\share\pkg\");
            Assert.StartsWith(@"\\server\share\pkg", shared.SourcePath);
        }

        [Fact]
        public void Publish_ReportsSuccessAndFailure_ToTheStatusService()
        {
            // buildUrl takes a server name without a port (a ':' marks an IPv6 address), so over
            // plain HTTP the status service is on port 80.
            global::VelbeDor.Updater.Properties.Settings.Default["StatusServer"] = "127.0.0.1";
            global::VelbeDor.Updater.Properties.Settings.Default["StatusSecure"] = false;
            Controller.ReportBack = true;
            // The stub writes each status report it receives to updates.log in the root.
            using (new ServiceStub.ServiceStub(80, _root).Start())
            {
                // One successful update from an application, then one failed update from a
                // service.
                UpdateStatusController.Publish("TestApp", new Version(1, 0), new Version(2, 0), false, true, "log");
                UpdateStatusController.Publish("TestApp", new Version(1, 0), new Version(2, 0), true, false, "log");
            }
            // With the stub stopped, this report fails and is only logged, so updates.log keeps
            // its two lines.
            UpdateStatusController.Publish("TestApp", new Version(1, 0), new Version(2, 0), false, true, "log");
            string[] lines = File.ReadAllLines(Path.Combine(_root, "updates.log"));
            Assert.Equal(2, lines.Length);
            // Reports are semicolon-separated name=value fields, with the versions shown as given.
            Assert.Contains("appName=TestApp; machineName=" + Environment.MachineName + "; fromVersion=1.0; toVersion=2.0; success=true;", lines[0]);
            Assert.Contains("success=false; osInfo=", lines[1]);
            Assert.Contains("-Windows Service", lines[1]);
            Assert.Contains("Unable to report back", Controller.GetLog());
        }

        [Fact]
        public void SelfUpdateSteps_ReplaceTheTarget_ThenRestartItWithoutTheSelfUpdateArguments()
        {
            // current stands for the new updater and target for the installed one it replaces.
            string current = Path.Combine(_root, "new.exe"), target = Path.Combine(Installed, "VelbeDorUpdater.exe");
            // A program that ends at once when restarted: the stub server prints its usage.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceStub.exe"), current);
            File.WriteAllText(target, "old updater");
            // The restart is expected to drop -SELFUPDATE with its folder and -COMMAND with its
            // value, keep -MIN and add -WAIT.
            Controller.OriginalArgs = new[] { "-SELFUPDATE", Installed, "-COMMAND", "130", "-MIN" };
            var steps = new RunUpdateController(new VELBEDORUpdaterSettings() { NeedsShutdownTimer = false }, _log, null);
            // The pre step removes the old updater.
            Assert.True(steps.preSelfUpdate(current, target));
            Assert.False(File.Exists(target));
            Assert.True(steps.selfUpdate(current, target));
            // A second copy, once the target already holds the new file, is expected to return
            // false.
            Assert.False(steps.selfUpdate(current, target));
            Assert.Equal(File.ReadAllBytes(current), File.ReadAllBytes(target));
            // The post step restarts the target, and the log shows its arguments.
            Assert.True(steps.postSelfUpdate(current, target));
            Assert.Contains("Restarting " + target + " -MIN -WAIT", Controller.GetLog());

            // A copy that fails (here into a missing folder) is a failed update that restarts nothing.
            Controller.Location = Path.Combine(_root, "missing");
            // Run as a SelfUpdate action, the failed copy gives exit code 3.
            doUpdate(VELBEDORUpdaterSettings.eUpdateAction.SelfUpdate);
            Assert.Equal(3, Environment.ExitCode);
            Assert.DoesNotContain("Restarting " + Controller.Location, Controller.GetLog());
        }

        /// <summary>
        /// Installs the updater with a .config for TestApp at Release, runs it from folder with
        /// these arguments, and returns its exit code (-1 when it did not end within a minute).
        /// </summary>
        int runInstalledUpdater(string folder, string args)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, updater = installed("VelbeDorUpdater.exe");
            // The updater needs DotNetZip.dll beside it to open packages.
            File.Copy(Path.Combine(bin, "VelbeDorUpdater.exe"), updater, true);
            File.Copy(Path.Combine(bin, "DotNetZip.dll"), installed("DotNetZip.dll"), true);
            // The copied .config is given TestApp and the release folder, so the installed updater
            // reads this test's release.
            var config = XDocument.Load(Path.Combine(bin, "VelbeDorUpdater.exe.config"));
            foreach (var setting in config.Descendants("setting"))
            {
                string name = (string)setting.Attribute("name");
                if (name == "ApplicationName") { setting.Element("value").Value = "TestApp"; }
                if (name == "UpdateLocation") { setting.Element("value").Value = Release; }
            }
            config.Save(updater + ".config");
            // Runs the updater under mono from the given working folder.
            using (var run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + updater + "\" " + args) { UseShellExecute = false, WorkingDirectory = folder }))
            {
                // Waits 60000 ms; a run still going is killed and reported as -1.
                if (run.WaitForExit(60000)) { return run.ExitCode; }
                run.Kill();
                return -1;
            }
        }

        [Fact]
        public void UpdateHash_OfAnArchiveOutsideTheCurrentFolder_RehashesTheArchivesRelease()
        {
            // Publishes with the wrong hash 0; the updater is run from the root with the archive's
            // full path and must rewrite the release XML beside that archive.
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "0", "a.txt=a");
            string zip = Path.Combine(Release, "App.zip");
            Assert.Equal(0, runInstalledUpdater(_root, "\"" + zip + "\" -UPDATEHASH -AUTOCLOSE"));
            Assert.Equal(Controller.CalculateHash(zip), (string)XDocument.Load(Path.Combine(Release, "TestApp.xml")).Root.Attribute("hash"));
        }

        [Fact]
        public void Update_ScriptRecordingMuchErrorOutput_EndsAndTheUpdateGoesOn()
        {
            // A shell script (the zip would lose its run bit, so it lies outside the package).
            string script = Path.Combine(_root, "noisy.sh");
            // Writes 1500 lines of 71 bytes, about 106 KB, to the error stream, well beyond a
            // typical 64 KB pipe buffer, so the script can only finish if the updater keeps
            // reading what it records.
            File.WriteAllText(script, "#!/bin/sh\nyes 0123456789012345678901234567890123456789012345678901234567890123456789 | head -n 1500 >&2\necho done\n");
            // Without the run bit the script could not be started directly.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            File.WriteAllText(installed("a.txt"), "old");
            // The script runs before the file actions, with its output recorded.
            publish("<script script='" + script + "' timing='Before' RecordOutput='true'/><file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "", "a.txt=new");
            // Exit code 0, rather than the -1 of a run killed after a minute, shows the updater
            // ended.
            Assert.Equal(0, runInstalledUpdater(Installed, "-AUTOCLOSE"));
            Assert.Equal("new", File.ReadAllText(installed("a.txt")));
        }

        class TestService : UpdaterService
        {
            public TestService(VELBEDORUpdaterSettings settings) : base(settings) { }
            /// <summary>
            /// Exposes the protected OnCustomCommand, so a command can be sent without a running
            /// service.
            /// </summary>
            public void Command(int command) { OnCustomCommand(command); }
        }

        [Fact]
        public void ServiceCommands_RunAnUpdate_AndAnUnknownOneIsIgnored()
        {
            var service = new TestService(new VELBEDORUpdaterSettings() { Service = true, NeedsShutdownTimer = false });
            File.WriteAllText(installed("a.txt"), "1");
            // The same release is published again each time, yet each update applies, because the
            // installed version taken from the key file stays 1.0.0.0.
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "", "a.txt=2");
            service.Command((int)UpdaterService.CustomCommandEnum.ClarityTaskServer);
            Assert.Equal("2", File.ReadAllText(installed("a.txt")));
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "", "a.txt=3");
            service.Command((int)UpdaterService.CustomCommandEnum.ClarityHost);
            Assert.Equal("3", File.ReadAllText(installed("a.txt")));
            publish("<file path='{I}/a.txt' action='AddUpdate'/>", "2.0.0.0", "", "a.txt=4");
            // 200 is not a known command, so nothing is installed, but it is still logged as
            // processed.
            service.Command(200);
            Assert.Equal("3", File.ReadAllText(installed("a.txt")));
            Assert.Contains("Processed custom command: 200", Controller.GetLog());
        }
    }
}
