using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Sys.Services;
using System;
using log4net;
using MelbeMex.Transport.CE.Gui.Poi;
using MelbeMex.Transport.CE.Gui.StatusBar;

namespace MelbeMex.Transport.CE.Gui.Poi
{
    /// <summary>
    /// Point-of-interest waypoint. On arrival it raises an alert or opens the POI screen, and on
    /// departure it closes the alert.
    /// </summary>
    public class PoiWayPoint : ICheckWaypoint
    {
        private static ILog _log = LogManager.GetLogger(typeof(PoiWayPoint));

        private ListId _listId;
        private string _description;
        private string _textToSpeech;
        private int _duration;
        private bool _autoDismiss;

        private Area _location;
        private string _poiName;

        private CategoryTypes _categoryType;
        private bool _massDeclaration;
        private bool _fuelStation;
        private bool _phoneCall;
        private bool _alert;

        public PoiWayPoint(ListId listId, 
            string description, string alertTextToSpeech, bool alertAutoDismiss, int alertDuration, 
            Location location, string poiName,
            CategoryTypes categoryType, bool massDeclaration, bool fuelStation, bool phoneCall, bool alert)
        {
            _listId = listId;
            this._description = description;
            _textToSpeech = alertTextToSpeech;
            _autoDismiss = alertAutoDismiss;
            _duration = alertDuration;

            // The arrival area is built from the location with this waypoint as its owner.
            _location = new Area(location, this);
            this._poiName = poiName;

            _categoryType = categoryType;
            _massDeclaration = massDeclaration;
            _fuelStation = fuelStation;
            _phoneCall = phoneCall;
            _alert = alert;
        }

        /// <summary>
        /// Alert behaviour and declaration options come from the category, while the name,
        /// description and location come from the list item.
        /// </summary>
        public PoiWayPoint(ListId listId, PoiListItem poiListItem, CategoryItem categoryItem)
        {
            _listId = listId;
            _description = poiListItem.Description;
            
            _textToSpeech = categoryItem.AlertTextToSpeech;
            _autoDismiss = categoryItem.AlertAutoDismiss;
            _duration = categoryItem.AlertDuration;

            _location = new Area(poiListItem.Location, this);
            this._poiName = poiListItem.Name;

            _categoryType = categoryItem.CategoryType;
            _massDeclaration = categoryItem.MassDeclaration;
            _fuelStation = categoryItem.FuelStation;
            _phoneCall = categoryItem.PhoneCall;
            _alert = categoryItem.Alert;
        }

