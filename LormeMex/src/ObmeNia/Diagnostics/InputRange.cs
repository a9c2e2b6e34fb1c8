/*
 * Holds one described span of input: its starting offset, type name, length, an optional extra
 * value and details text. It renders the span as a single readable line. Origin is set by the
 * constructor; every other value is assigned through properties.
 */
using System;
using System.Text;

namespace ObmeNia.Diagnostics
{
    public class InputRange
    {
        private byte[] _detailsdata;

        private int _length;

        private object _more;

        private long _origin;

        private string _type;

        private string _details = "";

        private string _key = "";

        public string Details
        {
            get
            {
                return this._details;
            }
            set
            {
                this._details = value;
            }
        }

        public byte[] DetailsData
        {
            get
            {
                return this._detailsdata;
            }
            set
            {
                this._detailsdata = value;
            }
        }

        public string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        public int Length
        {
            get
            {
                return this._length;
            }
            set
            {
                this._length = value;
            }
        }

        public object More
        {
            get
            {
                return this._more;
            }
            set
            {
                this._more = value;
            }
        }

        public long Origin
        {
            get
            {
                return this._origin;
            }
            set
            {
                this._origin = value;
            }
        }

        public string Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        public InputRange(long origin)
        {
            this.Origin = origin;
        }

        /// <summary>
        /// For Origin 42, Type tag and Length 16 this yields 00000042：tag(16). Origin is
        /// zero-padded to eight digits, the separator is a full-width colon, and a null Type prints
        /// as nothing. More follows after a space when it is not null, and Details follows in
        /// quotes. Because Details starts as an empty string, a record with no details set still
        /// ends in a space and two quote marks.
        /// </summary>
        public string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            object[] type = new object[] { this.Origin, this.Type, this.Length };
            stringBuilder.Append(string.Format("{0:D8}：{1}({2:D})", type));
            if (this.More != null)
            {
                stringBuilder.Append(" ");
                stringBuilder.Append(this.More);
            }
            if (this.Details != null)
            {
                stringBuilder.Append(" \"");
                stringBuilder.Append(this.Details);
                stringBuilder.Append("\"");
            }
            return stringBuilder.ToString();
        }
    }
}
