/*
 * Runs the Sytatra version check, downloader and customer error reporting against a ServiceStub
 * HTTP server that serves a fresh temporary folder. The constructor starts the stub first and only
 * then writes apps.xml, because the package URLs in that listing embed the stub's port; Dispose
 * stops the stub after each test. The error-report tests point the library's settings at the stub,
 * or at an unused port, by reaching its Settings class through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Sytatra.Services;
using Xunit;

namespace Tests.SytatraServices
{
    public class SytatraServicesTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "SytatraTests" + Guid.NewGuid().ToString("N"));
        readonly ServiceStub.ServiceStub _stub;
        /// <summary>
        /// The base URL depends on the port the stub reports after Start.
        /// </summary>
        string Server { get { return "http://127.0.0.1:" + _stub.Port; } }

        public SytatraServicesTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "pkg.zip"), "package");
            File.WriteAllText(Path.Combine(_folder, "noext"), "package");
            // Started with port 0, the stub is expected to pick its own port, which Server reads
            // back.
            _stub = new ServiceStub.ServiceStub(0, _folder).Start();
            // T_New has a well-formed newer version; T_Bad has a version that cannot be parsed.
            File.WriteAllText(Path.Combine(_folder, "apps.xml"), "<apps>"
                + "<app name='T_New' version='2.0.0.0' url='" + Server + "/pkg.zip' directDownload='true'/>"
                + "<app name='T_Bad' version='two' url='" + Server + "/pkg.zip'/></apps>");
        }

        public void Dispose()
        {
            _stub.Dispose();
        }

        static void setErrorReportUrl(string url)
        {
            // Reaches the library's Settings type by name and its static Default instance, then
            // sets the error-report web service URL through ApplicationSettingsBase's indexer; the
            // change holds for the rest of the process.
            var settings = typeof(CustomerErrorReport).Assembly.GetType("Sytatra.Services.Properties.Settings");
            var instance = (System.Configuration.ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null);
            instance["Sytatra_Services_CustomerErrorReporting_CustomerErrorReporting"] = url;
        }

        static Exception thrown()
        {
            // Thrown rather than just constructed, so the exception carries a stack trace and a
            // chain three levels deep.
            try { throw new InvalidOperationException("outer", new IOException("middle", new FormatException("deepest"))); }
            catch (Exception ex) { return ex; }
        }

        [Fact]
        public void VersionCheck_FindsNewerVersion_AndNotAnEqualOrHigherOne()
        {
            // The constructor argument is the number of days between checks.
            var check = new ApplicationVersionCheck(3) { Server = Server };
            Assert.True(check.IsThereANewVersion("T_New", "1.0.0.0"));
            Assert.Equal("2.0.0.0", check.Latest.Version);
            Assert.False(check.IsThereANewVersion("T_New", "2.0.0.0"));
            Assert.False(check.IsThereANewVersion("T_New", "3.0"));
            // A check that has just run is expected to be recorded, so another check is not due
            // within the three days.
            Assert.False(check.IsItTimeToCheckForUpdate("T_New"));
            // A server without a scheme is asked over HTTPS, which the plain-HTTP stub cannot answer.
            var secure = new ApplicationVersionCheck(3) { Server = "127.0.0.1:" + _stub.Port };
            Assert.False(secure.IsThereANewVersion("T_New", "1.0.0.0"));
            Assert.NotNull(secure.LastException);
        }

        [Fact]
        public void VersionCheck_MalformedVersion_IsNotNewer()
        {
            var check = new ApplicationVersionCheck(3) { Server = Server };
            // An unparsable version counts as not newer and is not stored as an error either.
            Assert.False(check.IsThereANewVersion("T_Bad", "1.0"));
            Assert.Null(check.LastException);
        }

        [Fact]
        public void ZeroDaysBetweenChecks_NeverAsks()
        {
            // Unique application names, so no earlier check is on record; with 0 days no check is
            // ever due, while with 3 days the first one is.
            Assert.False(new ApplicationVersionCheck(0).IsItTimeToCheckForUpdate("T_NeverChecked" + Guid.NewGuid().ToString("N")));
            Assert.True(new ApplicationVersionCheck(3).IsItTimeToCheckForUpdate("T_NeverChecked" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void Download_WritesTheFile()
        {
            var check = new ApplicationVersionCheck(3) { Server = Server };
            // Fills Latest, which Download needs.
            check.IsThereANewVersion("T_New", "1.0");
            string target = Path.Combine(_folder, "copy.bin");
            check.Download(check.Latest, target);
            Assert.Equal("package", File.ReadAllText(target));
        }

        [Theory]
        [InlineData("/pkg.zip?name=Named.zip", "Named.zip")]
        [InlineData("/pkg.zip", "pkg.zip")]
        [InlineData("/noext", "Sytatra.zip")]
        [InlineData("/missing.zip", null)]
        public void DownloadAsync_NamesFile_FromDisposition_ThenUrlLeaf_ThenDefault_AndCopiesNoFailedOne(string path, string expected)
        {
            var check = new ApplicationVersionCheck(3) { Server = Server };
            var version = new ApplicationVersion(new Sytatra.Services.ApplicationStatus.AppVersion { Name = "T", Version = "1.0", Url = Server + path });
            string target = Path.Combine(_folder, "out");
            Directory.CreateDirectory(target);
            var done = new ManualResetEvent(false);
            // Subscribes before DownloadAsync so the completion cannot be missed; the 20-second
            // wait makes a stuck download fail the test instead of hanging it.
            check.WebClient.DownloadFileCompleted += (s, e) => done.Set();
            check.DownloadAsync(version, target);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(20)));
            if (expected == null) { Assert.Empty(Directory.GetFiles(target)); }
            else { Assert.True(File.Exists(Path.Combine(target, expected)), string.Join(",", Directory.GetFiles(target))); }
        }

        [Fact]
        public void ErrorReport_IsSavedByTheService_OrToTempWhenItCannotBeReached()
        {
            // A unique name, so the temp-folder .LOG glob below can only match this run's report.
            CustomerErrorReport.ApplicationName = "SytatraTests" + Guid.NewGuid().ToString("N");
            var report = new CustomerErrorReport(thrown(), Assembly.GetExecutingAssembly());
            setErrorReportUrl(Server + "/CustomerErrorReporting.asmx");
            Assert.True(report.Submit());
            // The stub stores the submitted report under reports, and it carries the innermost
            // exception's message.
            Assert.Contains("deepest", File.ReadAllText(Directory.GetFiles(Path.Combine(_folder, "reports")).Single()));

            // FreePort gives a port nothing listens on, so Submit fails and the report is written
            // to the temp folder instead.
            setErrorReportUrl("http://127.0.0.1:" + ServiceStub.ServiceStub.FreePort() + "/CustomerErrorReporting.asmx");
            Assert.False(report.Submit());
            Assert.Single(Directory.GetFiles(Path.GetTempPath(), CustomerErrorReport.ApplicationName + "*.LOG"));
        }

        [Fact]
        public void ErrorData_CarriesTwoLevelsOfInnerExceptions()
        {
            // GetContents numbers the inner exceptions, labelling them Inner 1 and Inner 2 with
            // type and message.
            string contents = new CustomerErrorReport(thrown(), Assembly.GetExecutingAssembly()).GetContents();
            Assert.Contains("Inner 1: IOException: middle", contents);
            Assert.Contains("Inner 2: FormatException: deepest", contents);
        }
    }
}