        public MelbeMex.Transport.GenericProtocol.Logistics.Lists.ListId ListId
        {
            get { return _listId; }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string TextToSpeech
        {
            get
            {
                return _textToSpeech;
            }
            set
            {
                _textToSpeech = value;
            }
        }

        public int Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        public bool AutoDismiss
        {
            get
            {
                return _autoDismiss;
            }
            set
            {
                _autoDismiss = value;
            }
        }

        public string PoiName
        {
            get
            {
                return _poiName;
            }
            set
            {
                _poiName = value;
            }
        }

        public MelbeMex.Transport.GenericProtocol.Logistics.Location Location
        {
            get { return _location.Location; }
        }

        public MelbeMex.Transport.GenericProtocol.Logistics.Lists.CategoryTypes CategoryType
        {
            get
            {
                return _categoryType;
            }
            set
            {
                _categoryType = value;
            }
        }

        public bool MassDeclaration
        {
            get
            {
                return _massDeclaration;
            }
            set
            {
                _massDeclaration = value;
            }
        }

        public bool FuelStation
        {
            get
            {
                return _fuelStation;
            }
            set
            {
                _fuelStation = value;
            }
        }

        public bool PhoneCall
        {
            get
            {
                return _phoneCall;
            }
            set
            {
                _phoneCall = value;
            }
        }

        public bool Alert
        {
            get
            {
                return _alert;
            }
            set
            {
                _alert = value;
            }
        }

        #region IWayPoint Members

        public void Approach()
        {
        }

        public void Arrived()
        {
            _log.InfoFormat("Arrived: {0}", _poiName);

            // The models registry is looked up again on each arrival, under the service name
            // "Models" and the model id "Lists".
            IModelList models = ServicesList.Instance["Models"] as IModelList;
            ListModel model = models.GetModel("Lists") as ListModel;

            if (model != null)
            {
                if (_alert)
                {
                    PoiWayPointAlert pointAlert = new PoiWayPointAlert();
                    pointAlert.DisplayText = WaypointName;

                    if (!string.IsNullOrEmpty(_textToSpeech))
                        pointAlert.Speech = _textToSpeech;
                    if (!string.IsNullOrEmpty(_description))
                        pointAlert.Description = _description;
                    // Empty speech or description, or a duration of 0 or less, is left unset on
                    // the alert so its defaults apply.
                    if (_duration > 0)
                        pointAlert.DisplayedFor = _duration;
                    if (_autoDismiss)
                        pointAlert.AutoDismiss = true;

                    if (_massDeclaration)
                        pointAlert.ShowMassDeclaration = true;
                    if (_fuelStation)
                        pointAlert.ShowFuelStation = true;
                    if (_phoneCall)
                        pointAlert.ShowPhoneCall = true;

                    // The category image resource name is "Category." followed by the enum name.
                    string resource = "Category." + _categoryType;
                    pointAlert.AlertImage = Consts.Images[resource];

                    model.PoiWaypointAlert(pointAlert);
                }
                else
                {
                    // With no alert, the POI screen opens directly with the same three declaration
                    // options.
                    model.ShowPoiScreen(_fuelStation, _massDeclaration, _phoneCall);
                }
            }
            else
            {
                _log.InfoFormat("Opening {0} failed: ListModel is null", _poiName);
            }
        }

        public void Departed()
        {
            _log.InfoFormat("Departed: {0}", _poiName);

            IModelList models = ServicesList.Instance["Models"] as IModelList;
            ListModel model = models.GetModel("Lists") as ListModel;

            if (model != null)
            {
                // Departure closes whichever POI alert is open.
                model.ClosePoiWaypointAlert();
            }
            else
            {
                _log.InfoFormat("Closing {0} failed: ListModel is null", _poiName);
            }
        }

        /// <summary>
        /// There is no approach stage: no notification, no area and a distance of 0.
        /// </summary>
        public MelbeMex.Transport.CE.API.ApproachNotification ApproachRequired
        {
            get { return 0; }
        }

        public Area ApproachArea
        {
            get { return null; }
        }

        public int ApproachDistance
        {
            get { return 0; }
        }

        public double Latitude
        {
            get { return _location.Location.CentrePoint.Latitude; }
        }

        public double Longitude
        {
            get { return _location.Location.CentrePoint.Longitude; }
        }

        public Area ArrivedArea
        {
            get { return _location; }
        }

        public string WaypointName
        {
            get { return _poiName; }
        }

        #endregion

        #region IEquatable<Waypoint> Members

        /// <summary>
        /// Two waypoints are equal when every configured field matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            PoiWayPoint p = obj as PoiWayPoint;

            if (p == null)
                return false;

            return p.ListId.Equals(this.ListId)
                && p.Description == this.Description
                && p.TextToSpeech == this.TextToSpeech
                && p.Duration == this.Duration
                && p.AutoDismiss == this.AutoDismiss
                && p.PoiName == this.PoiName
                && p.CategoryType == this.CategoryType
                && p.MassDeclaration == this.MassDeclaration
                && p.FuelStation == this.FuelStation
                && p.PhoneCall == this.PhoneCall
                && p.Location == this.Location
                && p.Alert == this.Alert;
        }

        public override int GetHashCode()
        {
            // An empty string and a null string both hash as 0, which is consistent with Equals
            // because Equals treats them as different anyway.
            return (this.ListId == null ? 0 : this.ListId.GetHashCode())
                ^ (string.IsNullOrEmpty(this.Description) ? 0 : this.Description.GetHashCode())
                ^ (string.IsNullOrEmpty(this.TextToSpeech) ? 0 : this.TextToSpeech.GetHashCode())
                ^ (this.Duration.GetHashCode())
                ^ (this.AutoDismiss.GetHashCode())
                ^ (string.IsNullOrEmpty(this.PoiName) ? 0 : this.PoiName.GetHashCode())
                ^ (this.Location== null ? 0 : this.Location.GetHashCode())
                ^ (this.CategoryType.GetHashCode())
                ^ (this.MassDeclaration.GetHashCode())
                ^ (this.FuelStation.GetHashCode())
                ^ (this.PhoneCall.GetHashCode())
                ^ (this.Alert.GetHashCode());
        }

        #endregion

    }
}
