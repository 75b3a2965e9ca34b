namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// How the Name column is made for each kind of item, and how lists of names are written into
    /// one cell or one row each.
    /// </summary>
    public class SettingsNames : SettingsBase
    {
        /// <summary>
        /// Stored by member name, so the names must not change.
        /// </summary>
        public enum ListOptions { AsDelimitedList, AsUniqueLines }

        private string _space = "Name", _type = "Type Name", _system = "System Name", _door = "Mark", _window = "Mark", _family = "Family : Type";
        private bool _appendSpaces = false, _appendTypes = false, _appendSystems = false, _componentsInSystems = false;
        private ListOptions _zones = ListOptions.AsDelimitedList, _components = ListOptions.AsDelimitedList;

        public string SpaceOptionText { get { return _space; } set { if (_space != value) { _space = value; Changed("SpaceOptionText"); } } }
        public bool AppendToSpaces { get { return _appendSpaces; } set { if (_appendSpaces != value) { _appendSpaces = value; Changed("AppendToSpaces"); } } }
        public string TypeOptionText { get { return _type; } set { if (_type != value) { _type = value; Changed("TypeOptionText"); } } }
        public bool AppendToTypes { get { return _appendTypes; } set { if (_appendTypes != value) { _appendTypes = value; Changed("AppendToTypes"); } } }
        public string SystemOptionText { get { return _system; } set { if (_system != value) { _system = value; Changed("SystemOptionText"); } } }
        public bool AppendToSystems { get { return _appendSystems; } set { if (_appendSystems != value) { _appendSystems = value; Changed("AppendToSystems"); } } }
        public string DoorOptionText { get { return _door; } set { if (_door != value) { _door = value; Changed("DoorOptionText"); } } }
        public string WindowOptionText { get { return _window; } set { if (_window != value) { _window = value; Changed("WindowOptionText"); } } }
        public string FamilyOptionText { get { return _family; } set { if (_family != value) { _family = value; Changed("FamilyOptionText"); } } }

        /// <summary>
        /// How a zone's spaces are listed on the Zone sheet.
        /// </summary>
        public ListOptions ListOptionZones { get { return _zones; } set { if (_zones != value) { _zones = value; Changed("ListOptionZones"); } } }

        /// <summary>
        /// How a system's components are listed on the System sheet.
        /// </summary>
        public ListOptions ListOptionComponents { get { return _components; } set { if (_components != value) { _components = value; Changed("ListOptionComponents"); } } }

        /// <summary>
        /// When set, members of exported systems are exported as components and types even where
        /// their own COBie flag is off.
        /// </summary>
        public bool ComponentsInSystems { get { return _componentsInSystems; } set { if (_componentsInSystems != value) { _componentsInSystems = value; Changed("ComponentsInSystems"); } } }

        /// <summary>
        /// A real change marks the section unsaved and notifies the bound control.
        /// </summary>
        private void Changed(string propName)
        {
            isDirty = true;
            OnPropertyChanged(propName);
        }
    }
}
