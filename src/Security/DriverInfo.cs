using System;

using MelbeMex.Transport.CE.API;

namespace MelbeMex.Transport.CE.Gui.Security
{
    /// <summary>
    /// A simple inmplmentation of an IDriverInfo
    /// </summary>
    public class DriverInfo : IDriverInfo
    {
        // this driver Id
        private int _driverId;
        
        // identifies exactly who is logged in, if same people always select
        // same pin, then loginId == driverId
        private int _loginId;
        
        // Pin number the divers return via the user interface      
        private int _pinNumber;
        /// <summary>
        /// All fields are set only in the constructor and exposed read-only, so an instance never
        /// changes after creation.
        /// </summary>
        private DateTime _lastLogin;
        private string _driverName;

        #region IDriverInfo Members

        /// <summary>
        /// The name is stored as passed; no value is checked.
        /// </summary>
        public DriverInfo(int driverId, int loginId, int pinNumber, DateTime lastLogin, string DriverName)
        {
            _driverId = driverId;
            _loginId  = loginId;
            _pinNumber = pinNumber;
            _lastLogin = lastLogin;
            _driverName = DriverName;
        }

        /// <summary>
        /// Unique Driver Identifier
        /// </summary>
        public int DriverId
        {
            get { return _driverId; }
        }

        /// <summary>
        /// Login Id is the unique Login Id in drivers/loginID table.
        /// Login Id for driver can be same or different each time the driver logins.  
        /// 
        /// Login ID depends upon the driver config setting
        /// </summary>
        public int LoginId
        {
            get { return _loginId; }
        }

        /// <summary>
        /// Pin number, depends upon the driver confisg setting
        /// </summary>
        public int PinNumber
        {
            get { return _pinNumber; }
        }

        /// <summary>
        /// The last time a driver logged in
        /// </summary>
        public DateTime LastLogin
        {
            get { return _lastLogin; }
        }

        /// <summary>
        /// Driver Name
        /// </summary>
        public string DriverName
        {
            get { return _driverName; }
        }
        #endregion
    }
}
