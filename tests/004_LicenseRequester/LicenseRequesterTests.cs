/*
 * Tests two parts of the license requester. The first copies the executable and its two libraries
 * into a new temp folder, starts a local service, and writes a config that points the SOAP
 * endpoint at that service's port. It then runs the program under mono with a code and /S, and
 * checks both the console output and the log file written beside it. The second resets DllConfig's
 * static state, then checks that reads and setFile throw until an existing file is set, after
 * which keys read back and an absent key gives null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using LicenseRequester;
using Xunit;

namespace Tests.LicenseRequester
{
    public class LicenseRequesterTests
    {
        [Fact]
        public void SilentMode_PrintsEachLineAndResult_AndWritesTheLog()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // A unique folder per run keeps copies and logs from other runs apart, so the single
            // log match taken below belongs to this run.
            string dir = Path.Combine(Path.GetTempPath(), "LicReq" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var f in new[] { "LicenseRequester.exe", "VelbeDor.dll", "VelbeDorReprise.dll" })
            {
                File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
            }
            File.WriteAllText(Path.Combine(dir, "VelbeDor.lic"), "LICENSE velbedor other 2.0 permanent uncounted\n");
            using (var stub = new ServiceStub.ServiceStub(0, dir).Start())
            {
                // The config is written inside the using block because the port is only known once
                // the service has started.
                File.WriteAllText(Path.Combine(dir, "LicenseRequester.exe.config"), "<configuration><appSettings><add key='Feature' value='A,B'/><add key='Version' value='2.0'/></appSettings>"
                    + "<system.serviceModel><client><endpoint name='softwareSoap' address='http://127.0.0.1:" + stub.Port
                    + "/software.asmx' binding='basicHttpBinding' contract='LicenseService.softwareSoap'/></client></system.serviceModel></configuration>");
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "LicenseRequester.exe") + "\" CODE-9 /S") { UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var p = Process.Start(start))
                {
                    // Reading output to the end before waiting keeps a full pipe from blocking the
                    // child while the test waits on it.
                    string output = p.StandardOutput.ReadToEnd();
                    Assert.True(p.WaitForExit(60000));
                    Assert.Equal("Activation refused: this licence service stand-in accepts no code." + Environment.NewLine + "Success: False" + Environment.NewLine, output);
                }
            }
            string log = File.ReadAllText(Directory.GetFiles(dir, "VelbeDor_Licensing_*.log")[0]);
            Assert.Equal("Error: Activation refused: this licence service stand-in accepts no code." + Environment.NewLine + "Message: Success: False" + Environment.NewLine, log);
        }

        [Fact]
        public void DllConfig_ReadsSettings_OnlyOnceAFileIsSet()
        {
            foreach (var field in new[] { "configFile", "values", "xml" })
            {
                // Nulling these static fields keeps state from earlier use in the same process out
                // of the checks below.
                typeof(DllConfig).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            Assert.Throws<Exception>(() => DllConfig.getValue("Feature"));
            Assert.Throws<Exception>(() => DllConfig.setFile("NoSuch.config"));
            string name = "DllConfigTest" + Guid.NewGuid().ToString("N") + ".config";
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(DllConfig).Assembly.Location), name),
                "<configuration><appSettings><add key='Feature' value='A,B'/><add key='Version' value='2.0'/></appSettings></configuration>");
            DllConfig.setFile(name);
            Assert.Equal("A,B", DllConfig.getValue("Feature"));
            Assert.Equal("2.0", DllConfig.getValue("Version"));
            Assert.Null(DllConfig.getValue("Missing"));
        }
    }
}
