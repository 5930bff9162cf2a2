/*
 * Loads a license file, from disk or from a string, and finds its server line, vendor line and
 * feature entries so callers can query and edit them. Both constructors fill the text and the line
 * array and then call parse, which walks the lines once, keeps the last SERVER/HOST and VENDOR/ISV
 * lines and the port, and builds a LicenseFeature for each feature entry with its continuation
 * lines joined. Queries read the parsed features; edits change the text, and only UpdatePortNumber
 * also keeps the line array and parsed server line in step. Save writes the text back to the
 * constructor's path after copying the old file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelbeDor.Licensing
{
    public class LicenseFile
    {
        /// <summary>
        /// Null for instances built by FromString; GetOptionsFile and Save depend on it.
        /// </summary>
        private string _filename;
        private string _contents;
        /// <summary>
        /// What parse reads; the text in _contents can differ from it after ReplaceContents or
        /// AppendContents.
        /// </summary>
        private string[] _contentLines;

        /// <summary>
        /// Line in the license file of the fom:
        /// SERVER <name> <ipaddress> <portnum>
        /// </summary>
        private string _serverLine;
        /// <summary>
        /// Line in the license file of the form:
        /// VENDOR <vendorname> <path to license file> <hostid>
        /// </summary>
        private string _vendorLine;

        private List<LicenseFeature> _features = new List<LicenseFeature>();


        /// <summary>
        /// Stays -1 until a SERVER/HOST line with an integer fourth token is parsed.
        /// </summary>
        int _port = -1;

        
        /// <summary>
        /// Constructor from a license file in a filename.
        /// </summary>
        /// <param name="filename">Path of a license file</param>
        public LicenseFile(string filename)
        {
            this._filename = filename;
            this._contents = System.IO.File.ReadAllText(filename);
            // The file is read twice, once as text and once as lines; IO errors propagate out of
            // the constructor.
            this._contentLines = System.IO.File.ReadAllLines(filename);
            parse();
        }

        private LicenseFile()
        {

        }


        public string ServerLine
        {
            get
            {
                return _serverLine;
            }
        }

        public string VendorLine
        {
            get
            {
                return _vendorLine;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect the other queries.
        /// </summary>
        public List<LicenseFeature> Features
        {
            get
            {
                return _features;
            }
        }

        public bool HasFloatingLicenses
        {
            get
            {
                return hasFloatingContents();
            }
        }

        public string Contents
        {
            get
            {
                return _contents;
            }
        }

        /// <summary>
        /// Get the port in the SERVER line of this license file
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
        }

        /// <summary>
        /// Instantiate and parse a license file from it's contents
        /// </summary>
        /// <param name="content">Contents of a license file</param>
        /// <returns></returns>
        public static LicenseFile FromString(string content)
        {
            var l = new LicenseFile();
            l._contents = content;
            // Splitting on both CR and LF with empty entries removed copes with any line ending
            // but drops blank lines, so they never separate entries here.
            l._contentLines = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            l.parse();
            return l;
        }

        public bool ReplaceContents(string search, string replace)
        {
            var _old = this.Contents;
            // Only the text changes; the line array, features and server line keep their earlier
            // parsed values. Returns false when search was not found.
            this._contents = this._contents.Replace(search, replace);
            if( _old == this._contents)
            {
                return false;
            }
            return true;
        }

        public void AppendContents(string line)
        {
            // Like ReplaceContents, this changes only the text that Save writes; nothing is parsed
            // again.
            this._contents = this._contents + Environment.NewLine + line;
        }

        /// <summary>
        /// Needs a parsed VENDOR or ISV line, since the first step upper-cases it.
        /// </summary>
        public string GetOptionsFile()
        {
            // The OPTIONS= search is case-insensitive, but the value is cut from the original line
            // so its case is kept; it ends at the next blank, before a PORT= that may follow.
            string vLine = _vendorLine.ToUpper();
            const string optionsLabel = "OPTIONS=";
            if (vLine.Contains(optionsLabel))
            {
                int optPos = vLine.IndexOf(optionsLabel) + optionsLabel.Length;
                // Example: OPTIONS=c:\lic\v.opt PORT=5053 gives c:\lic\v.opt; with no blank after
                // the value, the rest of the line is taken.
                int optEnd = vLine.IndexOfAny(new char[] { ' ', '\t' }, optPos);
                return optEnd < 0 ? _vendorLine.Substring(optPos) : _vendorLine.Substring(optPos, optEnd - optPos);

            }
            else
            {
                // Without OPTIONS=, the result is the upper-cased daemon name plus .opt beside the
                // license file, e.g. VENDOR velbe in c:\lic\a.lic gives c:\lic\VELBE.opt; a
                // FromString instance gets null.
                if (_filename != null)
                {
                    var dir = System.IO.Path.GetDirectoryName(_filename);
                    string name = getVendorDaemonName();
                    return System.IO.Path.Combine(dir, name + ".opt");
                }
            }
            return null;
        }

        public bool HasHostBasedFeatures()
        {
            foreach (LicenseFeature f in _features)
            {
                if (f.IsHostBased == true)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasUserBasedFeatures()
        {
            foreach (LicenseFeature f in _features)
            {
                if (f.IsUserBased == true)
                {
                    return true;
                }
            }
            return false;
        }


        public void UpdatePortNumber(int newPort)
        {
            // Needs a parsed SERVER/HOST line. Three tokens (SERVER host id) get the port
            // appended; four or more have the fourth replaced and are rejoined with single spaces;
            // with fewer than three nothing changes.
            var s_arr = _serverLine.Split(new char[] { ' ' });
            var new_line = _serverLine;
            if (s_arr.Length == 3)
            {
                new_line = new_line + " " + newPort.ToString();
            }
            // Example: SERVER myhost ANY 5053 with newPort 2764 becomes SERVER myhost ANY 2764.
            if (s_arr.Length >=4)
            {
                s_arr[3] = newPort.ToString();
                new_line = "";
                for (int i = 0; i < s_arr.Length; i++)
                {
                    if (i > 0)
                    {
                        new_line += " ";
                    }
                    new_line += s_arr[i];
                }
            }

            // The line array, the text, _serverLine and Port are all updated, so a later update,
            // parse or Save sees the new port.
            for (int i = 0; i < _contentLines.Length; i++)
            {
                if (_contentLines[i] == this._serverLine)
                {
                    _contentLines[i] = new_line;
                }
            }

            // String.Replace changes every occurrence of the old line text in the file, not only
            // the first.
            _contents = _contents.Replace(_serverLine, new_line);
            _serverLine = new_line;
            if (s_arr.Length >= 3)
            {
                _port = newPort;
            }
        }



        public void Save()
        {
            // The backup name has no directory, so it is created in the current working directory;
            // File.Copy throws if that name exists, and an instance without a filename cannot
            // reach the write.
            var baseName = System.IO.Path.GetFileNameWithoutExtension(_filename);
            var backupFile = baseName + DateTime.Now.Ticks.ToString() + ".licbak";
            System.IO.File.Copy(_filename, backupFile);
            System.IO.File.WriteAllText(this._filename, this.Contents);
        }


        /// <summary>
        /// Returns true if there are features that should be checked for extension
        /// </summary>
        /// <returns></returns>
        public bool ShouldCheckExtensions()
        {
            if (_features == null)
            {
                return false;
            }
            if (this.GetFeaturesToCheckExtension().Count > 0)
            {
                return true;
            }
            return false;
        }

        public IList<LicenseFeature> GetFeaturesToCheckExtension()
        {
            var lst = new List<LicenseFeature>();
            foreach (var feat in _features)
            {
                if (string.IsNullOrEmpty(feat.Options) == true)
                {
                    continue;
                }
                // Features with no Options, or expiring on or before the fixed cutoff (including
                // unparsed dates, which are MinValue), are skipped.
                if (feat.Expiration <= new DateTime(2015, 1, 1))
                {
                    continue;
                }
                // Anything already expired or expiring within ten days is kept: a feature expiring
                // in 5 days is listed, one expiring in 30 days is not.
                if ((feat.Expiration < DateTime.Now)
                    || (feat.Expiration < DateTime.Now.AddDays(10)))
                {
                    lst.Add(feat);
                }
            }

            return lst;
        }

        private string getVendorDaemonName()
        {
            // Tokens are split on single spaces after trimming; token 1 is the daemon name, so a
            // one-word vendor line throws.
            var line = VendorLine.ToUpper().Trim();
            var tokens = line.Split(new char[] { ' ' });

            return tokens[1];



        }

        private bool hasFloatingContents()
        {
            // All three are needed: a server line, a vendor line and at least one Floating
            // feature.
            if (_serverLine != null)
            {
                if (_vendorLine != null)
                {
                    foreach (var feature in _features)
                    {
                        if (feature.LicenseType == LicenseFeature.LicenseTypeEnum.Floating)
                        {
                            
                                return true;
                            
                        }
                    }
                }
            }
            return false;
        }


        private void parse()
        {

            for (int i = 0; i < _contentLines.Length; i++)
            {
                var _line = _contentLines[i].Trim();
                // Tests use the trimmed, upper-cased line, but the stored line and the port split
                // use the raw line; a later match replaces an earlier one. The HOST and ISV tests
                // have no trailing space, so any line starting with those letters matches.
                if ((_line.ToUpper().StartsWith("SERVER ")==true) || (_line.ToUpper().StartsWith("HOST") == true))
                {
                    this._serverLine = _contentLines[i];
                    var _split = this._serverLine.Split(new char[] { ' ' });
                    if (_split.Length >= 4)
                    {
                        var s = _split[3];
                        var p = -1;
                        if (int.TryParse(s, out p))
                        {
                            this._port = p;
                        }
                    }
                }

                if ((_line.ToUpper().StartsWith("VENDOR ")==true) || (_line.ToUpper().StartsWith("ISV") == true))
                {
                    this._vendorLine = _contentLines[i];
                }

                if (isAFeatureLine(_line) == true)
                {

                    var _fullLine = _contentLines[i];
                    var _readMore = true;
                    while (_readMore == true)
                    {
                        // A trailing backslash on the final line has nothing more to join.
                        if (_fullLine.Trim().EndsWith("\\") == true && i + 1 < _contentLines.Length)
                        {
                            //multi-line entry
                            i++;
                            // Joined with no separator; simplify later drops the backslash.
                            _fullLine += _contentLines[i];
                        }
                        else
                        {
                            // Any following line that is neither a comment nor the start of a
                            // feature is joined with a space; such a line is used up here and
                            // never reaches the SERVER/VENDOR checks. These tests use the
                            // untrimmed next line.
                            if ((i + 1 < _contentLines.Length) && (_contentLines[i + 1].StartsWith("#") == false) && (isAFeatureLine(_contentLines[i + 1]) == false))
                            {
                                i++;
                                //next line may be part of this feature NOT another one!
                                _fullLine = _fullLine + " " + _contentLines[i];
                                _readMore = true;
                            }
                            else
                            {
                                _readMore = false;
                            }
                        }
                    }

                    var _feature = new LicenseFeature(_fullLine);
                    _features.Add(_feature);
                }
            }
        }

        /// <summary>
        /// Prefix tests only, so words such as FEATURESET also match; LICENSE lines get the
        /// vendor-first token order in LicenseFeature.
        /// </summary>
        private bool isAFeatureLine(string line)
        {
            return (line.ToUpper().StartsWith("FEATURE") == true ||
                    line.ToUpper().StartsWith("INCREMENT") == true ||
                    line.ToUpper().StartsWith("UPGRADE") == true ||
                    line.ToUpper().StartsWith("LICENSE") == true);
        }



    }
}
