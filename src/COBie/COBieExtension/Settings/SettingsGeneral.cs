/*
 * Holds the general export settings: a ranked list of classification sources chosen by display
 * text, plus three two-way choices (Revit ID or GUID, description from type properties or
 * family:type, and US or UK template). The priority text fields are the stored state, and the
 * enum-valued priorities and option lists are recomputed from them through GetDisplayName on each
 * read. Setters keep the first three priorities distinct by swapping values, mark the settings
 * dirty and raise notices for dependent properties so bound lists refresh. The popup properties
 * fetch help entries for the General page and are not serialized.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Export;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    public class SettingsGeneral : SettingsBase
    {
        #region Public Enums

        /// <summary>
        /// Declaration order fixes the order in which options appear in every list, and NA shows as
        /// "n/a".
        /// </summary>
        public enum PriorityOptions
        {
            OmniClass,
            AssemblyCode_Uniformat,
            Keynote,
            NA
        }

        #endregion Public Enums

        #region Private Fields

        /// <summary>
        /// The defaults give the first three slots distinct values. _p4 is assigned nowhere else,
        /// so the fourth slot stays "n/a".
        /// </summary>
        private string _p1 = "OmniClass", _p2 = "Assembly Code (UniFormat)", _p3 = "Keynote", _p4 = "n/a";

        private bool _revitID = true;

        private bool _typePropDesc = false;

        private bool _usTemp = true;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Lists every display name except "n/a", so the first slot always holds a real source; the
        /// result has three entries.
        /// </summary>
        [XmlIgnore()]
        public List<string> FirstPriorityOptions
        {
            get
            {
                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>()
                        .Select(x => GetDisplayName(x))
                        .Where(x => x != "n/a")
                        .ToList();
            }
        }

        /// <summary>
        /// Drops only the current first choice and always keeps "n/a". With the defaults this
        /// leaves the Assembly Code text, the Keynote name and "n/a".
        /// </summary>
        [XmlIgnore()]
        public List<string> SecondPriorityOptions
        {
            get
            {
                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>()
                        .Select(x => GetDisplayName(x))
                        .Where(x => x != _p1 || x == "n/a")
                        .ToList(); ;
            }
        }

        /// <summary>
        /// Drops the first and second choices but keeps "n/a". With the defaults only the Keynote
        /// name and "n/a" remain; if _p2 is "n/a", two real names plus "n/a" remain.
        /// </summary>
        [XmlIgnore()]
        public List<string> ThirdPriorityOptions
        {
            get
            {

                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>()
                    .Select(x => GetDisplayName(x))
                    .Where(x => x == "n/a" || (x != _p1 && x != _p2))
                    .ToList(); ;
            }
        }

        /// <summary>
        /// Maps the stored text back to the enum by comparing display names. If nothing matches,
        /// FirstOrDefault returns the enum default, OmniClass, instead of failing. Being read-only,
        /// it is not serialized.
        /// </summary>
        public PriorityOptions FirstPriority
        {
            get
            {
                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>().Where(x => GetDisplayName(x) == FirstPriorityText).FirstOrDefault();
            }
        }

        public PriorityOptions SecondPriority
        {
            get
            {
                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>().Where(x => GetDisplayName(x) == SecondPriorityText).FirstOrDefault();
            }
        }

        public PriorityOptions ThirdPriority
        {
            get
            {
                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>().Where(x => GetDisplayName(x) == ThirdPriorityText).FirstOrDefault();
            }
        }

        /// <summary>
        /// _p4 is fixed at "n/a", so this resolves to NA.
        /// </summary>
        public PriorityOptions FourthPriority
        {
            get
            {
                return Enum.GetValues(typeof(PriorityOptions)).Cast<PriorityOptions>().Where(x => GetDisplayName(x) == FourthPriorityText).FirstOrDefault();
            }
        }

        public string FirstPriorityText
        {
            get
            {
                return _p1;
            }
            set
            {
                // If the new value already sits in slot two or three, that slot receives the old
                // first value, keeping the three distinct. These swaps must run before _p1 is
                // overwritten because they copy its old value. Example: p1=OmniClass and
                // p2=Assembly Code (UniFormat); setting the first to Assembly Code leaves p2 as
                // OmniClass.
                if (_p1 != value)
                {
                    if (_p2 == value)
                    { _p2 = _p1; OnPropertyChanged("SecondPriorityText"); }
                    if (_p3 == value)
                    { _p3 = _p1; OnPropertyChanged("ThirdPriorityText"); }
                    _p1 = value;
                    isDirty = true;
                    OnPropertyChanged("FirstPriorityText");
                    // Both option lists are filtered by _p1, so these notices make bound dropdowns
                    // recompute.
                    OnPropertyChanged("SecondPriorityOptions");
                    OnPropertyChanged("ThirdPriorityOptions");
                }
            }
        }

        public string SecondPriorityText
        {
            get
            {
                return _p2;
            }
            set
            {
                if (_p2 != value)
                {
                    // Only slot three is checked for a clash here; a swap gives slot three the old
                    // second value.
                    if (_p3 == value)
                    { _p3 = _p2; OnPropertyChanged("ThirdPriorityText"); }
                    _p2 = value;
                    isDirty = true;
                    OnPropertyChanged("SecondPriorityText");
                    OnPropertyChanged("ThirdPriorityOptions");
                }
            }
        }

        public string ThirdPriorityText
        {
            get
            {
                return _p3;
            }
            set
            {
                // No swap happens here: ThirdPriorityOptions already excludes the first two
                // choices, except "n/a", which can appear in more than one slot.
                if (_p3 != value)
                {
                    _p3 = value;
                    isDirty = true;
                    OnPropertyChanged("ThirdPriorityText");
                }
            }
        }

        public string FourthPriorityText
        {
            get
            {
                return _p4;
            }
        }

        public bool UseRevitID
        {
            get { return _revitID; }
            set
            {
                if (_revitID != value)
                {
                    _revitID = value;
                    isDirty = true;
                    OnPropertyChanged("UseRevitID");
                    OnPropertyChanged("UseGUID");
                }
            }
        }

        /// <summary>
        /// Mirrors UseRevitID over the same field. The setter acts only when value equals _revitID,
        /// which means the request differs from the current UseGUID, and then stores the inverse.
        /// Example: with _revitID=true, setting UseGUID=true makes _revitID false.
        /// </summary>
        public bool UseGUID
        {
            get { return !_revitID; }
            set
            {
                if (_revitID == value)
                {
                    _revitID = !value;
                    isDirty = true;
                    OnPropertyChanged("UseRevitID");
                    OnPropertyChanged("UseGUID");
                }
            }
        }

        /// <summary>
        /// True takes the description from type properties; UseFamType reads the inverse of the
        /// same field.
        /// </summary>
        public bool UseDescFromTypeProps
        {
            get { return _typePropDesc; }
            set
            {
                if (_typePropDesc != value)
                {
                    _typePropDesc = value;
                    isDirty = true;
                    OnPropertyChanged("UseDescFromTypeProps");
                    OnPropertyChanged("UseFamType");
                }
            }
        }

        /// <summary>
        /// Same inverse-setter pattern as UseGUID, over _typePropDesc.
        /// </summary>
        public bool UseFamType
        {
            get { return !_typePropDesc; }
            set
            {
                if (_typePropDesc == value)
                {
                    _typePropDesc = !value;
                    isDirty = true;
                    OnPropertyChanged("UseDescFromTypeProps");
                    OnPropertyChanged("UseFamType");
                }
            }
        }

        /// <summary>
        /// The default, true, selects the US template; UKTemplate is its inverse.
        /// </summary>
        public bool USTemplate
        {
            get { return _usTemp; }
            set
            {
                if (_usTemp != value)
                {
                    _usTemp = value;
                    isDirty = true;
                    OnPropertyChanged("USTemplate");
                    OnPropertyChanged("UKTemplate");
                }
            }
        }

        public bool UKTemplate
        {
            get { return !_usTemp; }
            set
            {
                // Acts only when the request differs from the current UKTemplate, then stores the
                // inverse in _usTemp.
                if (_usTemp == value)
                {
                    _usTemp = !value;
                    isDirty = true;
                    OnPropertyChanged("USTemplate");
                    OnPropertyChanged("UKTemplate");
                }
            }
        }
        /// <summary>
        /// Exact page and field match, searched again on every get; yields null if the reader has
        /// no such entry.
        /// </summary>
        [XmlIgnore()]
        public PopupData puLocalityUS
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Locality US")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puLocalityUK
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Locality UK")
                    .FirstOrDefault();
            }
        }
        /// <summary>
        /// The field texts for the priority popups are separate from the option display names.
        /// </summary>
        [XmlIgnore()]
        public PopupData puFirstPriority
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "First Priority")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puSecondPriority
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Second Priority")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puThirdPriority
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Third Priority")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puFourthPriority
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Fourth Priority")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puRevitID
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Revit Element ID")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puGUID
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "GUID")
                    .FirstOrDefault();
            }
        }
        [XmlIgnore()]
        public PopupData puTypePropsDescription
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "TypePropsDescription")
                    .FirstOrDefault();
            }
        }
        /// <summary>
        /// The field text includes the spaces around the colon, and the comparison is exact.
        /// </summary>
        [XmlIgnore()]
        public PopupData puFamilyType
        {
            get
            {
                return SharedData.puReader.SettingPopups.Where(
                    x => x.SettingPage == "General" && x.SettingField == "Family : Type")
                    .FirstOrDefault();
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Three members have fixed text, so only Keynote reaches SharedData.ExpandByCapitals. The
        /// returned text must equal the strings stored in _p1 to _p4 and used by the option
        /// filters, or the priority lookups fall back to OmniClass.
        /// </summary>
        private string GetDisplayName(PriorityOptions p)
        {
            switch (p)
            {
                case PriorityOptions.AssemblyCode_Uniformat: return "Assembly Code (UniFormat)";
                case PriorityOptions.OmniClass: return "OmniClass";
                case PriorityOptions.NA: return "n/a";
                default: return SharedData.ExpandByCapitals(p.ToString());
            }
        }

        #endregion Private Methods
    }
}
