/*
 * Carries out one file step of an update manifest. The action is built from an XML element,
 * checked against the manifest folder, asked by TestReady whether to run, then executed by moving
 * the staged file over the target or deleting it. Path tokens are expanded and unsafe targets
 * rejected while parsing. TestReady must run before Execute, because it sets TargetExists and
 * ShouldExecute, which Execute relies on. A file named like the running updater is handed to
 * Controller.QueueSelfUpdate instead of being moved. Execute carries the old file's access rules
 * over to the new one, or grants Everyone read and execute on a new file.
 */
using VelbeDor.Updater.Utils;
using System;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Reflection;

namespace VelbeDor.Updater.Actions
{
	internal class FileAction : UpdateAction
	{
		internal enum FileActionEnum
		{
			/// <summary>
			/// The If variants decide in TestReady. The Update-only ones never create a missing
			/// target, and a vital UpdateIfNewer throws instead; the AddUpdate ones may create it.
			/// </summary>
			AddUpdate, AddUpdateIfNotExist, AddUpdateIfNewer, UpdateIfNewer, AddUpdateIfDifferent, UpdateIfDifferent, DeleteIfExist
		}

		private static string _IISLocation;

		internal string Path { get; set; }
		internal FileActionEnum Action { get; set; }
		/// <summary>
		/// Set by TestReady and read by Execute to decide whether the old file must be deleted
		/// first.
		/// </summary>
		internal bool TargetExists { get; set; }
		/// <summary>
		/// A relative name inside the update package until UpdateSourceLocation prefixes a folder;
		/// Execute moves from this path as it stands.
		/// </summary>
		internal string SourcePath { get; set; }
		internal string BackupPath { get; set; }

		internal FileAction() : base()
		{
			// Vital by default, so Execute rethrows failures unless the manifest sets IsVital to
			// false.
			IsVital = true;
			IsExecuted = false;
			Action = FileActionEnum.AddUpdate;
		}

		internal static FileAction CreateFromXML(XElement elem)
		{
			FileAction aNew = new FileAction();
			aNew.Path = elem.Attribute("path").Value;

			// Tokens are expanded first so the checks below see the final path.
			aNew.Path = replaceTokens(aNew.Path);

			Regex reg = new Regex(@"\.\.");
			// Counts '..' occurrences: [ProgLocation]\..\Data\a.dll has one and passes, while
			// ..\..\a.dll has two and throws.
			if (reg.Matches(aNew.Path).Count > 1)
			{
				throw new ArgumentException("An update file path cannot have more than one parent folder level reference, for security reasons.");
			}
			// This is a case-insensitive substring test, so the Windows folder path appearing
			// anywhere in the target rejects it.
			string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
			// Under Mono there is no Windows folder: the empty name would match every path.
			if (windowsFolder.Length > 0 && aNew.Path.ToUpper().Contains(windowsFolder.ToUpper()))
			{
				throw new ArgumentException("An update file path cannot update the windows folder!");
			}

			FileActionEnum fAction = FileActionEnum.AddUpdate;
			string sVal = elem.Attribute("action").Value;
			// No ignoreCase here, so the attribute must match an enum name exactly, e.g.
			// AddUpdateIfNewer.
			if (!Enum.TryParse(sVal, out fAction))
			{
				throw new ArgumentException("The Manifest File Action: " + sVal + " is unexpected!");
			}
			aNew.Action = fAction;

			XAttribute sourceAttrib = elem.Attributes().FirstOrDefault(a => a.Name == "source");
			if (sourceAttrib != null)
			{
				aNew.SourcePath = sourceAttrib.Value;
			}
			else
			{
				// Without a source attribute the target's file name is used, e.g. path
				// C:\App\bin\a.dll gives source a.dll.
				aNew.SourcePath = System.IO.Path.GetFileName(aNew.Path);
			}
			XAttribute vitalAttrib = elem.Attributes().FirstOrDefault(a => a.Name == "IsVital");
			if (vitalAttrib != null)
			{
				// bool.Parse accepts true or false in any letter case and throws FormatException
				// on other text.
				aNew.IsVital = bool.Parse(vitalAttrib.Value) || vitalAttrib.Value.ToUpperInvariant() == "TRUE";
			}

			return aNew;
		}

		internal void Validate(Manifest mf)
		{
			if (this.Action == FileActionEnum.DeleteIfExist)
			{
				return;
			}
			// Delete actions return above and need no source. Every other action requires its
			// source under the manifest folder, and a missing one throws before anything runs.
			string checkSource = System.IO.Path.Combine(mf.Location, this.SourcePath);
			if (!File.Exists(checkSource))
			{
				throw new FileNotFoundException("The specified file action: " + this + " is missing the source file: " + checkSource);
			}
		}

