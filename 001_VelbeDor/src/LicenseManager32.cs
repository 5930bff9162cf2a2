/*
 * Wraps the 32-bit native licensing calls in VelbeDorReprise.LicenseManager32 behind static
 * methods that check out a feature and record the outcome. Each Checkout overload fills in a
 * default and forwards to the four-argument form. The defaults are version "1.0", a license file
 * beside the executing assembly and an empty extra string. The four-argument form asks the native
 * layer for one license, converts the returned LMHandle32 into a LicenseHandle and stores the
 * error code, message and handle in static fields. The getters then report only the most recent
 * Checkout call, since every call overwrites those fields.
 */
using System;
using System.Reflection;
using System.IO;
using VelbeDor.Licensing;
using VelbeDorReprise;

namespace VelbeDor
{
    internal static class LicenseManager32
    {
        /// <summary>
        /// Set only when a checkout fails, and a later successful checkout leaves the old text in
        /// place, so read it only after Checkout returned false.
        /// </summary>
        private static string lastErrorMessage;
        /// <summary>
        /// Native return code of the latest checkout, where 0 means success; it holds the int
        /// default 0 until the first call.
        /// </summary>
        private static int lastError;
        /// <summary>
        /// Converted handle from the latest checkout, or null when the native call gave back no
        /// handle.
        /// </summary>
        private static LicenseHandle lastHandle;
        /////////////////// 32-bit methods ///////////////////////////////////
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
            // Example: Checkout("Reports") becomes Checkout("Reports", "1.0") and then resolves
            // the license file next to the assembly.
            return Checkout(module, "1.0");
        }
        public static bool Checkout(string module, string version)
        {
            // Uses the folder of the loaded assembly rather than the working directory, so the
            // file lookup does not depend on where the process was started.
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
            return Checkout(module, version, licFile, string.Empty);
        }
        public static bool Checkout(string module, string version, string licFile, string extra) 
        {
            VelbeDorReprise.LMHandle32 handle32 = null;
            // Requests a count of 1 for the feature. The out handle may stay null, and
            // buildHandle32 then turns it into a null lastHandle.
            lastError = VelbeDorReprise.LicenseManager32.CheckOut(module, version, 1, licFile, extra, out handle32);
            lastHandle = buildHandle32(handle32);
            // Success mirrors the return code, so a handle that comes back with a nonzero code is
            // kept but marked unsuccessful.
            if (lastHandle != null) lastHandle.Success = (lastError == 0);

            if (lastError != 0)
            {
                // error calling checkout
                try
                {
                    // Example: a native code of 7 produces a message ending in "Error 7".
                    string message = "Unable to checkout the license. To get a license or report a problem with your license, please contact support@licensing-vendor.example. " + "Error " + lastError.ToString();
                    lastErrorMessage = message;
                }
                catch (Exception blegh)
                {
                    // An exception here is only logged, and the method still returns false below.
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
        }
        public static void Checkin(string featureName)
        {
        }

        public static void CheckinAll()
        {
        }

        /// <summary>
        /// Allows the system to be programatically configured for sockets
        /// </summary>
        public static int PutEnvironment(string env)
        {
            // Passes the environment string straight to the native layer and returns its result
            // code unchanged.
            return VelbeDorReprise.LicenseManager32.PutEnvironment(env);
        }

        /// <summary>
        /// Checkout relies on a null input giving a null result, so lastHandle is null whenever the
        /// native call produced no handle.
        /// </summary>
        private static LicenseHandle buildHandle32(LMHandle32 tmp)
        {
            if (tmp == null)
            {
                return null;
            }
            else
            { 
                LicenseHandle handle = new LicenseHandle(tmp.Feature, tmp.Version);

                handle.Contract = tmp.Contract;
                handle.Customer = tmp.Customer;
                // Nullable fields are copied only when present, so a missing DaysUntilExpiry
                // leaves whatever the LicenseHandle constructor set.
                if (tmp.DaysUntilExpiry != null) handle.DaysUntilExpiry = (System.Int32)tmp.DaysUntilExpiry;
                handle.ExpirationDate = tmp.ExpirationDate;
                handle.HostId = tmp.HostId;
                if (tmp.IsCached != null) handle.IsCached = (System.Int32)tmp.IsCached;
                if (tmp.IsDetachedDemo != null) handle.IsDetachedDemo = (System.Int32)tmp.IsDetachedDemo;
                if (tmp.IsHostBased != null) handle.IsHostBased = (System.Int32)tmp.IsHostBased;
                if (tmp.IsRoaming != null) handle.IsRoaming = (System.Int32)tmp.IsRoaming;
                handle.Issued = tmp.Issued;
                handle.Issuer = tmp.Issuer;
                if (tmp.IsUncounted != null) handle.IsUncounted = (System.Int32)tmp.IsUncounted;
                if (tmp.IsUserBased != null) handle.IsUserBased = (System.Int32)tmp.IsUserBased;
                if (tmp.LicenseType != null) handle.LicenseType = (System.Int32)tmp.LicenseType;
                handle.ProductName = tmp.ProductName;

                handle.Options = tmp.Options;

                // The unmanaged pointers are carried over so that rebuildHandle can later hand the
                // same native objects back.
                if (tmp.unmanagedHandlePtr != null)
                {
                    handle.unmanagedHandlePtr = (IntPtr)tmp.unmanagedHandlePtr;
                }

                if (tmp.unmanagedLicPtr != null)
                {
                    handle.unmanagedLicPtr = (IntPtr)tmp.unmanagedLicPtr;
                }
                return handle;
            }
        }

        /// <summary>
        /// Fills only the pointers, feature and version; every other LMHandle32 field keeps its
        /// default.
        /// </summary>
        private static LMHandle32 rebuildHandle(LicenseHandle handle)
        {
            LMHandle32 lmHandle = new LMHandle32();
            lmHandle.unmanagedHandlePtr = handle.unmanagedHandlePtr;
            lmHandle.unmanagedLicPtr = handle.unmanagedLicPtr;
            lmHandle.Feature = handle.Feature;
            lmHandle.Version = handle.Version;
            return lmHandle;
        }
    }
}
