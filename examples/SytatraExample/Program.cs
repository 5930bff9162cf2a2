using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Sytatra.Services;

// Usage: SytatraExample.exe <server host:port (HTTPS) or http://host:port> <app> <installed version> [<app> <installed version> ...]
// Checks each app for a newer version, downloads the newer ones twice (Download and DownloadAsync)
// and submits an error report built from a thrown exception.
class Program : IApplicationVersionView
{
    public void ShowMessage(string message, string caption)
    {
        Console.WriteLine("  [" + caption + "] " + message);
    }

    static int Main(string[] args)
    {
        string folder = Path.Combine(Path.GetTempPath(), "SytatraExample" + DateTime.Now.Ticks);
        Directory.CreateDirectory(folder);
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            var check = new ApplicationVersionCheck(3) { Server = args[0], View = new Program() };
            string app = args[i], installed = args[i + 1];
            Console.WriteLine(app + " " + installed + ": time to check? " + check.IsItTimeToCheckForUpdate(app));
            bool newer = check.IsThereANewVersion(app, installed);
            Console.WriteLine(app + ": newer version? " + newer + (check.Latest != null ? " (latest " + check.Latest + ")" : "")
                + (check.LastException != null ? " error: " + check.LastException.Message : ""));
            Console.WriteLine(app + ": time to check right after? " + check.IsItTimeToCheckForUpdate(app));
            if (!newer) { continue; }
            string target = Path.Combine(folder, app + "-Download.bin");
            check.Download(check.Latest, target);
            Console.WriteLine(app + ": Download wrote " + target + " (" + new FileInfo(target).Length + " bytes)");
            var done = new ManualResetEvent(false);
            check.WebClient.DownloadFileCompleted += (s, e) => done.Set();
            check.DownloadAsync(check.Latest, folder);
            done.WaitOne(TimeSpan.FromSeconds(30));
            Thread.Sleep(200);
        }
        Console.WriteLine("Files in " + folder + ": " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName)));

        CustomerErrorReport.ApplicationName = "SytatraExample";
        try
        {
            throw new InvalidOperationException("Example failure", new IOException("inner cause"));
        }
        catch (Exception ex)
        {
            var report = new CustomerErrorReport(ex, Assembly.GetExecutingAssembly()) { CustomerName = "Example user" };
            bool sent = report.Submit();
            Console.WriteLine("Error report submitted: " + sent + (sent ? "" : " (saved to " + Path.GetTempPath() + "SytatraExample<ticks>.LOG)"));
        }
        return 0;
    }
}
