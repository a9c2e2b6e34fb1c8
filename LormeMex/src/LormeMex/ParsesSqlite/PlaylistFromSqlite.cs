/*
 * Holds one playlist as read from SQLite: its id, dates, name, a dirty flag, a kind code and a
 * list of long track item values. The audiobook, iTunes U, podcast and voice memo flags have no
 * setters and are recomputed from DistinguishedKind on every read. IsUserDefinedPlaylist is
 * derived from those four plus the stored IsMaster and IsSmartPlaylist flags.
 */
namespace LormeMex.ParsesSqlite
{
    using System;
    using System.Collections.Generic;

    public class PlaylistFromSqlite
    {
        private DateTime _dateCreated;
        private DateTime _dateModified;
        private long _dbid;
        /// <summary>
        /// The kind getters compare this against fixed values, so a change here changes those flags
        /// on their next read.
        /// </summary>
        private int _distinguishedKind;
        /// <summary>
        /// These flag fields, plus the iTunes U, podcast, user-defined and voice memo ones, are
        /// written only by their getters and just keep the last result computed.
        /// </summary>
        private bool _isAudiobookPlaylist;
        private bool _isDirty;
        private bool _isiTunesUPlaylist;
        private bool _isMaster;
        private bool _isPodcastPlaylist;
        private bool _isSmartPlaylist;
        private bool _isUserDefinedPlaylist;
        private bool _isVoiceMemoPlaylist;
        /// <summary>
        /// Defaults to empty rather than null, though the setter can still store null.
        /// </summary>
        private string _name = "";
        /// <summary>
        /// The setter swaps the list reference, so code holding the old list no longer sees this
        /// playlist's items.
        /// </summary>
        private List<long> _trackItems = new List<long>();

        public DateTime DateCreated
        {
            get
            {
                return this._dateCreated;
            }
            set
            {
                this._dateCreated = value;
            }
        }

        public DateTime DateModified
        {
            get
            {
                return this._dateModified;
            }
            set
            {
                this._dateModified = value;
            }
        }

        public long DBID
        {
            get
            {
                return this._dbid;
            }
            set
            {
                this._dbid = value;
            }
        }

        public int DistinguishedKind
        {
            get
            {
                return this._distinguishedKind;
            }
            set
            {
                this._distinguishedKind = value;
            }
        }

        public bool IsAudiobookPlaylist
        {
            get
            {
                // True only when DistinguishedKind is 30.
                this._isAudiobookPlaylist = this.DistinguishedKind == 30;
                return this._isAudiobookPlaylist;
            }
        }

        /// <summary>
        /// Only stored here; nothing in this class sets or reads it.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this._isDirty;
            }
            set
            {
                this._isDirty = value;
            }
        }

        public bool IsiTunesUPlaylist
        {
            get
            {
                this._isiTunesUPlaylist = this.DistinguishedKind == 34;
                return this._isiTunesUPlaylist;
            }
        }

        public bool IsMaster
        {
            get
            {
                return this._isMaster;
            }
            set
            {
                this._isMaster = value;
            }
        }

        public bool IsPodcastPlaylist
        {
            get
            {
                this._isPodcastPlaylist = this.DistinguishedKind == 1;
                return this._isPodcastPlaylist;
            }
        }

        public bool IsSmartPlaylist
        {
            get
            {
                return this._isSmartPlaylist;
            }
            set
            {
                this._isSmartPlaylist = value;
            }
        }

        public bool IsUserDefinedPlaylist
        {
            get
            {
                // True only when none of the six other flags holds. For example, kind 0 with
                // IsMaster and IsSmartPlaylist false gives true, while kind 1 makes
                // IsPodcastPlaylist true and so gives false. Short-circuiting stops at the first
                // true flag, so later getters do not run.
                if (!((this.IsMaster || this.IsSmartPlaylist) || (this.IsPodcastPlaylist || this.IsAudiobookPlaylist) || this.IsiTunesUPlaylist || this.IsVoiceMemoPlaylist))
                {
                    this._isUserDefinedPlaylist = true;
                }
                else
                {
                    this._isUserDefinedPlaylist = false;
                }
                return this._isUserDefinedPlaylist;
            }
        }

        public bool IsVoiceMemoPlaylist
        {
            get
            {
                // 0x11 is decimal 17; the other kind checks are written in decimal.
                this._isVoiceMemoPlaylist = this.DistinguishedKind == 0x11;
                return this._isVoiceMemoPlaylist;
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

        public List<long> TrackItems
        {
            get
            {
                return this._trackItems;
            }
            set
            {
                this._trackItems = value;
            }
        }
    }
}
