using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Settings;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// State shared by every command of the add-in for the life of the Revit session, and the
    /// helpers the exporters and dialogs have in common.
    /// </summary>
    public static class SharedData
    {
        #region Enums
        /// <summary>
        /// The settings wizard's pages; WizardVM steps through them by value, so the order here is
        /// the order of the pages.
        /// </summary>
        public enum Pages
        {
            General = 0,
            Units,
            Names,
            Spaces,
            Attributes,
            Coords,
            Schedules,
            Finalize
        }

        /// <summary>
        /// Kinds of values whose units are chosen in the Units settings.
        /// </summary>
        public enum UnitTypes
        {
            Linear,
            Area,
            Volume,
            Currency
        }
        #endregion

        #region Extensible storage names
        /// <summary>
        /// Schema of the settings, contacts and contact references. COBieXS upgrades the older
        /// schemas into this one and the zones schema below.
        /// </summary>
        public const string XSID = "5b0c8a1e-3f4d-4c2a-9e6b-7d81f0a2c3b4";
        public const string XSIDZones = "c7e2d9f4-1a6b-4e83-b5c0-2f9d8e7a6b15";
        /// <summary>
        /// Vendor of the add-in; it must equal the VendorId of the manifest, or Revit refuses the
        /// add-in access to its own vendor-level storage.
        /// </summary>
        public const string XSVendor = "DORRENO";
        public const string XSName = "COBieExtensionData";
        public const string XSDesc = "COBie Extension settings, contacts and contact references.";
        public const string XSNameZones = "COBieExtensionZones";
        public const string XSDescZones = "COBie Extension zones.";
        public const string XSSettingsName = "Settings";
        public const string XSContactsName = "Contacts";
        public const string XSContactIDsName = "ContactIDs";
        public const string XSZoneName = "Zones";
        #endregion

        #region Shared state
        public static COBieXS myXS { get; set; }
        public static ParameterMap ParamMap { get; set; }
        /// <summary>
        /// Popup help texts, read once from the data file beside the add-in assembly.
        /// </summary>
        public static PopupReader puReader = new PopupReader(Path.Combine(AddinFolder, "Popups.xml"));
        /// <summary>
        /// Folder of the last project opened from the landing window; file dialogs start there.
        /// </summary>
        public static string ProjectPath = string.Empty;
        public const string HelpLink = "http://www.contoso-consulting.example/cobie-extension/help";
        /// <summary>
        /// Format of every CreatedOn value the add-in writes (COBie's ISO 8601 form).
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        public static Logger.LogWriter Log = new Logger.LogWriter(Path.Combine(Path.GetTempPath(), "COBieExtension.log"));

        /// <summary>
        /// The settings wizard's last page; one control, created on first use, whose buttons the
        /// wizard window wires to its commands.
        /// </summary>
        public static UC_Finalize FinalizeControl
        {
            get { return FinalizeHolder.Control; }
        }

        /// <summary>
        /// Keeps the control out of SharedData's own fields, so SharedData loads where WPF does
        /// not exist and the control is created only when first asked for.
        /// </summary>
        private static class FinalizeHolder
        {
            internal static readonly UC_Finalize Control = new UC_Finalize();
        }

        /// <summary>
        /// Folder of the add-in assembly, where its data files are shipped.
        /// </summary>
        internal static string AddinFolder
        {
            get { return Path.GetDirectoryName(typeof(SharedData).Assembly.Location); }
        }
        #endregion

        #region Storage fields
        /// <summary>
        /// Fields of the main schema: field name to its documentation.
        /// </summary>
        public static Dictionary<string, string> GetFields()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add(XSSettingsName, "Export settings as XML.");
            fields.Add(XSContactsName, "Project contacts as XML.");
            fields.Add(XSContactIDsName, "Revit user names and the contact emails they stand for, as XML.");
            return fields;
        }

        /// <summary>
        /// Fields of the zones schema.
        /// </summary>
        public static Dictionary<string, string> GetFieldsZones()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add(XSZoneName, "Zones and the rooms and spaces they hold, as XML.");
            return fields;
        }
        #endregion

        #region Element helpers
        /// <summary>
        /// True when the element is marked as a COBie item: a type by its "COBie.Type" flag, any
        /// other element by its "COBie" flag (the Yes/No parameters Identify writes). An element
        /// without the flag is not exported.
        /// </summary>
        public static bool ShouldElementExport(Element e)
        {
            string flag = (e is ElementType) ? ParamMap.GetParamName("COBie.Type") : ParamMap.GetParamName("COBie");
            Parameter p = e.LookupParameter(flag);
            return p != null && p.StorageType == StorageType.Integer && p.AsInteger() == 1;
        }

        /// <summary>
        /// The name the element is exported under: the COBie name parameter of its sheet (Floor,
        /// Space, System, Type, Component or Facility), or the element's own name when that is
        /// missing or empty.
        /// </summary>
        public static string GetExportName(Element e)
        {
            string key;
            if (e is Level) key = "COBie.Floor.Name";
            else if (e is Autodesk.Revit.DB.Architecture.Room || e is Autodesk.Revit.DB.Mechanical.Space) key = "COBie.Space.Name";
            else if (e is MEPSystem) key = "COBie.System.Name";
            else if (e is ElementType) key = "COBie.Type.Name";
            else if (e is ProjectInfo) key = "COBie.Facility.Name";
            else key = "COBie.Component.Name";

            Parameter p = e.LookupParameter(ParamMap.GetParamName(key));
            if (p != null && p.StorageType == StorageType.String && !string.IsNullOrEmpty(p.AsString()))
            {
                return p.AsString();
            }
            return e.Name;
        }

        /// <summary>
        /// Export name of the room or space holding the component; the Spaces settings say for
        /// each category whether its items belong to rooms or to spaces. Empty when it is in none.
        /// </summary>
        public static string GetSpaceName(FamilyInstance fi)
        {
            bool asRoom = true;
            if (fi.Category != null && myXS != null && myXS.SettingVM != null)
            {
                CategoryData cd = myXS.SettingVM.SettingMgr.Spaces.CategorySettings.Where(x => x.Name == fi.Category.Name).FirstOrDefault();
                if (cd != null)
                {
                    asRoom = cd.asRoom;
                }
            }

            SpatialElement se = asRoom ? (SpatialElement)fi.Room : (SpatialElement)fi.Space;
            return se == null ? string.Empty : GetExportName(se);
        }

        /// <summary>
        /// Value of the named parameter as text (see the Parameter overload). A missing parameter
        /// is added to errorParams and gives an empty string.
        /// </summary>
        public static string GetParamValue(Element e, string paramName, UIDocument doc, bool overrideZero, bool overrideNegative, string defaultOverride, ref List<string> errorParams)
        {
            Parameter p = e.LookupParameter(paramName);
            if (p == null)
            {
                if (!errorParams.Contains(paramName))
                {
                    errorParams.Add(paramName);
                }
                return string.Empty;
            }
            return GetParamValue(p, doc, overrideZero, overrideNegative, defaultOverride, ref errorParams);
        }

        /// <summary>
        /// Value of the parameter as text. Doubles are converted to the units chosen in the
        /// settings; an element id gives the name of that element. A number that is zero (with
        /// overrideZero) or negative (with overrideNegative) gives defaultOverride instead. A
        /// parameter with no value type is added to errorParams.
        /// </summary>
        public static string GetParamValue(Parameter p, UIDocument doc, bool overrideZero, bool overrideNegative, string defaultOverride, ref List<string> errorParams)
        {
            double number;
            string value;
            switch (p.StorageType)
            {
                case StorageType.String:
                    return p.AsString() ?? string.Empty;
                case StorageType.Integer:
                    number = p.AsInteger();
                    value = p.AsInteger().ToString();
                    break;
                case StorageType.Double:
                    number = p.AsDouble();
                    value = GetConvertedUnit(p.Definition.UnitType, number, doc.Document).ToString();
                    break;
                case StorageType.ElementId:
                    Element el = doc.Document.GetElement(p.AsElementId());
                    return el == null ? string.Empty : el.Name;
                default:
                    if (!errorParams.Contains(p.Definition.Name))
                    {
                        errorParams.Add(p.Definition.Name);
                    }
                    return string.Empty;
            }

            if ((overrideZero && number == 0) || (overrideNegative && number < 0))
            {
                return defaultOverride;
            }
            return value;
        }

        /// <summary>
        /// Converts a value in Revit's internal units (feet, square feet, cubic feet) into the unit
        /// the Units settings choose for its kind. Default, and any document whose settings are not
        /// loaded, keeps Revit's value; currency is never converted.
        /// </summary>
        public static double GetConvertedUnit(UnitTypes unitType, double value, Document doc)
        {
            if (myXS == null || doc == null || myXS.DocumentPath != doc.PathName || myXS.SettingVM == null)
            {
                return value;
            }

            SettingsUnits units = myXS.SettingVM.SettingMgr.Units;
            switch (unitType)
            {
                case UnitTypes.Linear:
                    switch (units.Linear)
                    {
                        case SettingsUnits.LinearUnit.Inch: return value * 12d;
                        case SettingsUnits.LinearUnit.mm: return value * 304.8;
                        case SettingsUnits.LinearUnit.meter: return value * 0.3048;
                        default: return value;
                    }
                case UnitTypes.Area:
                    switch (units.Area)
                    {
                        case SettingsUnits.AreaUnit.SqMi: return value / 27878400d;
                        case SettingsUnits.AreaUnit.SqMeter: return value * 0.09290304;
                        case SettingsUnits.AreaUnit.SqKM: return value * 0.09290304 / 1000000d;
                        default: return value;
                    }
                case UnitTypes.Volume:
                    switch (units.Volume)
                    {
                        case SettingsUnits.VolumeUnit.CubicMeter: return value * 0.028316846592;
                        default: return value;
                    }
                default:
                    return value;
            }
        }

        /// <summary>
        /// The same for a parameter's unit type; types without a unit setting are not converted.
        /// </summary>
        private static double GetConvertedUnit(UnitType ut, double value, Document doc)
        {
            switch (ut)
            {
                case UnitType.UT_Length: return GetConvertedUnit(UnitTypes.Linear, value, doc);
                case UnitType.UT_Area: return GetConvertedUnit(UnitTypes.Area, value, doc);
                case UnitType.UT_Volume: return GetConvertedUnit(UnitTypes.Volume, value, doc);
                default: return value;
            }
        }
        #endregion

        #region Text helpers
        /// <summary>
        /// Puts a space before each capital that follows a lower-case letter:
        /// "CubicFeet" gives "Cubic Feet", while "BOMAGross" and "mm" stay as they are.
        /// </summary>
        public static string ExpandByCapitals(string text)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (i > 0 && char.IsUpper(text[i]) && char.IsLower(text[i - 1]))
                {
                    sb.Append(' ');
                }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One line per assembly loaded in the domain (full name and location), for the log.
        /// </summary>
        public static string GetDomainLoadedData(AppDomain domain)
        {
            StringBuilder sb = new StringBuilder();
            foreach (System.Reflection.Assembly a in domain.GetAssemblies())
            {
                sb.AppendLine(a.FullName + " : " + (a.IsDynamic ? "(dynamic)" : a.Location));
            }
            return sb.ToString();
        }
        #endregion
    }
}
