/*
 * Loads and describes an update package. CreateFromLocation accepts a local path or an absolute
 * URL and downloads remote packages to the temp folder. It checks the package hash against the
 * published value, then extracts the zip into a fresh temp folder and builds a Manifest from the
 * Manifest.xml found there. The private constructor parses that XML into six action lists,
 * skipping any element whose enclosing condition element fails. Callers then run Validate and
 * TestReady, which each walk the lists in the same fixed order. RequiresAdmin comes from the
 * update element's attribute and is also forced on when any service action is loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using VelbeDor.Updater.Actions;
using VelbeDor.Updater.Check;
using Ionic.Zip;

namespace VelbeDor.Updater
{
    class Manifest
    {
        #region Locals

        /// <summary>
        /// Folder the package was extracted into. Validate passes it to every file action as its
        /// source location.
        /// </summary>
        internal string Location
        {
            get;
            set;
        }

        internal string ManifestXML
        {
            get;
            set;
        }

        internal IList<FileAction> Files
        {
            get;
            set;
        }

        internal IList<ScriptAction> Scripts
        {
            get;
            set;
        }

        internal IList<ServiceAction> Services
        {
            get;
            set;
        }
        internal IList<ExecutableAction> Executables
        {
            get;
            set;
        }

        internal IList<RunningProcess> RunningProcessChecks
        {
            get;
            set;
        }

        internal IList<ShowMessageAction> Messages
        {
            get;
            set;
        }
        /// <summary>
        /// RequiresAdmin is reset to false before readFile runs because readFile can only raise it
        /// to true; setting it afterwards would discard the XML's request. HashValidated starts
        /// false and only the factory turns it on.
        /// </summary>
        private Manifest(string appName, string folder)
        {
            this.ManifestXML = Path.Combine(folder, "Manifest.xml");
            if (!File.Exists(this.ManifestXML))
            {
                throw new FileNotFoundException("The Manifest XML is missing! " + this.ManifestXML);
            }

            this.Location = folder;
            this.RequiresAdmin = false;
            HashValidated = false;
            this.readFile();
        }

        internal static Manifest CreateFromLocation(string appName, string location, string hash)
        {
            Uri uri = null;
            if (!Uri.TryCreate(location, UriKind.Absolute, out uri) || uri.IsFile)
            {
                if (!File.Exists(location))
                {
                    throw new FileNotFoundException("The manifest file: " + location + " does not exist?");
                }
            }
            else
            {
                location = downloadUrl(location);
            }
            var calcHash = Controller.CalculateHash(location);
            if (hash == null)
            {
                throw new System.Security.SecurityException("The update source has no hash data? This is now required for security purposes.");
            }
            if (calcHash != hash)
            {
                throw new System.Security.SecurityException("The hash of the downloaded update does not match the published value? (" + hash + " vs. "+ calcHash + "). QUITTING!");
            }
            var temp = unzipTemp(appName, location);


            if (!File.Exists(Path.Combine(temp, "Manifest.xml")))
            {
                throw new FileNotFoundException("The manifest file XML is missing! Temp: "+temp);
            }
            // The private setter lets this initializer mark the manifest as hash-checked.
            // Manifests built any other way keep false.
            return new Manifest(appName, temp)
            {
                HashValidated = true
            };
        }

        /// <summary>
        /// Output folder is temp + appName + "Update" + ticks. For example, appName "Foo" gives a
        /// folder like %TEMP%\FooUpdate638000000000000000, so each run gets its own folder. Files
        /// already present there are overwritten without prompting.
        /// </summary>
        private static string unzipTemp(string appName, string zipFile)
        {
            string outputDir = Path.Combine(Path.GetTempPath(), appName + "Update" + DateTime.Now.Ticks.ToString());

            using (ZipFile zip = new ZipFile(zipFile))
            {
                zip.ExtractAll(outputDir, ExtractExistingFileAction.OverwriteSilently);
            }

            return outputDir;
        }

        private static string downloadUrl(string url)
        {
            Uri uri = null;
            Uri.TryCreate(url, UriKind.Absolute, out uri);
            string fileName = uri.Segments.Last();
            fileName = Path.Combine(Path.GetTempPath(), fileName);

            using (System.Net.WebClient webClient = new System.Net.WebClient())
            {
                webClient.DownloadFile(url, fileName);
            }
            return fileName;
        }
        #endregion

        /// <summary>
        /// Runs Validate on each action, passing this manifest, in the order files, executables,
        /// scripts, services, running-process checks, messages. A null list is skipped. Each file
        /// action has its source location rewritten to the extraction folder right after its own
        /// validation.
        /// </summary>
        internal void Validate()
        {
            if (this.Files != null)
            {
                foreach (var f in this.Files)
                {
                    f.Validate(this);
                    f.UpdateSourceLocation(this.Location);
                }
            }
            if (this.Executables != null)
            {
                foreach (var f in this.Executables)
                {
                    f.Validate(this);
                }
            }
            if (this.Scripts != null)
            {
                foreach (var f in this.Scripts)
                {
                    f.Validate(this);
                }
            }
            if (this.Services != null)
            {
                foreach (var f in this.Services)
                {
                    f.Validate(this);
                }
            }
            if (this.RunningProcessChecks != null)
            {
                foreach (var f in this.RunningProcessChecks)
                {
                    f.Validate(this);
                }
            }
            if (this.Messages != null)
            {
                foreach (var f in this.Messages)
                {
                    f.Validate(this);
                }
            }
        }

        /// <summary>
        /// Asks every action whether it is ready, in the same order as Validate. A failure surfaces
        /// however each action's TestReady reports it.
        /// </summary>
        internal void TestReady()
        {
            if (this.Files != null)
            {
                foreach (var f in this.Files)
                {
                    f.TestReady();
                }
            }
            if (this.Executables != null)
            {
                foreach (var f in this.Executables)
                {
                    f.TestReady();
                }
            }
            if (this.Scripts != null)
            {
                foreach (var f in this.Scripts)
                {
                    f.TestReady();
                }
            }
            if (this.Services != null)
            {
                foreach (var f in this.Services)
                {
                    f.TestReady();
                }
            }
            if (this.RunningProcessChecks != null)
            {
                foreach (var f in this.RunningProcessChecks)
                {
                    f.TestReady();
                }
            }
            if (this.Messages != null)
            {
                foreach (var f in this.Messages)
                {
                    f.TestReady();
                }
            }
        }

        #region NewReader

        /// <summary>
        /// Reads the XML through a file URI. Only the first update element's requiresAdmin
        /// attribute is checked: "true" or "yes" in any case sets it, and any other value leaves it
        /// false. All six lists are created fresh before parsing, so none is null afterwards, even
        /// when the XML has no matching elements. Descendants finds elements at any depth, so each
        /// list keeps document order for its own element kind.
        /// </summary>
        private void readFile()
        {
            XDocument x = XDocument.Load(new Uri(ManifestXML).ToString());
            var node = x.Descendants("update").FirstOrDefault();
            if ((node != null) && node.HasAttributes)
            {
                var att = node.Attributes("requiresAdmin").FirstOrDefault();
                if (att != null)
                {
                    if (att.Value.ToUpper() == "TRUE" || att.Value.ToUpper() == "YES" )
                    {
                        this.RequiresAdmin = true;
                    }
                }
            }

            this.Files = new List<FileAction>();
            this.Scripts = new List<ScriptAction>();
            this.Services = new List<ServiceAction>();
            this.Executables = new List<ExecutableAction>();
            this.RunningProcessChecks = new List<RunningProcess>();
            this.Messages = new List<ShowMessageAction>();

            foreach (var el in x.Descendants("file"))
            {
                if (canProcess(el))
                {
                    this.Files.Add(FileAction.CreateFromXML(el));
                }
            }
            foreach (var el in x.Descendants("script"))
            {
                if (canProcess(el))
                {
                    this.Scripts.Add(ScriptAction.CreateFromXML(el));
                }
            }
            foreach (var el in x.Descendants("executable"))
            {
                if (canProcess(el))
                {
                    this.Executables.Add(ExecutableAction.CreateFromXML(el));
                }
            }
            foreach (var el in x.Descendants("service"))
            {
                if (canProcess(el))
                {
                    this.Services.Add(ServiceAction.CreateFromXML(el));
                }
            }
            // Any service element that passes its condition forces admin rights, even if the
            // update element did not ask for them.
            if(this.Services.Count>0)
            {
                RequiresAdmin = true;
            }
            foreach (var el in x.Descendants("showMessage"))
            {
                if (canProcess(el))
                {
                    this.Messages.Add(ShowMessageAction.CreateFromXML(el));
                }
            }

            // Running-process elements are added without the condition check, so they load even
            // when wrapped in a failing condition.
            foreach (var el in x.Descendants("runningProcess"))
            {

                this.RunningProcessChecks.Add(RunningProcess.CreateFromXML(el));

            }

        }

        /// <summary>
        /// Only the direct parent is examined, compared by local name in any case. An operation
        /// nested two levels inside conditions is judged by the innermost one alone. The decision
        /// is logged together with the condition element's XML.
        /// </summary>
        private bool canProcess(XElement topLevelOp)
        {
            var p = topLevelOp.Parent;
            if (p != null && p.Name.LocalName.ToUpper() == "CONDITION")
            {
                
                bool bPass = passesCondition(p);
                Logger.WriteLine(" => Condition " + p.ToString() + " Result: " + bPass.ToString());
                return bPass;
            }
            return true;
        }

        /// <summary>
        /// A condition with no attributes always passes. One with attributes but no type, or an
        /// unrecognized type, fails because bRet stays false. Each branch also fails when the
        /// attributes it needs are missing.
        /// </summary>
        private bool passesCondition(XElement parent)
        {
            bool bRet = false;
            if (!parent.HasAttributes)
            {
                bRet = true;
            }
            else
            {
                var type  =parent.Attributes("type").FirstOrDefault();
                if (type != null)
                {
                    switch (type.Value.ToUpper())
                    {
                        // Needs action, key and root; only action EXISTS can pass. Root HKLM opens
                        // LocalMachine, and every other root value falls back to CurrentUser. With
                        // a value attribute the named value must also exist under the key; without
                        // one, the key's existence is enough.
                        case "REGISTRY":
                            {
                                var action = parent.Attributes("action").FirstOrDefault();
                                var keyName = parent.Attributes("key").FirstOrDefault();
                                var root = parent.Attributes("root").FirstOrDefault();
                                var valueName = parent.Attributes("value").FirstOrDefault();
                                if (action != null && keyName != null && root != null)
                                {
                                    if (action.Value.ToUpper() == "EXISTS")
                                    {
                                        Microsoft.Win32.RegistryKey rk;
                                        if (root.Value.ToUpper() == "HKLM")
                                        {
                                            rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName.Value);
                                        }
                                        else
                                        {
                                            rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName.Value);
                                        }
                                        if (rk != null)
                                        {
                                            if (valueName != null)
                                            {
                                                if (rk.GetValue(valueName.Value) != null)
                                                {
                                                    bRet = true;
                                                }
                                            }
                                            else
                                            {
                                                bRet = true;
                                            }
                                            rk.Close();
                                        }
                                    }
                                }
                                break;
                            }
                        // The key attribute holds the file path. NOTEXISTS passes when the file is
                        // absent, and any other action value passes when it is present.
                        case "FILE":
                            {
                                var action = parent.Attributes("action").FirstOrDefault();
                                var fileName = parent.Attributes("key").FirstOrDefault();
                                if (action != null && fileName != null)
                                {
                                    if (action.Value.ToUpper() == "NOTEXISTS")
                                    {
                                        bRet = !File.Exists(fileName.Value);
                                    }
                                    else
                                    {
                                        bRet = File.Exists(fileName.Value);
                                    }
                                }
                                break;
                            }
                        // Same rule as FILE, applied to a directory path in key.
                        case "DIRECTORY":
                            {
                                var action = parent.Attributes("action").FirstOrDefault();
                                var dir = parent.Attributes("key").FirstOrDefault();
                                if (action != null && dir != null)
                                {
                                    if (action.Value.ToUpper() == "NOTEXISTS")
                                    {
                                        bRet = !Directory.Exists(dir.Value);
                                    }
                                    else
                                    {
                                        bRet = Directory.Exists(dir.Value);
                                    }
                                }
                                break;
                            }
                        // key lists process names separated by "|", e.g. "app|helper". Each name
                        // is looked up with GetProcessesByName and the results are pooled. PROCESS
                        // keeps only processes in the current session, while PROCESSANYSESSION
                        // counts every session. Example: 3 matches with 1 in this session logs a
                        // difference of 2 and counts 1. NOTEXISTS passes on a count of 0; any
                        // other action passes on a count of 1 or more.
                        case "PROCESS":
                        case "PROCESSANYSESSION":
                            {
                                var action = parent.Attributes("action").FirstOrDefault();
                                var procList = parent.Attributes("key").FirstOrDefault();
                                if (action != null && procList != null)
                                {
                                    
                                    List<System.Diagnostics.Process> listProcs = new List<System.Diagnostics.Process>();
                                    var procs = procList.Value.Split('|');
                                    for (int i = 0; i < procs.Length; i++)
                                    {
                                        string sProc = procs[i];
                                        var listProcsLocal = System.Diagnostics.Process.GetProcessesByName(sProc);
                                        if (listProcsLocal != null && listProcsLocal.Length > 0)
                                        {
                                            listProcs.AddRange(listProcsLocal);
                                        }
                                    }

                                    int diff = listProcs.Count; 
                                    if (type.Value.ToUpper() == "PROCESS")
                                    {
                                        listProcs = listProcs.Where(p => p.SessionId == System.Diagnostics.Process.GetCurrentProcess().SessionId).ToList();
                                        diff -= listProcs.Count;
                                        if(diff!=0)
                                        {
                                            Logger.WriteLine(" => NOTE: difference of " + diff.ToString() + " between insession matching processes and all processes?");
                                        }
                                    }
                                    Logger.WriteLine(" => " + listProcs.Count.ToString() + " matching processes for " + procList.Value);
                                    if (action.Value.ToUpper() == "NOTEXISTS")
                                    {
                                        bRet = listProcs.Count == 0;
                                    }
                                    else
                                    {
                                        bRet = listProcs.Count > 0;
                                    }
                                }
                                break;
                            }
                    }
                }

            }
            return bRet;
        }
        #endregion

        /// <summary>
        /// True only for manifests returned by CreateFromLocation after the hash check succeeded.
        /// </summary>
        internal bool HashValidated
        {
            get;
            private set;
        }
        /// <summary>
        /// Set by the update element's requiresAdmin attribute or by the presence of any service
        /// action.
        /// </summary>
        internal bool RequiresAdmin
        {
            get;
            set;
        }

    }
}
