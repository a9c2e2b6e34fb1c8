/*
 * Holds a text value together with a flag recording whether it is ASCII; both properties simply
 * read and write their backing fields without checks.
 */
namespace GarbeVex
{
    public class TextModel
    {
        public bool IsASCII
        {
            get
            {
                return this._isASCII;
            }
            set
            {
                this._isASCII = value;
            }
        }

        public string TextContent
        {
            get
            {
                return this._textContent;
            }
            set
            {
                this._textContent = value;
            }
        }

        private bool _isASCII;
        private string _textContent;
    }
}
