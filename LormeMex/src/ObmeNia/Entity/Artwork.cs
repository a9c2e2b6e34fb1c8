/*
 * Holds an artwork record's title, artist and app title, all starting as empty strings, plus an
 * optional persistent id byte array. The id is fixed at construction and has no setter, and the
 * parameterless constructor leaves it null.
 */
using System;

namespace ObmeNia.Entity
{
    public class Artwork
    {
        private string _apptitle;
        private string _artist;
        private byte[] _persistentid;
        private string _title;

        public Artwork()
        {
            this._title = "";
            this._artist = "";
            this._apptitle = "";
            this._persistentid = null;
        }

        public Artwork(byte[] id)
        {
            this._title = "";
            this._artist = "";
            this._apptitle = "";
            // A null id leaves the field null; otherwise the bytes are copied, so later changes to
            // the caller's array do not reach this object.
            if (id != null)
            {
                this._persistentid = new byte[id.Length];
                Array.Copy(id, 0, this._persistentid, 0, id.Length);
            }
        }

        public string Apptitle
        {
            get
            {
                return this._apptitle;
            }
            set
            {
                this._apptitle = value;
            }
        }

        public string Artist
        {
            get
            {
                return this._artist;
            }
            set
            {
                this._artist = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that writes into it changes this object's
        /// id.
        /// </summary>
        public byte[] Persistentid
        {
            get
            {
                return this._persistentid;
            }
        }

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
            }
        }
    }
}
