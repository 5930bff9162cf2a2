using System;
using System.Linq;

namespace VelbeDor.Licensing
{
    /// <summary>
    /// Simple class to contain license checkout specific data.
    /// </summary>
    public class LicenseHandle
    {

        /// <summary>
        /// Feature name checked out
        /// </summary>
        public string Feature { get; set; }
        /// <summary>
        /// Integer flags here carry values from the license library as-is.
        /// </summary>
        public string Version { get; set; }
        public int IsCached { get; set; }
        /// <summary>
        /// Contract string from the license file
        /// </summary>
        public string Contract { get; set; }
        /// <summary>
        /// Customer string from the license file
        /// </summary>
        public string Customer { get; set; }
        public int IsDetachedDemo { get; set; }
        /// <summary>
        /// MM-DD-YYYY expiration date
        /// </summary>
        public string ExpirationDate { get; set; }

        /// <summary>
        /// Number of days until the license expires
        /// </summary>
        public int DaysUntilExpiry { get; set; }
        public int IsHostBased { get; set; }
        public int IsUserBased { get; set; }
        /// <summary>
        /// HostID associated with this license
        /// </summary>
        public string HostId { get; set; }

        /// <summary>
        /// MM-DD-YYYY date of issue
        /// </summary>
        public string Issued { get; set; }
        /// <summary>
        /// Who issued the license.
        /// </summary>
        public string Issuer { get; set; }
        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName { get; set; }
        public int IsRoaming { get; set; }
        public int LicenseType { get; set; }
        public int IsUncounted { get; set; }

        /// <summary>
        /// Contains anything from the OPTIONS=SUPERSEDE section of the given license.
        /// Think of it as a lens that offers more detail about the particular license
        /// </summary>
        public string Options { get; set; }

        public bool Success { get; set; }

        /// <summary>
        /// Don't touch!
        /// </summary>
        public IntPtr unmanagedHandlePtr { get; set; }
        /// <summary>
        /// Don't touch!
        /// </summary>
        public IntPtr unmanagedLicPtr { get; set; }


        /// <summary>
        /// Success starts false and is set only by code that completes a checkout.
        /// </summary>
        internal LicenseHandle(string feature, string version)
        {
            Feature = feature;
            Version = version;
            Success = false;
        }
    }
}
