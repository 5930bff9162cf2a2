/*
 * Reads settings from an XML config file beside the executing assembly and caches them in static
 * fields. setFile must be called first. The first getValue or getConfigObjects call then parses
 * the file once, and later calls reuse the cached document and key/value pairs even if setFile
 * names another file.
 */
using System;
using System.IO; 
using System.Xml;
using System.Collections.Specialized; 
using System.Reflection; 
using System.Collections; 

namespace LicenseRequester
{
    public class DllConfig
    {
        private static string configFile = null;
        private static NameValueCollection values = null;
        private static XmlDocument xml = null;

        public static void setFile(string strFilename)
        {
            // The name is joined to the assembly's directory, so a bare file name is expected. A
            // missing file throws here rather than at the first read.
            string strConfigFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location.ToString()) + "\\" + strFilename;
            if (!File.Exists(strConfigFile))
            {
                throw new Exception("Configuration file " + strConfigFile + " does not exist.");
            }

            configFile = strConfigFile;
        }

        private static void readData()
        {
            if (configFile == null)
            {
                throw new Exception("The Configuration File is not set. Please set it before calling this...");
            }
            xml = new XmlDocument();
            xml.Load(configFile);
            XmlNodeList list = xml.SelectNodes("/configuration/appSettings/add");
            values = new NameValueCollection(list.Count);

            XmlAttribute key;
            XmlAttribute val;
            foreach (XmlNode node in list)
            {
                // Every add element needs both key and value attributes. A repeated key is kept,
                // and Get then returns its values joined with commas.
                key = node.Attributes["key"];
                val = node.Attributes["value"];
                values.Add(key.InnerText, val.InnerText);
            }
        }

        public static string getValue(string key)
        {
            if (values == null)
            {
                readData();
            }
            return values.Get(key);
        }

        /// <summary>
        /// Builds one object per element named keyName under appSettings, using the type's public
        /// parameterless constructor. Each attribute is copied into the public field of the same
        /// name, ignoring case; for example, name="a" sets a field called Name to "a". Fields
        /// receive the raw attribute string, so matched fields must be strings.
        /// </summary>
        public static Array getConfigObjects(Type myConfigType, string keyName)
        {
            if (xml == null) { readData(); }
            FieldInfo[] fields = myConfigType.GetFields();
            XmlNodeList list = xml.SelectNodes("/configuration/appSettings/" + keyName);
            if (list == null) { throw new Exception("Configuration Information for " + keyName + " not found!"); }
            ArrayList retVal = new ArrayList();
            for (int i = 0; i < list.Count; i++)
            {
                // create a fresh copy of the object 
                object thisVal = Activator.CreateInstance(myConfigType);
                retVal.Add(thisVal);
                foreach (XmlAttribute att in list[i].Attributes)
                {
                    foreach (FieldInfo field in fields)
                    {
                        if (field.Name.ToUpper() == att.Name.ToUpper())
                        {
                            field.SetValue(thisVal, att.InnerText);
                        }
                    }
                }
                
            }
            return retVal.ToArray(myConfigType);
        }
    }
}
