// STAND-IN for the native licence engine and its .NET wrapper (VelbeDorReprise), which cannot be had
// here. It NEVER grants a licence. CheckOut reads the licence file it is handed and answers:
//   -1    the file is missing, or no FEATURE/INCREMENT/UPGRADE/LICENSE line names the product
//   -3    the product's line has passed its expiry date (handle filled from that line)
//   -101  this stand-in's own code: the product's line is there and current, but the stand-in
//         cannot verify a licence signature, so it refuses it
// Every answer hands back a handle with Feature and Version. PutEnvironment("NAME=value") sets the
// variable in this process; Checkin releases nothing.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace VelbeDorReprise
{
    public class LMHandle32
    {
        public string Feature, Version, Contract, Customer, ExpirationDate, HostId, Issued, Issuer, ProductName, Options;
        public int? DaysUntilExpiry, IsCached, IsDetachedDemo, IsHostBased, IsRoaming, IsUncounted, IsUserBased, LicenseType;
        public IntPtr? unmanagedHandlePtr, unmanagedLicPtr;
    }

    public class LMHandle64 : LMHandle32
    {
    }

    public static class LicenseManager
    {
        public const int NotFound = -1, Expired = -3, CannotVerify = -101;

        public static int CheckOut(string product, string version, int count, string licFile, string extra, out LMHandle64 handle)
        {
            handle = new LMHandle64 { Feature = product, Version = version };
            string[] tokens = findLine(product, licFile);
            if (tokens == null)
            {
                return NotFound;
            }
            handle.Version = tokens[3];
            handle.ExpirationDate = tokens[4];
            handle.IsUncounted = tokens[5].Equals("uncounted", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            handle.IsHostBased = tokens.Any(t => t.Equals("host_based", StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
            handle.IsUserBased = tokens.Any(t => t.Equals("user_based", StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
            handle.Options = value(tokens, "options");
            handle.HostId = value(tokens, "hostid");
            handle.Customer = value(tokens, "customer");
            DateTime expiry;
            if (DateTime.TryParse(tokens[4], CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
            {
                handle.DaysUntilExpiry = (int)Math.Floor((expiry - DateTime.Today).TotalDays);
                if (expiry < DateTime.Today)
                {
                    return Expired;
                }
            }
            return CannotVerify;
        }

        public static void Checkin(ref LMHandle64 handle)
        {
        }

        public static int PutEnvironment(string env)
        {
            int eq = env == null ? -1 : env.IndexOf('=');
            if (eq <= 0)
            {
                return -1;
            }
            Environment.SetEnvironmentVariable(env.Substring(0, eq), env.Substring(eq + 1));
            return 0;
        }

        /// <summary> The tokens of the product's line (continuations joined), or null. </summary>
        static string[] findLine(string product, string licFile)
        {
            if (string.IsNullOrEmpty(licFile) || !File.Exists(licFile))
            {
                return null;
            }
            string text = Regex.Replace(File.ReadAllText(licFile), @"\\\r?\n", " ");
            foreach (string line in text.Split('\n'))
            {
                string[] tokens = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 6 && Regex.IsMatch(tokens[0], "^(FEATURE|INCREMENT|UPGRADE|LICENSE)$", RegexOptions.IgnoreCase)
                    && tokens[2].Equals(product, StringComparison.OrdinalIgnoreCase))
                {
                    return tokens;
                }
            }
            return null;
        }

        static string value(string[] tokens, string key)
        {
            string token = tokens.FirstOrDefault(t => t.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase));
            return token == null ? null : token.Substring(key.Length + 1);
        }
    }

    public static class LicenseManager32
    {
        public static int CheckOut(string product, string version, int count, string licFile, string extra, out LMHandle32 handle)
        {
            LMHandle64 handle64;
            int result = LicenseManager.CheckOut(product, version, count, licFile, extra, out handle64);
            handle = handle64;
            return result;
        }

        public static int PutEnvironment(string env)
        {
            return LicenseManager.PutEnvironment(env);
        }
    }
}
