/*
 * Carries one playlist's settings as plain mutable properties, plus an ordered list of item keys
 * filled through AddItem. Nothing here validates or links the fields: the string persistent id and
 * the Ppid byte array, and the smart criteria and info blobs, are stored exactly as set. Strings
 * start empty, byte arrays and the podcast reference start null, and numbers and flags start at
 * zero or false.
 */
using ObmeNia.LibraryAnalyze;
using System.Collections.Generic;

namespace ObmeNia.Entity
{
    public class Playlist
    {
        private bool _allitems;
        private int _distinguishedkind;
        private HohmPodcast _hohmpodcast;
        /// <summary>
        /// Item keys in insertion order; AddItem appends without checking for duplicates, so adding
        /// key 5 twice stores it twice.
        /// </summary>
        private List<int> items = new List<int>();
        private bool _master;
        private string _music = "";
        private string _name = "";
        private int _playlistid;
        private string _playlistpersistentid = "";
        private byte[] ppid;
        private byte[] _smartcriteria;
        private byte[] _smartinfo;
        private bool _tvshows;
        private bool _visible;

        /// <summary>
        /// Appends to whatever list Items currently holds; if Items was set to null, this throws
        /// NullReferenceException.
        /// </summary>
        public void AddItem(int key)
        {
            this.items.Add(key);
        }

        public bool Allitems
        {
            get
            {
                return this._allitems;
            }
            set
            {
                this._allitems = value;
            }
        }

        public int Distinguishedkind
        {
            get
            {
                return this._distinguishedkind;
            }
            set
            {
                this._distinguishedkind = value;
            }
        }

        public HohmPodcast Hohmpodcast
        {
            get
            {
                return this._hohmpodcast;
            }
            set
            {
                this._hohmpodcast = value;
            }
        }

        /// <summary>
        /// The getter hands out the live list, so callers can add or remove keys directly, and the
        /// setter replaces the list outright rather than copying it.
        /// </summary>
        public List<int> Items
        {
            get
            {
                return this.items;
            }
            set
            {
                this.items = value;
            }
        }

        public bool Master
        {
            get
            {
                return this._master;
            }
            set
            {
                this._master = value;
            }
        }

        public string Music
        {
            get
            {
                return this._music;
            }
            set
            {
                this._music = value;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public int Playlistid
        {
            get
            {
                return this._playlistid;
            }
            set
            {
                this._playlistid = value;
            }
        }

        public string Playlistpersistentid
        {
            get
            {
                return this._playlistpersistentid;
            }
            set
            {
                this._playlistpersistentid = value;
            }
        }

        /// <summary>
        /// Stored independently of Playlistpersistentid; setting one does not update the other.
        /// </summary>
        public byte[] Ppid
        {
            get
            {
                return this.ppid;
            }
            set
            {
                this.ppid = value;
            }
        }

        /// <summary>
        /// The array reference is kept as given, with no copy, so later writes to the caller's
        /// array show through here; the same holds for Smartinfo and Ppid.
        /// </summary>
        public byte[] Smartcriteria
        {
            get
            {
                return this._smartcriteria;
            }
            set
            {
                this._smartcriteria = value;
            }
        }

        public byte[] Smartinfo
        {
            get
            {
                return this._smartinfo;
            }
            set
            {
                this._smartinfo = value;
            }
        }

        public bool Tvshows
        {
            get
            {
                return this._tvshows;
            }
            set
            {
                this._tvshows = value;
            }
        }

        public bool Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                this._visible = value;
            }
        }
    }
}
