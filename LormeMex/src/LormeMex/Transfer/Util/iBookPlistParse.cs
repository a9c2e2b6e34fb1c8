/*
 * Moves the device's Books/Books.plist through a local temp copy. ParsePlist copies the file off
 * the device and reads it into a dictionary. SaveiBookPlist writes a dictionary back as a binary
 * plist, keeping the old device file under a "_Backup" name until the copy succeeds. Both methods
 * set the two path properties, so they can be called in either order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LormeMex.Transfer.Util;
using BriviTec.Plist;

namespace LormeMex.Transfer.Util
{
	public class iBookPlistParse : IDisposable
	{
		private string CachePath { get; set; }

		private string DeviceiBookPlistPath { get; set; }

		public void Dispose()
		{
		}

		public Dictionary<string, object> ParsePlist(IPod pod)
		{
			Dictionary<string, object> result = null;
			// The device path is relative to the device file system's drive letter; the cache goes
			// in the session's temp folder.
			this.DeviceiBookPlistPath = Path.Combine(pod.FileSystem.DriveLetter, "Books/Books.plist");
			this.CachePath = Path.Combine(pod.Session.TempFilesPath, "Books.plist");
			if (File.Exists(this.CachePath))
			{
				File.Delete(this.CachePath);
			}
			if (pod.FileSystem.FileExists(this.DeviceiBookPlistPath))
			{
				pod.FileSystem.CopyFileFromDevice(this.DeviceiBookPlistPath, this.CachePath);
				if (!File.Exists(this.CachePath))
				{
					// Returns null when the device has no plist or the copy produced no local
					// file.
					return result;
				}
				result = (Dictionary<string, object>)PListReadWrite.readPlist(this.CachePath);
				try
				{
					File.Delete(this.CachePath);
				}
				catch
				{
				}
			}
			return result;
		}

		public bool SaveiBookPlist(IPod pod, ref Dictionary<string, object> GlobaliBookPlistDic)
		{
			bool result = false;
			// These are filled here when ParsePlist was not called first on this instance.
			if (string.IsNullOrEmpty(this.CachePath))
			{
				this.CachePath = Path.Combine(pod.Session.TempFilesPath, "Books.plist");
			}
			if (string.IsNullOrEmpty(this.DeviceiBookPlistPath))
			{
				this.DeviceiBookPlistPath = Path.Combine(pod.FileSystem.DriveLetter, "Books/Books.plist");
			}
			if (File.Exists(this.CachePath))
			{
				File.Delete(this.CachePath);
			}
			if (pod.FileSystem.FileExists(this.DeviceiBookPlistPath))
			{
				// The old device file is moved aside first so it can be restored if copying the
				// new one fails.
				pod.FileSystem.Rename(this.DeviceiBookPlistPath, this.DeviceiBookPlistPath + "_Backup");
			}
			try
			{
				PListReadWrite.writeBinary(GlobaliBookPlistDic, this.CachePath);
			}
			catch
			{
				result = false;
				return result;
			}
			if (File.Exists(this.CachePath))
			{
				try
				{
					pod.FileSystem.CopyFileToDevice(this.CachePath, this.DeviceiBookPlistPath);
					if (pod.FileSystem.FileExists(this.DeviceiBookPlistPath + "_Backup"))
					{
						pod.FileSystem.DeleteFile(this.DeviceiBookPlistPath + "_Backup");
					}
					result = true;
				}
				catch
				{
					// With no backup there is nothing to restore, and false is returned. Otherwise
					// any partial device file is deleted and the backup is renamed back to its
					// original name.
					if (!pod.FileSystem.FileExists(this.DeviceiBookPlistPath + "_Backup"))
					{
						return result;
					}
					if (pod.FileSystem.FileExists(this.DeviceiBookPlistPath))
					{
						pod.FileSystem.DeleteFile(this.DeviceiBookPlistPath);
					}
					pod.FileSystem.Rename(this.DeviceiBookPlistPath + "_Backup", this.DeviceiBookPlistPath);
				}
			}
			return result;
		}
	}
}
