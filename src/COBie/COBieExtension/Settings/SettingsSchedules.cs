/*
 * Holds twelve independent flags, all false on a new section. Each property's setter acts only on
 * a real change: it stores the value, marks the section unsaved through isDirty and raises
 * PropertyChanged with its own property name.
 */
namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Which Revit schedules to create in the model for editing the COBie fields; one flag each.
    /// </summary>
    public class SettingsSchedules : SettingsBase
    {
        private bool _families, _doors, _windows, _types, _spaces, _rooms, _ducts, _pipes, _circuits, _switches, _levels, _omniClass;

        /// <summary>
        /// Setting the current value does nothing, so Families = false on a new section leaves
        /// isDirty false and sends no notice.
        /// </summary>
        public bool Families { get { return _families; } set { if (_families != value) { _families = value; Changed("Families"); } } }
        public bool Doors { get { return _doors; } set { if (_doors != value) { _doors = value; Changed("Doors"); } } }
        public bool Windows { get { return _windows; } set { if (_windows != value) { _windows = value; Changed("Windows"); } } }
        public bool Types { get { return _types; } set { if (_types != value) { _types = value; Changed("Types"); } } }
        public bool Spaces { get { return _spaces; } set { if (_spaces != value) { _spaces = value; Changed("Spaces"); } } }
        public bool Rooms { get { return _rooms; } set { if (_rooms != value) { _rooms = value; Changed("Rooms"); } } }
        /// <summary>
        /// The name passed to Changed must be the property's name, not the field's (DuctSystems,
        /// not _ducts), or the bound control will not refresh.
        /// </summary>
        public bool DuctSystems { get { return _ducts; } set { if (_ducts != value) { _ducts = value; Changed("DuctSystems"); } } }
        public bool PipeSystems { get { return _pipes; } set { if (_pipes != value) { _pipes = value; Changed("PipeSystems"); } } }
        public bool ElectricalCircuits { get { return _circuits; } set { if (_circuits != value) { _circuits = value; Changed("ElectricalCircuits"); } } }
        public bool SwitchSystems { get { return _switches; } set { if (_switches != value) { _switches = value; Changed("SwitchSystems"); } } }
        public bool Levels { get { return _levels; } set { if (_levels != value) { _levels = value; Changed("Levels"); } } }
        public bool OmniClass { get { return _omniClass; } set { if (_omniClass != value) { _omniClass = value; Changed("OmniClass"); } } }

        /// <summary>
        /// A real change marks the section unsaved and notifies the bound check box.
        /// </summary>
        private void Changed(string propName)
        {
            // isDirty is set before the notice, so a handler reacting to it already sees the
            // section as unsaved.
            isDirty = true;
            OnPropertyChanged(propName);
        }
    }
}
