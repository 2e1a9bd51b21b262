using MelbeMex.Transport.CE.API.Events;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui.StatusBar
{
    /// <summary>
    /// Status-bar alert for waypoints, raised at medium priority under the name "WayPointAlert".
    /// </summary>
    public class WayPointAlert : Alert
    {
        private string _displayText;
        private string _speech;

        private int _flag;
        private int _displayedFor;

        private Image _image;

        public WayPointAlert()
            : base(AlertPriority.Medium, "WayPointAlert", false)
        {
        }

        #region Properties

        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                _displayText = value;
            }
        }

        public string Speech
        {
            get
            {
                return _speech;
            }
            set
            {
                _speech = value;
            }
        }

        public int Flag
        {
            get
            {
                return _flag;
            }
            set
            {
                _flag = value;
            }
        }

        /// <summary>
        /// The shown code never sets Flag. Arrived sets DisplayedFor only when the waypoint
        /// duration is positive.
        /// </summary>
        public int DisplayedFor
        {
            get
            {
                return _displayedFor;
            }
            set
            {
                _displayedFor = value;
            }
        }

        public Image AlertImage
        {
            get
            {
                return _image;
            }
            set
            {
                _image = value;
            }
        }

        #endregion

    }
}
