using System.Xml.Linq;

namespace VelbeDor.Updater.Utils
{
    /// <summary>
    /// Reads optional manifest attributes, falling back to a default when the attribute is missing.
    /// </summary>
    internal static class XmlUtils
    {
        /// <summary>
        /// True for "true" or "yes" in any case; the default when the attribute is missing.
        /// </summary>
        internal static bool GetAttributeValue(XElement elem, string name, bool defaultValue)
        {
            XAttribute att = elem.Attribute(name);
            if (att == null)
            {
                return defaultValue;
            }
            string value = att.Value.Trim().ToUpperInvariant();
            return value == "TRUE" || value == "YES";
        }

        internal static string GetAttributeValue(XElement elem, string name, string defaultValue)
        {
            XAttribute att = elem.Attribute(name);
            return att == null ? defaultValue : att.Value;
        }
    }
}
