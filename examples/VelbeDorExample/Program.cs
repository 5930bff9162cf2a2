using System;
using System.Linq;
using VelbeDor.License;
using VelbeDor.Licensing;

// Usage: VelbeDorExample.exe <licence file> <feature[,feature...]> <version> [<new port>] [--callback]
// Prints what the licence file holds; with a port, updates the SERVER line, appends a comment line
// and saves (a .licbak backup goes to the current folder); then tries the checkout. --callback
// registers a callback for code -1 that ends the checkout without the dialog.
class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        LicenseFile lic = LicenseServerUtil.GetLicenseFile(args[0]);
        Console.WriteLine("SERVER: " + lic.ServerLine + " (port " + lic.Port + ")");
        if (lic.VendorLine != null)
        {
            Console.WriteLine("VENDOR: " + lic.VendorLine + " (options file " + lic.GetOptionsFile() + ")");
        }
        Console.WriteLine("Floating: " + lic.HasFloatingLicenses + ", host based: " + lic.HasHostBasedFeatures() + ", user based: " + lic.HasUserBasedFeatures());
        foreach (var f in lic.Features)
        {
            Console.WriteLine("  " + f + " expires " + f.Expiration.ToString("yyyy-MM-dd") + (f.Options != null ? " options " + f.Options : ""));
        }
        Console.WriteLine("Due for extension: " + string.Join(", ", lic.GetFeaturesToCheckExtension().Select(f => f.Feature)));

        int port;
        if (args.Length > 3 && int.TryParse(args[3], out port))
        {
            lic.UpdatePortNumber(port);
            lic.AppendContents("# port changed to " + port + " by VelbeDorExample");
            lic.Save();
            Console.WriteLine("Saved " + args[0] + " with port " + port);
        }

        var handler = new LicenseHandlerUI();
        if (args.Contains("--callback"))
        {
            handler.RegisterErrorCallback(-1, code => { Console.WriteLine("Callback for code " + code + ": giving up"); return false; });
        }
        string[] modules = args[1].Split(',');
        bool ok = modules.Length == 1 ? handler.Checkout(modules[0], args[2], args[0]) : handler.Checkout(modules, args[2], args[0]);
        Console.WriteLine("Checkout: " + ok + ", error codes: " + string.Join(",", handler.ErrorCodes ?? new int[0]));
        return ok ? 0 : 1;
    }
}
