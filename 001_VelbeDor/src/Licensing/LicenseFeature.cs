/*
 * Turns the text of one feature entry from a license file into typed values. The constructor hands
 * the raw text to parse, which flattens it with simplify into single-space-separated tokens, reads
 * the positional fields, then scans every later token for keywords and KEY=VALUE pairs, using
 * extractValue for the values. The read-only properties and ToString only report what parse
 * stored, so an instance does not change once built, and any parse failure is thrown out of the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelbeDor.Licensing
{
    public class LicenseFeature
    {

        /// <summary>
        /// Raw entry text as given, with backslashes and line breaks; Contents returns it
        /// unchanged.
        /// </summary>
        private string _contents;
        private LicenseTypeEnum _type;

        private string _featureType;
        private string _feature;
        private string _vendor;
        private string _version;
        private DateTime _expiration;
        /// <summary>
        /// Seat count: -1 when the count token is UNCOUNTED, 0 when it is not an integer.
        /// </summary>
        private int _quantity;
        private string _sign;
        private string _hostID;
        private string _options;
        private bool _isUserBased;
        private bool _isHostBased;
        private bool _terminalServerOK;

        /// <summary>
        /// Every token from the seventh on, upper-cased, including those also stored in their own
        /// fields.
        /// </summary>
        private List<string> _otherOptions = new List<string>();


        public enum LicenseTypeEnum { NodeLocked, Floating };


        public LicenseFeature(string content)
        {
            _contents = content;
            parse();

        }


        public string Feature
        {
            get
            {
                return _feature;
            }

        }



        public LicenseTypeEnum LicenseType
        {
            get
            {
                return _type;
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }


        }

        public string Vendor
        {
            get
            {
                return _vendor;
            }
        }

        public DateTime Expiration
        {
            get
            {
                return _expiration;
            }
        }

        public bool IsUserBased
        {
            get
            {
                return _isUserBased;
            }
        }

        public bool IsHostBased
        {
            get
            {
                return _isHostBased;
            }
        }

        /// <summary>
        /// Returns true if this license requires a FLEXlm options file
        /// </summary>
        public bool RequiresOptionFile
        {
            get
            {
                return (_isHostBased || _isUserBased);
            }
        }

        /// <summary>
        /// Get the "OPTIONS=SUPERSEDE" section of the license, if it exists.
        /// Return null otherwise
        /// </summary>
        public string Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Return the specific lines from the license file that comprise this feature
        /// </summary>
        public string Contents
        {
            get
            {
                return _contents;
            }
        }


        public override string ToString()
        {

            var _ret = string.Format("Feature: {0} Version: {1} Type: {2}", _feature, _version, this._type);
            // Example: a floating feature F, version 1.0, count 5, HOST_BASED gives "Feature: F
            // Version: 1.0 Type: Floating Qty: 5 (HOST BASED)".
            if (_type == LicenseTypeEnum.Floating)
            {
                _ret += " Qty: " + _quantity.ToString();
            }
            if (this._isHostBased == true)
            {
                _ret += " (HOST BASED)";
            }
            if (this._isUserBased == true)
            {
                _ret += " (USER BASED)";
            }


            return _ret;
        }



        private void parse()
        {
            // Tokens are positional: type, then vendor and feature for a LICENSE line but feature and
            // vendor for FEATURE/INCREMENT/UPGRADE, then version, expiration, count; fewer than six
            // tokens throws IndexOutOfRangeException.
            var s = simplify(_contents);
            var _split = s.Split(new char[] { ' ' });

            _featureType = _split[0];
            var _vendorFirst = _featureType.ToUpper() == "LICENSE";
            _vendor = _split[_vendorFirst ? 1 : 2];
            _feature = _split[_vendorFirst ? 2 : 1];
            _version = _split[3];

            var _exp = _split[4];
            // A date that does not parse, such as the word permanent, leaves Expiration at
            // DateTime.MinValue.
            DateTime.TryParse(_exp, out _expiration);

            // UNCOUNTED marks a node-locked feature; any other count makes it Floating, even one
            // that fails to parse.
            if (_split[5].ToUpper() == "UNCOUNTED")
            {
                this._quantity = -1;
                this._type = LicenseTypeEnum.NodeLocked;
            }
            else
            {
                var _qty = _split[5];
                int.TryParse(_qty, out this._quantity);
                this._type = LicenseTypeEnum.Floating;
            }

            // The checks are not exclusive and compare upper-cased tokens, but extractValue reads
            // the original token, so values keep their case; a repeated key keeps its last value.
            for (int i = 6; i < _split.Length; i++)
            {
                if(_split[i].ToUpper().StartsWith("SIG=") == true)
                {
                    this._sign = extractValue(_split[i]);
                }
                // A prefix match, so HOSTID=... and any other token beginning with HOSTID are
                // taken.
                if (_split[i].ToUpper().StartsWith("HOSTID") == true)
                {
                    this._hostID = extractValue(_split[i]);
                }
                if (_split[i].ToUpper() == "USER_BASED")
                {
                    this._isUserBased = true;
                }
                if (_split[i].ToUpper() == "HOST_BASED")
                {
                    this._isHostBased = true;
                }
                if (_split[i].ToUpper() == "TS_OK")
                {
                    this._terminalServerOK = true;
                }
                if (_split[i].ToUpper().StartsWith("OPTIONS=")== true)
                {
                    this._options = extractValue(_split[i]);
                }

                this._otherOptions.Add(_split[i].ToUpper());

            }
        }

        /// <summary>
        /// Given KEY=VALUE, return only the VALUE after parsing the string
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private string extractValue(string content)
        {
            
            // Cuts at the first '=': OPTIONS=SUPERSEDE=x gives SUPERSEDE=x; with no '=' IndexOf
            // gives -1 and the whole token comes back.
            var _pos = content.IndexOf('=');
            return content.Substring(_pos + 1);
        }

        private string simplify(string s)
        {
            // Removing backslashes joins continued lines; removing Environment.NewLine drops only
            // that exact sequence, so a lone CR or LF stays in the text.
            var ret = s.Replace("\\", "");
            ret = ret.Replace("\t", " ");
            ret = ret.Replace(Environment.NewLine, "");
            var _done = false;
            // Halving passes repeat until no double space remains: four spaces become two, then
            // one. Leading and trailing blanks are kept, so a leading blank gives an empty first
            // token.
            while (_done == false)
            {
                if (ret.IndexOf("  ") >= 0)
                {
                    ret = ret.Replace("  ", " ");
                }
                else
                {
                    _done = true;
                }
            }
            return ret;
        }




    }
}
