using System;
using MelbeMex.Transport.CE.API.Events;
using MelbeMex.Transport.CE.Gui.StatusBar;

namespace MelbeMex.Transport.CE.Gui.Poi
{
    /// <summary>
    /// Waypoint alert that adds the declaration buttons shown for a POI alert and its description.
    /// </summary>
    public class PoiWayPointAlert : WayPointAlert
    {
        private bool _showMassDeclaration = false;
        private bool _showFuelStation = false;
        private bool _showPhoneCall = false;

        /// <summary>
        /// This AutoDismiss is separate from any on the base alert; PoiWayPoint.Arrived sets it
        /// from the category.
        /// </summary>
        private bool _autoDismiss;

        private string _description;

        #region Properties 

        public bool ShowMassDeclaration
        {
            get
            {
                return _showMassDeclaration;
            }
            set
            {
                _showMassDeclaration = value;
            }
        }

        public bool ShowFuelStation
        {
            get
            {
                return _showFuelStation;
            }
            set
            {
                _showFuelStation = value;
            }
        }

        public bool ShowPhoneCall
        {
            get
            {
                return _showPhoneCall;
            }
            set
            {
                _showPhoneCall = value;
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

        #endregion

        #region IEquatable<PoiWayPointAlert> Members

        public override bool Equals(object obj)
        {
            PoiWayPointAlert p = obj as PoiWayPointAlert;

            if (p == null)
                return false;
            // Base equality is checked first, then the POI-only fields. The typed overload below
            // compares the same fields.
            return base.Equals(obj)
                && this.ShowMassDeclaration == p.ShowMassDeclaration
                && this.ShowFuelStation == p.ShowFuelStation
                && this.ShowPhoneCall == p.ShowPhoneCall
                && this.AutoDismiss == p.AutoDismiss
                && this.Description == p.Description;
        }

        public bool Equals(PoiWayPointAlert p)
        {
            return base.Equals(p)
                && p.ShowFuelStation == this.ShowFuelStation
                && p.ShowMassDeclaration == this.ShowMassDeclaration
                && p.ShowPhoneCall == this.ShowPhoneCall
                && p.AutoDismiss == this.AutoDismiss
                && p.Description == this.Description;
        }

        public override int GetHashCode()
        {
            // The hash folds in the same fields that Equals compares, so equal alerts hash the
            // same when the base hash agrees.
            return base.GetHashCode()
                ^ this.ShowFuelStation.GetHashCode()
                ^ this.ShowMassDeclaration.GetHashCode()
                ^ this.ShowPhoneCall.GetHashCode()
                ^ this.AutoDismiss.GetHashCode()
                ^ (string.IsNullOrEmpty(this.Description) ? 0 : this.Description.GetHashCode());
         }

        #endregion
 
    }
}
