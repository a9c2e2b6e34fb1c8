/*
 * Writes a ringtone plist at Path, with each track as one entry keyed by its file name under a
 * top-level "Ringtones" dictionary.
 */
using System;
using System.Collections.Generic;
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.Plist
{
    public class RingtongPlist
    {
        public static void WriteRingtongPlist(string Path, List<Track> RtTracks)
        {
            Dictionary<String, Object> RingtonesPlist = new Dictionary<string, object>();
            Dictionary<String, Object> rp_another = new Dictionary<string, object>();
            foreach (Track tck in RtTracks)
            {
                Dictionary<String, Object> AnotherDt = new Dictionary<string, object>();
                // GUID is the DBId in lowercase hex, so a DBId of 255 gives "ff".
                AnotherDt.Add("GUID", Convert.ToString(tck.DBId, 16));
                AnotherDt.Add("Name", tck.Title);
                AnotherDt.Add("Purchased", false);
                AnotherDt.Add("Total Time", tck.Length.MilliSeconds);
                String file_name = tck.FilePath;
                // Only the text after the last backslash is kept as the key; a path with no
                // backslash, or with only one at index 0, is skipped, and a repeated file name
                // makes Add throw.
                int last_Slash = file_name.LastIndexOf("\\");
                if (last_Slash > 0)
                {
                    rp_another.Add(file_name.Substring(last_Slash + 1), AnotherDt);
                }

            }
            RingtonesPlist.Add("Ringtones", rp_another);
            BriviTec.Plist.PListReadWrite.writeXml(RingtonesPlist, Path);
        }
    }
}
