using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Windows;
using System.Windows.Forms;

namespace GalmeTo
{
    /// <summary>
	/// Object with settings for a Relative Coordinates Client in NORRIRA
	/// </summary>
    [Serializable]
    public class SettingsRC
    {
        /// <summary>
        /// Only members marked XmlAttribute are written as attributes. FramesPerSecond and the
        /// public properties below are written as child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute()]
        public string Name = System.Environment.UserName;

        /// <summary>
        /// IPAddress has no parameterless constructor, so XmlSerializer cannot handle it directly.
        /// It is persisted as a string through PreferredServerAddressForXML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IPAddress PreferredServerAddress = IPAddress.Loopback;

        [System.Xml.Serialization.XmlAttribute()]
        public int Coordinates_X = -1;

        [System.Xml.Serialization.XmlAttribute()]
        public int Coordinates_Y = -1;

        [System.Xml.Serialization.XmlAttribute()]
        public bool Minimized = false;

        [System.Xml.Serialization.XmlAttribute()]
        public bool WindowOnTop = true;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _CloseToSystemTray = true;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _AutoShare = false;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _AutoShareScreenName = String.Empty;

        //Specific client settings
        public int FramesPerSecond = 7;

        [System.Xml.Serialization.XmlAttribute()]
        public int SelectedScreen = 0;

        [System.Xml.Serialization.XmlAttribute()]
        public bool FirstTimeUse = true;

        /// <summary>
        /// Initializes a new instance of the Settings class with default values.
        /// </summary>
        public SettingsRC()
        {
            // Field initializers run before this body, so -6000 replaces the -1 defaults. Values
            // loaded from XML overwrite both afterwards.
            Coordinates_X = -6000; //not onscreen, to force centering
            Coordinates_Y = -6000;
        }

        /// <summary>
        /// to correctly serialize the IP
        /// </summary>
        [System.Xml.Serialization.XmlElement("PreferredServerAddress")]
        public string PreferredServerAddressForXML
        {
            get
            {
                var returnN = this.PreferredServerAddress.ToString();
                return returnN;
            }
            set
            {
                // An empty value leaves the address null instead of loopback. A malformed string
                // makes IPAddress.Parse throw FormatException while loading.
                this.PreferredServerAddress = string.IsNullOrEmpty(value) ? null : IPAddress.Parse(value);
            }
        }

        /// <summary>
        /// Close to systemtray when closing
        /// </summary>
        public bool CloseToSystemTray
        {
            // XmlSerializer persists these properties as elements. The private backing fields
            // themselves are never written.
            get { return _CloseToSystemTray; }
            set
            {
                _CloseToSystemTray = value;
            }
        }

        /// <summary>
        /// Share when starting
        /// </summary>
        public bool AutoShare
        {
            get { return _AutoShare; }
            set
            {
                _AutoShare = value;
            }
        }

        /// <summary>
        /// The screens that has to be shared when starting
        /// </summary>
        public string AutoShareScreenName
        {
            get { return _AutoShareScreenName; }
            set
            {
                _AutoShareScreenName = value;
            }
        }
    }
}
