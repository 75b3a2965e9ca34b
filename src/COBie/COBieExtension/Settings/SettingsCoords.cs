/*
 * Stores where coordinates come from for families, floors, rooms and spaces. Each choice is a
 * single bool: true means bounding box, and the matching LocationPoint property reads its
 * negation. Setters change the field, mark the settings dirty and raise change notices for both
 * members of the pair, so a bound view refreshes both options together. The read-only popup
 * properties look up help entries for the Coordinates page in a shared reader and are excluded
 * from XML serialization.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Export;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using System.Linq;
using System.Xml.Serialization;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    public class SettingsCoords : SettingsBase
    {
        #region Private Fields

        /// <summary>
        /// All four choices start as true, meaning bounding box.
        /// </summary>
        private bool _famBounding = true;

        private bool _floorBounding = true;

        private bool _roomBounding = true;

        private bool _spaceBounding = true;

        #endregion Private Fields

        #region Public Properties

        public bool FamilyByBoundingBox
        {
            get { return _famBounding; }
            set
            {
                // The comparison keeps a binding that writes back the current value from marking
                // the settings dirty or raising notices.
                if (_famBounding != value)
                {
                    _famBounding = value;
                    isDirty = true;
                    OnPropertyChanged("FamilyByBoundingBox");
                    // The LocationPoint partner has no field of its own, so its notice must be
                    // raised here or a bound control would show a stale value.
                    OnPropertyChanged("FamilyByLocationPoint");
                }
            }
        }

        /// <summary>
        /// Read-only: location point is chosen by setting FamilyByBoundingBox to false. Because it
        /// has no setter, XmlSerializer skips it, so only the bounding-box value is saved.
        /// </summary>
        public bool FamilyByLocationPoint
        {
            get { return !_famBounding; }
        }

        /// <summary>
        /// Same pattern as the family pair, applied to floors.
        /// </summary>
        public bool FloorsByBoundingBox
        {
            get { return _floorBounding; }
            set
            {
                if (_floorBounding != value)
                {
                    _floorBounding = value;
                    isDirty = true;
                    OnPropertyChanged("FloorsByBoundingBox");
                    OnPropertyChanged("FloorsByLocationPoint");
                }
            }
        }

        public bool FloorsByLocationPoint
        {
            get { return !_floorBounding; }
        }

        /// <summary>
        /// Same pattern for rooms; RoomsByLocationPoint has no setter and is not serialized.
        /// </summary>
        public bool RoomsByBoundingBox
        {
            get { return _roomBounding; }
            set
            {
                if (_roomBounding != value)
                {
                    _roomBounding = value;
                    isDirty = true;
                    OnPropertyChanged("RoomsByBoundingBox");
                    OnPropertyChanged("RoomsByLocationPoint");
                }
            }
        }

        public bool RoomsByLocationPoint
        {
            get { return !_roomBounding; }
        }

        /// <summary>
        /// Same pattern for spaces.
        /// </summary>
        public bool SpacesByBoundingBox
        {
            get { return _spaceBounding; }
            set
            {
                if (_spaceBounding != value)
                {
                    _spaceBounding = value;
                    isDirty = true;
                    OnPropertyChanged("SpacesByBoundingBox");
                    OnPropertyChanged("SpacesByLocationPoint");
                }
            }
        }

        public bool SpacesByLocationPoint
        {
            get { return !_spaceBounding; }
        }

        /// <summary>
        /// Searches the shared reader on every get and matches both page and field text with exact,
        /// case-sensitive string equality. It yields null when no entry matches.
        /// </summary>
        [XmlIgnore()]
        public PopupData puFamLocation
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Family Location")
                    .FirstOrDefault();
            }
        }

        [XmlIgnore()]
        public PopupData puFamBounding
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Family Bounding")
                    .FirstOrDefault();
            }
        }

        [XmlIgnore()]
        public PopupData puFloorLocation
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Floor Location")
                    .FirstOrDefault();
            }
        }

        [XmlIgnore()]
        public PopupData puFloorBounding
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Floor Bounding")
                    .FirstOrDefault();
            }
        }

        [XmlIgnore()]
        public PopupData puRoomLocation
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Room Location")
                    .FirstOrDefault();
            }
        }

        [XmlIgnore()]
        public PopupData puRoomBounding
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Room Bounding")
                    .FirstOrDefault();
            }
        }

        [XmlIgnore()]
        public PopupData puSpaceLocation
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Space Location")
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// The field text must match the popup data exactly, including spaces and case.
        /// </summary>
        [XmlIgnore()]
        public PopupData puSpaceBounding
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "Coordinates" && x.SettingField == "Space Bounding")
                    .FirstOrDefault();
            }
        }

        #endregion Public Properties
    }
}