		internal override bool TestReady()
		{
			TargetExists = File.Exists(Path);

			switch (Action)
			{
				case FileActionEnum.AddUpdate:
					ShouldExecute = true;
					break;
				case FileActionEnum.AddUpdateIfNotExist:
					ShouldExecute = !TargetExists;
					break;
				case FileActionEnum.UpdateIfDifferent:
					// A missing target means no run, so this variant never creates a file.
					ShouldExecute = this.TargetExists && Controller.IsSourceDifferent(SourcePath, Path);
					break;
				case FileActionEnum.AddUpdateIfDifferent:
					ShouldExecute = Controller.IsSourceDifferent(SourcePath, Path);
					break;
				case FileActionEnum.AddUpdateIfNewer:
					ShouldExecute = Controller.IsSourceNewer(SourcePath, Path);
					break;
				case FileActionEnum.UpdateIfNewer:
					// A vital UpdateIfNewer treats a missing target as a broken install and
					// throws; a non-vital one just skips it.
					if (IsVital)
					{
						//if the target file doesn't exist and this is set to UpdateIfNewer then we should fail
						if (!File.Exists(this.Path))
						{
							throw new FileNotFoundException("An existing file was expected here: " + Path + " - please confirm the installed software!");
						}
						ShouldExecute = Controller.IsSourceNewer(SourcePath, Path);
					}
					else
					{
						//not a vital file.. proceeed
						if (!this.TargetExists)
						{
							ShouldExecute = false;
						}
						if (TargetExists)
						{
							ShouldExecute = Controller.IsSourceNewer(SourcePath, Path);
						}
					}
					break;
				case FileActionEnum.DeleteIfExist:
					ShouldExecute = TargetExists;
					break;
			}
			// A source named like the updater's own assembly, ignoring case and folder, is queued
			// for self-update here while ShouldExecute is still returned.
			if (ShouldExecute && (System.IO.Path.GetFileName(SourcePath).ToUpper() == _UpdaterFilename.ToUpper()))
			{
				Controller.AddToLog("Detected a replacement of the updater. Queued.");
				Controller.QueueSelfUpdate(SourcePath);
			}
			return ShouldExecute;
		}

		internal void UpdateSourceLocation(string location)
        {
			// Only a trailing backslash goes: the leading ones of a share (\\server\share) stay.
			string tmpLocation = location.TrimEnd(new char[] { '\\' });
			this.SourcePath = System.IO.Path.Combine(tmpLocation, this.SourcePath);
		}

		internal string GetBackupFile(string backupFolder, string sourceFolder)
		{
			//I need the relative path from source
			if (SourcePath.ToUpper().StartsWith(sourceFolder.ToUpper()))
			{
				string relPath = SourcePath.Substring(sourceFolder.Length);
				// Under Mono the separator is '/': a leading one would root the backup at '/'.
				relPath = relPath.Trim(new char[] { '\\', System.IO.Path.DirectorySeparatorChar });
				return System.IO.Path.Combine(backupFolder, relPath);
			}
			else
			{
				return System.IO.Path.Combine(backupFolder, System.IO.Path.GetFileName(this.SourcePath));
			}
		}

		internal override bool Execute()
		{
			try
			{
				string sourceFilename = System.IO.Path.GetFileName(SourcePath);
				// A self-replacement is queued and reported as success without touching the
				// target.
				if (sourceFilename.ToUpper() == _UpdaterFilename.ToUpper())
				{
					Controller.AddToLog("Detected a replacement of the updater. Queued.");
					Controller.QueueSelfUpdate(SourcePath);
					return true;
				}

				FileSecurity fs = null;
				if (TargetExists)
				{
					// The access rules are copied before the delete, while the old file still
					// exists.
					fs = getFileSecurity(Path);
					// Clearing the attributes lets a read-only target be deleted.
					File.SetAttributes(Path, FileAttributes.Normal);
					// The old file goes first, because File.Move throws when the destination
					// already exists.
					File.Delete(Path);
				}
				// For DeleteIfExist the work ends here, and a missing target still counts as
				// success.
				if (Action == FileActionEnum.DeleteIfExist)
				{
					return true;
				}
				string parentFolder = System.IO.Path.GetDirectoryName(Path);
				//SourcePath is overwritten with the fullpath
				if (!Directory.Exists(parentFolder))
				{
					Directory.CreateDirectory(parentFolder);
				}
				// The staged file is moved, not copied, so afterwards it is gone from the package
				// folder.
				File.Move(SourcePath, Path);

				try
				{
				// A replaced file gets its old access rules back; a new file gets Everyone read
				// and execute added to what it inherits.
				if (fs != null)
				{
					File.SetAccessControl(Path, fs);
				}
				else
				{
					fs = File.GetAccessControl(Path);
					fs.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, AccessControlType.Allow));
					File.SetAccessControl(Path, fs);
				}
				}
				catch (PlatformNotSupportedException)
				{
					// Mono has no file ACLs: the file keeps the permissions it was created with.
				}

				Controller.AddToLog(this.ToString() + ": SUCCESS");
				this.IsExecuted = true;
				return true;
			}
			catch (UnauthorizedAccessException uae)
			{
				// Access errors are always rethrown, whatever IsVital says.
				this.IsExecuted = false;
				Controller.AddToLog("Error updating file", uae);
				throw;
			}
			catch (Exception ex)
			{
				this.IsExecuted = false;
				Controller.AddToLog("Error updating file", ex);
				// Other failures stop the update only for vital actions; otherwise Execute returns
				// false.
				if (IsVital)
				{
					throw;
				}
			}
			return false;
		}

		public override string ToString()
		{
			// Example: AddUpdate: a.dll.
			return Action.ToString() + ": " + System.IO.Path.GetFileName(this.Path);
		}

		private void removeReadOnly(string filename)
		{
		}
		/// <summary>
		/// Copies only the access section into a fresh FileSecurity through its SDDL text, so owner
		/// and audit settings are not carried over. It returns null when the file is missing or the
		/// platform has no ACLs.
		/// </summary>
		private FileSecurity getFileSecurity(string filename)
		{
			if (!File.Exists(filename))
			{
				return null;
			}
			FileSecurity secInfo;
			try
			{
				secInfo = File.GetAccessControl(Path);
			}
			catch (PlatformNotSupportedException)
			{
				return null;
			}

			FileSecurity iSec = new FileSecurity();

			string ssd = secInfo.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
			iSec.SetSecurityDescriptorSddlForm(ssd, AccessControlSections.Access);

			return iSec;
		}
		/// <summary>
		/// Compared with each source's file name to spot a replacement of the updater itself.
		/// </summary>
		private static string _UpdaterFilename = System.IO.Path.GetFileName(Assembly.GetExecutingAssembly().Location);

	}

}
