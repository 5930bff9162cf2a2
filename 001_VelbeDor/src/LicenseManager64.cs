/*
 * Wraps the 64-bit native licensing calls in VelbeDorReprise.LicenseManager, using the same
 * checkout flow as the 32-bit wrapper and adding a working check-in. The Checkout overloads supply
 * defaults and end in the four-argument form. That form checks out one license, converts the
 * LMHandle64 through buildHandle64 and stores the code, message and handle in static fields that
 * the getters read. Checkin goes the other way: rebuildHandle turns a LicenseHandle back into an
 * LMHandle64 using its unmanaged pointers, feature and version, and hands it to the native
 * check-in.
 */
using System;
using System.Reflection;
using System.IO;
using VelbeDor.Licensing;
using VelbeDorReprise;

namespace VelbeDor
{
    internal static class LicenseManager64
    {
        /// <summary>
        /// Starts nonzero, so before the first Checkout, GetLastError returns a value that Checkout
        /// itself would treat as failure.
        /// </summary>
        private static int lastError = 999;
        /// <summary>
        /// Written only on a failed checkout, so after a success it may still hold the text of an
        /// earlier failure.
        /// </summary>
        private static string lastErrorMessage;
        private static LicenseHandle lastHandle = null;

        public static string GetLastErrorMessage()
        {
            return lastErrorMessage;
        }
        public static int GetLastError()
        {
            return lastError;
        }
        public static LicenseHandle GetLastHandle()
        {
            return lastHandle;
        }
        public static bool Checkout(string module)
        {
            // Example: Checkout("Reports") forwards as ("Reports", "1.0") and then picks the
            // license file in the assembly's folder.
            return Checkout(module, "1.0");
        }
        public static bool Checkout(string module, string version)
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Note: local license files names are hard coded for now
            string licenseFile = Path.Combine(directory, "VelbeDor.lic");
            if (!File.Exists(licenseFile))
            {
                licenseFile = Path.Combine(directory, "VelbeDor.lic");
            }
            return Checkout(module, version, licenseFile);
        }
        public static bool Checkout(string module, string version, string licFile)
        {
            // An empty extra string is passed when the caller supplies none.
            return Checkout(module, version, licFile, string.Empty);
        }
        public static bool Checkout(string module, string version, string licFile, string extra)
        {
            VelbeDorReprise.LMHandle64 handle64 = null; 
            // Asks for a count of 1. The out handle may be null, and then lastHandle becomes null
            // as well.
            lastError = VelbeDorReprise.LicenseManager.CheckOut(module, version, 1, licFile, extra, out handle64);
            lastHandle = buildHandle64(handle64);
            // A handle returned together with a nonzero code is kept but marked with Success
            // false.
            if (lastHandle != null) lastHandle.Success = (lastError == 0);

            if (lastError != 0)
            {
                // error calling checkout
                try
                {
                    // Example: code 12 yields a message ending in "Error 12".
                    string message = "Unable to checkout the license. To get a license or report a problem with your license, please contact support@licensing-vendor.example. " + "Error " + lastError.ToString();
                    lastErrorMessage = message;
                }
                catch (Exception blegh)
                {
                    // Only logs the exception; the caller still receives false.
                    LicenseManager.WriteLog("A licensingUI exception was encountered: " + blegh.GetType().Name + ": " + blegh.Message);
                }
                return false;
            }
            // return the license handle

            // we won't call checkin on the handle we receive, but process the .NET side
            return true;
        }
        public static void Checkin(LicenseHandle handle)
        {
            // The native objects from the earlier checkout are found again through the pointers
            // that buildHandle64 copied into the LicenseHandle.
            LMHandle64 tmpHandle64 = rebuildHandle(handle);
            // Passed by ref, so the native call may change the temporary copy, but those changes
            // never reach the caller's LicenseHandle.
            VelbeDorReprise.LicenseManager.Checkin(ref tmpHandle64);
        }

        /// <summary>
        /// Allows the system to be programatically configured for sockets
        /// </summary>
        public static int PutEnvironment(string env)
        {
            // Returns the native result code as is.
            return VelbeDorReprise.LicenseManager.PutEnvironment(env);
        }

        /// <summary>
        /// A null input gives null, which lets Checkout store a null lastHandle without a separate
        /// check.
        /// </summary>
        private static LicenseHandle buildHandle64(LMHandle64 handle)
        {
            if (handle == null)
            {
                return null;
            }
            LicenseHandle tmpHandle = new LicenseHandle(handle.Feature, handle.Version);

            tmpHandle.Contract = handle.Contract;
            tmpHandle.Customer = handle.Customer;
            // Nullable values are copied only when present, so a null IsRoaming, for instance,
            // leaves the constructor's value in place.
            if (handle.DaysUntilExpiry != null) tmpHandle.DaysUntilExpiry = (System.Int32)handle.DaysUntilExpiry;
            tmpHandle.ExpirationDate = handle.ExpirationDate;
            tmpHandle.HostId = handle.HostId;
            if (handle.IsCached != null) tmpHandle.IsCached = (System.Int32)handle.IsCached;
            if (handle.IsDetachedDemo != null) tmpHandle.IsDetachedDemo = (System.Int32)handle.IsDetachedDemo;
            if (handle.IsHostBased != null) tmpHandle.IsHostBased = (System.Int32)handle.IsHostBased;
            if (handle.IsRoaming != null) tmpHandle.IsRoaming = (System.Int32)handle.IsRoaming;
            tmpHandle.Issued = handle.Issued;
            tmpHandle.Issuer = handle.Issuer;
            if (handle.IsUncounted != null) tmpHandle.IsUncounted = (System.Int32)handle.IsUncounted;
            if (handle.IsUserBased != null) tmpHandle.IsUserBased = (System.Int32)handle.IsUserBased;
            if (handle.LicenseType != null) tmpHandle.LicenseType = (System.Int32)handle.LicenseType;
            tmpHandle.ProductName = handle.ProductName;

            tmpHandle.Options = handle.Options;
            // Without these pointers, rebuildHandle would have nothing to hand back at check-in.
            if (handle.unmanagedHandlePtr != null)
            {
                tmpHandle.unmanagedHandlePtr = (IntPtr)handle.unmanagedHandlePtr;
            }

            if (handle.unmanagedLicPtr != null)
            {
                tmpHandle.unmanagedLicPtr = (IntPtr)handle.unmanagedLicPtr;
            }
            return tmpHandle;
        }

        /// <summary>
        /// Copies only the pointers, feature and version, which are the fields Checkin needs to
        /// reach the native license.
        /// </summary>
        private static LMHandle64 rebuildHandle(LicenseHandle handle)
        {
            LMHandle64 lmHandle = new LMHandle64();
            lmHandle.unmanagedHandlePtr = handle.unmanagedHandlePtr;
            lmHandle.unmanagedLicPtr = handle.unmanagedLicPtr;
            lmHandle.Feature = handle.Feature;
            lmHandle.Version = handle.Version;
            return lmHandle;
        }
    }
}
