using System;
using System.Collections.Generic;
using System.Linq;

namespace VelbeDor.LicensingRLM.Service
{
    /// <summary>
    /// Reads the OPTIONS value of a licence, of the form extension_product1,product2.
    /// </summary>
    public static class LicenseClient
    {
        private const string ExtensionPrefix = "extension_";

        /// <summary>
        /// Throws FormatException for a null value, or for an extension_ value that names no product.
        /// </summary>
        public static LicenseData GetData(string options)
        {
            if (options == null)
            {
                throw new FormatException("No licence options to read.");
            }
            var data = new LicenseData();
            if (options.StartsWith(ExtensionPrefix, StringComparison.OrdinalIgnoreCase))
            {
                data.Products = options.Substring(ExtensionPrefix.Length).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
                if (data.Products.Count == 0)
                {
                    throw new FormatException("The licence options '" + options + "' name no product to extend.");
                }
                data.IsExtendable = true;
            }
            return data;
        }
    }

    public class LicenseData
    {
        public bool IsExtendable { get; internal set; }

        /// <summary>
        /// The products the licence can be extended for.
        /// </summary>
        public List<string> Products { get; internal set; } = new List<string>();
    }
}
