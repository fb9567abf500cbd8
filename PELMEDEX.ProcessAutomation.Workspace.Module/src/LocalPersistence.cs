/*
 * Keeps flow members and workspace files as raw byte blobs in one per-user folder under the local
 * application data directory. Member files are named from the member's Id and Version, while
 * workspace files use a caller-supplied file name. GetLocalPath builds that folder path and
 * creates the folder on demand for every operation. The load, save and delete methods catch
 * exceptions from file access, log them to the workspace trace topic and return false instead of
 * throwing. The GuardTrace argument checks run before and outside those try blocks.
 */
#region usings

using System;
using System.IO;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using Environment = System.Environment;

#endregion

namespace PELMEDEX.ProcessAutomation.Workspace
{
	internal class LocalPersistence
	{
		private static string _companyName;
		private static string Company
		{
			// Cached after first use; the folder name is fixed in code rather than read from
			// configuration.
			get { return _companyName ?? (_companyName = "Example Software");}
		}

		private static string GetLocalPath()
		{
			string localPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
				Company);
			
			localPath = Path.Combine(
				localPath, 
				"LocallySavedFlows");

			// Creating the folder here lets every caller, including the existence checks, assume
			// it is present.
			if (!Directory.Exists(localPath))
			{
				Directory.CreateDirectory(localPath);
			}

			return localPath;
		}

		public static bool DoesLocalMemberExist(IWorkspaceMember member)
		{
			GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

			string localPath = GetLocalMemberPath(member);
			return File.Exists(localPath);
		}

		public static bool DoesLocalWorkspaceExist(string fileName)
		{
			GuardTrace.ArgumentNotNullOrEmptyString(fileName, "fileName", TraceTopics.Workspace);

			string localPath = GetLocalPath();
			localPath = Path.Combine(localPath, fileName);
			return File.Exists(localPath);
		}

		public static bool LoadLocalMember(IWorkspaceMember member, out byte[] xmlBlob)
		{
			GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

			string localPath = GetLocalMemberPath(member);
			xmlBlob = null;

			try
			{
				// The existence check recomputes the same path; a missing file returns false with
				// xmlBlob left null, exactly like a read error.
				if (DoesLocalMemberExist(member))
				{
					TraceTopics.Workspace.status("Loading a process from the local machine with path{}", localPath);
					xmlBlob = File.ReadAllBytes(localPath);
					return true;
				}
			}
			catch (Exception e)
			{
				TraceTopics.Workspace.exception(e);
			}

			return false;
		}

		public static bool LoadLocalWorkspace(string fileName, out byte[] xmlBlob)
		{
			GuardTrace.ArgumentNotNullOrEmptyString(fileName, "fileName", TraceTopics.Workspace);

			xmlBlob = null;
			string localPath = GetLocalPath();
			localPath = Path.Combine(localPath, fileName);

			try
			{
				// As with members, an absent workspace file and a failed read both return false
				// with xmlBlob null.
				if (DoesLocalWorkspaceExist(fileName))
				{
					TraceTopics.Workspace.status("Loading the users workspace from the local machine.");
					xmlBlob = File.ReadAllBytes(localPath);
					return true;
				}
			}
			catch (Exception e)
			{
				TraceTopics.Workspace.exception(e);
			}

			return false;
		}

		public static bool SaveMemberLocally(IWorkspaceMember member, byte[] xmlBlob)
		{
			GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);
			GuardTrace.ArgumentNotNull(xmlBlob, "xmlBlob", TraceTopics.Workspace);

			string localPath = GetLocalMemberPath(member);

			TraceTopics.Workspace.note("Saving member to the following path: {}", localPath);

			try
			{
				// WriteAllBytes creates or overwrites the file, so saving the same Id and Version
				// again replaces the earlier copy.
				File.WriteAllBytes(localPath, xmlBlob);
			}
			catch (Exception e)
			{
				TraceTopics.Workspace.exception(e);
				TraceTopics.Workspace.error("Failed to save the member on the local machine, all changes were lost.");
				return false;
			}

			return true;
		}
		
		public static bool DeleteMemberLocally(IWorkspaceMember member)
		{
			GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

			string localPath = GetLocalMemberPath(member);

			try
			{
				// File.Delete does not throw for a file that does not exist, so this returns true
				// for an absent member as well.
				File.Delete(localPath);
				return true;
			}
			catch (Exception e)
			{
				TraceTopics.Workspace.exception(e);
			}

			return false;
		}

		public static bool DeleteLocalWorkspace(string fileName)
		{
			GuardTrace.ArgumentNotNullOrEmptyString(fileName, "fileName", TraceTopics.Workspace);

			string localPath = GetLocalPath();
			localPath = Path.Combine(localPath, fileName);

			try
			{
				File.Delete(localPath);
				return true;
			}
			catch (Exception e)
			{
				TraceTopics.Workspace.exception(e);
			}

			return false;
		}

		private static string GetLocalMemberPath(IWorkspaceMember member)
		{
			string fileName = GetLocalPath();

			// For example Id 42 with Version 3 gives "42-3.xml"; each version of a member is
			// therefore a separate file.
			fileName = Path.Combine(fileName, member.Id + "-" + member.Version + ".xml");

			return fileName;
		}

		/// <summary>
		/// localPath is assigned before the write is attempted, so the caller gets the target path
		/// even when saving fails.
		/// </summary>
		public static bool SaveWorkspaceLocally(byte[] xmlBlob, string fileName, out string localPath)
		{
			GuardTrace.ArgumentNotNull(xmlBlob, "xmlBlob", TraceTopics.Workspace);
			GuardTrace.ArgumentNotNullOrEmptyString(fileName, "fileName", TraceTopics.Workspace);
			
			localPath = GetLocalPath();
			localPath = Path.Combine(localPath, fileName);

			if (xmlBlob != null)
			{
				try
				{
					File.WriteAllBytes(localPath, xmlBlob);
				}
				catch (Exception e)
				{
					TraceTopics.Workspace.exception(e);
					TraceTopics.Workspace.error("Failed to save the workspace on the local machine.");
					return false;
				}
				
				return true;
			}

			return false;
		}
	}
}
