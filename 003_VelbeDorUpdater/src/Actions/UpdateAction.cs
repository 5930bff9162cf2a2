/*
 * Base of the manifest actions: subclasses implement TestReady and Execute and share the
 * ShouldExecute, IsVital and IsExecuted flags. replaceTokens expands path tokens in a fixed order:
 * program folder, common application data, IIS root, registry searches, registry values, update
 * folder, then environment variables. All actions share the static state: _TempFolder is set
 * through SetTempFolder, _ProgLocation is filled by the first constructor, and the IIS root is
 * looked up once and cached. Registry reads go to HKEY_LOCAL_MACHINE only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VelbeDor.Updater.Actions
{
	internal abstract class UpdateAction
	{
		/// <summary>
		/// Affects later token expansions and the UPDATEFOLDER variable given to scripts; results
		/// produced earlier keep the old value.
		/// </summary>
		internal static void SetTempFolder(string folder)
		{
			_TempFolder = folder;
        }

		/// <summary>
		/// Defaults to the system temp folder.
		/// </summary>
		protected static string _TempFolder = Path.GetTempPath();
		private static string _ProgLocation;
		private static string _IISLocation;
		public UpdateAction()
		{
			// Set once, by the first action built. replaceTokens reads it, so expansion depends on
			// an action having been constructed first.
			if (_ProgLocation == null)
			{
				_ProgLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}

		}

		protected static string replaceTokens(string filename)
		{
			string retVal = filename;
			// Token names are matched case-sensitively, so [proglocation] is left as it is.
			retVal = retVal.Replace("[ProgLocation]", _ProgLocation);
			retVal = retVal.Replace("[CommonApplicationData]", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
			//if it uses the IIS root we lookup the IIS root folder and then replace it.  Otherwise we don't compute it
			if (retVal.Contains("[IISROOT]"))
			{
				if (_IISLocation==null)
                {
					// A failed lookup caches an empty string, so later [IISROOT] tokens also
					// become empty.
					_IISLocation = lookupIISRoot();
				}
				retVal = retVal.Replace("[IISROOT]", _IISLocation);
			}
			// The trigger test is case-sensitive even though the search regex ignores case, so
			// only the upper-case form of the token starts a search.
			if (retVal.Contains("[REGSEARCH:"))
			{
				retVal = parseRegistry(retVal);
			}
			if (retVal.Contains("[REGVALUE:"))
			{
				retVal = parseRegistryValue(retVal);
			}
            if (retVal.Contains("[UPDATEFOLDER]"))
            {
				retVal = retVal.Replace("[UPDATEFOLDER]", _TempFolder);
            }
            if (retVal.Contains("%"))
            {
				// Runs last, so %VAR% text returned from the registry is expanded too.
				retVal = Environment.ExpandEnvironmentVariables(retVal);
            }
			return retVal;
        }

		private static string lookupIISRoot()
        {
            try
            {
				// A missing key makes OpenSubKey return null; the exception that follows lands in
				// the catch and yields an empty root.
				object ret = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp").GetValue("PathWWWRoot");
				return ret.ToString();
			}
			catch(Exception iisError)
            {
				Logger.WriteLine("Unable to get the IIS Root Folder..." + iisError.GetType().Name + ": " + iisError.Message);
				return string.Empty;
			}
        }
		private static string parseRegistry(string input)
		{
			Logger.WriteLine("  Looking for: " + input);
			// The token form is [RegSearch:keyPath:matchValue:resultName], where keyPath may hold
			// a * and ends with .valueName.
			Regex regVal = new Regex(@"\[RegSearch:([^:\]]+):([^:\]]+):([^\]]+)\]", RegexOptions.IgnoreCase);
			MatchCollection mc = regVal.Matches(input);
			if (mc.Count > 0)
			{

				foreach (Match m in mc)
				{
					string path = m.Groups[1].Value;
					string findValue = m.Groups[2].Value;
					string resultVal = m.Groups[3].Value;
					string regPath = path;
					if (regPath.Contains("."))
					{
						regPath = regPath.Substring(0, regPath.IndexOf("."));
					}
					if (regPath.Contains("*"))
					{
						regPath = regPath.Substring(0, regPath.IndexOf('*'));
					}
					regPath = regPath.Trim(new char[] { '\\' });
					// Example: [REGSEARCH:SOFTWARE\X\*.Name:app:Dir] reads SOFTWARE\X and two
					// levels below it. If SOFTWARE\X\A1.Name equals App in any case, finalPath is
					// SOFTWARE\X\A1.Dir, and that value replaces the whole token.
					Dictionary<string, object> keys = getRegistry(regPath, 0);
					//if regPath found a wildcard then transpose this into a registry search with a wildcard to match keys
					Regex regPatWithWC = new Regex(Regex.Escape(path).Replace(@"\*", "(.+)"), RegexOptions.IgnoreCase);
					foreach (KeyValuePair<string, object> k in keys)
					{
						if (regPatWithWC.IsMatch(k.Key))
						{
							Logger.WriteLine("    Potential Match => " + k.Key);
							//if the value we found matches the substring we are looking for
							if (k.Value!= null && k.Value.ToString().ToUpper() == findValue.ToUpper())
							{
								//trim to the path
								string finalPath = k.Key.Substring(0, k.Key.LastIndexOf('.'));
								//append what we want to find
								finalPath = finalPath + "." + resultVal;

								Logger.WriteLine("    Now looking at: " + finalPath);

								if (keys.ContainsKey(finalPath))
								{
									string finalVal = keys[finalPath].ToString();
									string finalInput = input.Replace(m.Value, finalVal);
									Logger.WriteLine("    Found " + m.Value + " = " + finalVal);
									// Returns at the first hit, so only one search token per
									// string is resolved.
									return finalInput;
								}
							}
						}
					}
				}
			}
			Logger.WriteLine("Did not find: " + input);
			// When nothing resolves, the text comes back with the token still in it.
			return input;
		}    
		private static string parseRegistryValue(string input)
		{
			Logger.WriteLine("  Looking for: " + input);
			// The token form is [RegValue:keyPath:valueName]. Every token found is replaced, and
			// unresolved ones stay in the text.
			Regex regVal = new Regex(@"\[RegValue:([^:]+):([^\]]+)\]", RegexOptions.IgnoreCase);
			MatchCollection mc = regVal.Matches(input);
			string finalInput = input;
			if (mc.Count > 0)
			{
				foreach (Match m in mc)
				{
					string tokenFind = m.Groups[0].Value;
					string regPath = m.Groups[1].Value;
					string lookForStr = m.Groups[2].Value;
					var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
					if (key == null)
					{
						Logger.WriteLine("Did not find registry: " + regPath);
					}
					else
					{
						object actualVal = key.GetValue(lookForStr);
						if (actualVal == null)
						{
							Logger.WriteLine("Found registry key " + regPath + " but did not find value " + lookForStr);
						}
						else
						{
							finalInput = finalInput.Replace(tokenFind, actualVal.ToString());
						}
						key.Close();
					}
				}
			}
			else
			{
				Logger.WriteLine("Did not find: " + input);
			}

			return finalInput;
		}

		/// <summary>
		/// Flattens a key's values into a dictionary keyed keyPath.valueName, recursing into
		/// subkeys.
		/// </summary>
		private static Dictionary<string, object> getRegistry(string topkey, int depth)
		{
			Dictionary<string, object> retVal = new Dictionary<string, object>();
			// Depths 0 to 2 are read: the key itself and two levels below it.
			if (depth > 2)
			{
				return retVal;
			}
			// Any error, such as a missing or denied key, returns whatever was collected so far.
			try
			{
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(topkey);
				string[] valueNames = key.GetValueNames();
				if (valueNames != null || valueNames.Length != 0)
				{
					foreach (string valName in valueNames)
					{
						retVal.Add(topkey + "." + valName, key.GetValue(valName));
					}
				}
				string[] subKeyNames = key.GetSubKeyNames();
				if (subKeyNames != null && subKeyNames.Length != 0)
				{
					foreach (string subName in subKeyNames)
					{
						var childKeys = getRegistry(topkey + "\\" + subName, depth + 1);
						if (childKeys != null && childKeys.Count > 0)
						{
							foreach (KeyValuePair<string, object> kPair in childKeys)
							{
								retVal.Add(kPair.Key, kPair.Value);
							}
						}
					}
				}
				key.Close();

			}
			catch
			{
				//registry access not allowed
			}
			return retVal;
		}

		/// <summary>
		/// Decides whether the action should run and stores the answer in ShouldExecute.
		/// </summary>
		internal abstract bool TestReady();
		/// <summary>
		/// Performs the action; subclasses differ on whether failures throw or return false.
		/// </summary>
		internal abstract bool Execute();
		internal string TypeName { get; private set; } 
		internal bool ShouldExecute { get; set; }
		internal bool IsVital { get; set; }
		internal bool IsExecuted { get; set; }
	}
}
