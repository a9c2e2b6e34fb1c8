/*
 * Removes books from the device's Books.plist by their "Persistent ID" values. iBookPlistParse
 * copies the plist from the device and parses it; the matching entries are removed from the Books
 * array, and the whole dictionary is written back to the device.
 */
using System.Collections.Generic;
using LormeMex.Transfer.Util;
using BriviTec.Plist;

namespace LormeMex.Transfer.Util
{
	public class DeleteBookPlist
	{
		private IPod pod;

		public DeleteBookPlist(IPod ipod)
		{
			this.pod = ipod;
		}

		public void DeletePlistItem(List<string> DBIdList)
		{
			iBookPlistParse plistParse = new iBookPlistParse();
			Dictionary<string, object> dictionary = plistParse.ParsePlist(this.pod);
			if (dictionary != null && dictionary.Count > 0)
			{
				// Requires a "Books" key in the parsed plist. The dictionary is saved even when
				// this list is empty.
				List<object> list = (List<object>)dictionary["Books"];
				if (list != null && list.Count > 0)
				{
					this.RemoveBooksById(list, DBIdList);
				}
				plistParse.SaveiBookPlist(this.pod, ref dictionary);
			}
		}

		private void RemoveBooksById(List<object> booklist, List<string> DBIdList)
		{
			if (booklist != null && booklist.Count > 0)
			{
				List<object> list = new List<object>();
				foreach (object current in booklist)
				{
					if (current is Dictionary<string, object>)
					{
						Dictionary<string, object> dictionary = current as Dictionary<string, object>;
						string PerId = dictionary["Persistent ID"] != null ? dictionary["Persistent ID"].ToString() : "";
						// A book with no Persistent ID gets "", and a "" in DBIdList is discarded
						// by the IsNullOrEmpty test, so such books are never removed.
						string text = DBIdList.Find((string d) => d == PerId);
						if (!string.IsNullOrEmpty(text))
						{
							list.Add(current);
						}
					}
				}
				// Removal happens in this second pass because a List cannot change while foreach
				// enumerates it.
				if (list != null && list.Count > 0)
				{
					foreach (object current2 in list)
					{
						booklist.Remove(current2);
					}
				}
			}
		}
	}
}
