/*
 * Resolves Windows special folders and reads shortcut details through the shell.
 * GetSpecialFolderPath asks shell32 for a folder's path by CSIDL value. GetShortcutLink uses
 * late-bound calls on the Shell.Application COM object: it opens that folder, finds the named item
 * and copies its link properties into a LinkInfo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace LormeMex.Transfer.Util
{
	public class SystemFolder
	{
		/// <summary>
		/// Returns null when the item is not found, is not a link, or any late-bound call throws,
		/// since every exception is swallowed.
		/// </summary>
		public static LinkInfo GetShortcutLink(CSIDL_Folder folderID, string relativePath)
		{
			LinkInfo result = null;
			object obj = null;
			object obj2 = null;
			LinkInfo result2;
			try
			{
				object[] array = new object[]
				{
					relativePath
				};
				bool[] array2 = new bool[]
				{
					true
				};
				// The late-bound call can write by-ref arguments back into array; array2 flags
				// which slot to copy back into the local variable.
				if (array2[0])
				{
					relativePath = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(array[0]), typeof(string));
				}
				obj2 = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(NewLateBinding.LateGet(RuntimeHelpers.GetObjectValue(Interaction.CreateObject("shell.application", "")), null, "Namespace", new object[]
				{
					(int)folderID
				}, null, null, null), null, "ParseName", array, null, null, array2));
				if (obj2 != null)
				{
					obj = RuntimeHelpers.GetObjectValue(NewLateBinding.LateGet(obj2, null, "GetLink", new object[0], null, null, null));
					if (obj != null)
					{
						result = new LinkInfo();
						result.TargetPath = Conversions.ToString(NewLateBinding.LateGet(obj, null, "Path", new object[0], null, null, null));
						array = new object[]
						{
							result.IconLocation
						};
						array2 = new bool[]
						{
							true
						};
						// GetIconLocation fills its argument by reference, so the path is read
						// back from array afterwards.
						NewLateBinding.LateCall(obj, null, "GetIconLocation", array, null, null, array2, true);
						if (array2[0])
						{
							result.IconLocation = (string)Conversions.ChangeType(RuntimeHelpers.GetObjectValue(array[0]), typeof(string));
						}
						result.Description = Conversions.ToString(NewLateBinding.LateGet(obj, null, "Description", new object[0], null, null, null));
						result.Arguments = Conversions.ToString(NewLateBinding.LateGet(obj, null, "Arguments", new object[0], null, null, null));
					}
				}
			}
			catch (Exception)
			{
			}
			obj = null;
			obj2 = null;
			result2 = result;
			return result2;
		}

		public static string GetSpecialFolderPath(CSIDL_Folder folderID)
		{
			// Holds 260 characters, the classic MAX_PATH. fCreate false means a missing folder is
			// not created.
			StringBuilder stringBuilder = new StringBuilder(260);
			SystemFolder.SHGetSpecialFolderPath(IntPtr.Zero, stringBuilder, (int)folderID, false);
			return stringBuilder.ToString();
		}

		[DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
		private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
	}
}
