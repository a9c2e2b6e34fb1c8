using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace LormeMex.Parsers.Information.Model
{
    public class Note
    {
        /// <summary>
        /// Draws random 32-bit values until one is positive, giving a key such as "Note/123456".
        /// The dates are set to the current UTC time rounded down to whole seconds.
        /// </summary>
        public Note()
        {
            int x = 0;
            while (x <= 0)
            {
                RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
                byte[] data = new byte[4];
                rng.GetBytes(data);
                x = BitConverter.ToInt32(data, 0);

            }
            string noteKey = string.Format("Note/{0}", x);
            NoteKey = noteKey;
            // The format-and-parse round trip drops sub-second ticks, and the resulting Kind is
            // Unspecified rather than Utc.
            DateTime dateNow = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
            DateCreated = dateNow;
            DateModified = dateNow;
            RecordEntityName = "com.apple.notes.Note";
            ContentType = "text/html";
            // Default author; ConvertNoteToDictionary sends it unless it is cleared.
            Author="calriVio";
            NID = "";
        }
        /// <summary>
        /// Get or set note's author,displayed as "from" in GUI.
        /// </summary>
        public string Author
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set note's content.
        /// </summary>
        public string Content
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set note's type.
        /// </summary>
        public string ContentType
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set note's created date,as double format.
        /// </summary>
        public double CreatedDate { get; set; }
        /// <summary>
        /// Get or set note's created date,as DateTime format in Utc
        /// </summary>
        public DateTime DateCreated
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set note's modified date,as DateTime format in current time zone.
        /// </summary>
        public DateTime DateModified
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set note's modified date,as double format in Utc.
        /// </summary>
        public double ModifiedDate { get; set; }
        /// <summary>
        /// Get or set note's key.
        /// </summary>
        public string NoteKey { get; set; }
        /// <summary>
        /// Get or set note's qecord-entiry-name.
        /// </summary>
        public string RecordEntityName { get; set; }
        /// <summary>
        /// Get or set note's subject.
        /// </summary>
        public string Subject
        {
            get;
            set;
        }

        public string NID { get; set; }
    }
}
