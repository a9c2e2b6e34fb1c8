/*
 * Holds one application's details as settable properties with no behavior of its own. It uses byte
 * arrays for the icon and two further blobs, longs for the app and document sizes, and strings or
 * bools for the rest.
 */
using System;
using System.Collections.Generic;

namespace LormeMex.Applications
{
    public class ApplicationEntry
    {
        /// <summary>
        /// Starts as an empty list, so the getter returns null only if a caller assigns null
        /// through the setter.
        /// </summary>
        private List<object> _uiDeviceFamily = new List<object>();

        public byte[] AppIcon { get; set; }

        public string AppKey { get; set; }

        public string AppName { get; set; }

        public long AppSize { get; set; }

        public string AppStoreID { get; set; }

        public string Copyright { get; set; }

        public long DocumentSize { get; set; }

        public string DTPlatformName { get; set; }

        public string MinimumOSVersion { get; set; }

        public string PurchaseDate { get; set; }

        public bool UIFileSharingEnabled { get; set; }

        public bool UISupportsDocumentBrowser { get; set; }

        public bool LSSupportsOpeningDocumentsInPlace { get; set; }

        public List<object> UIDeviceFamily
        {
            get
            {
                return this._uiDeviceFamily;
            }
            set
            {
                this._uiDeviceFamily = value;
            }
        }

        public string Version { get; set; }

        public byte[] AppSinf { get; set; }

        public byte[] ITunesMetaData { get; set; }
    }
}
