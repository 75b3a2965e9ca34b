namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// One category on the Spaces page: whether its items are placed by room or by space, with the
    /// three preset choices the page's buttons apply.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name} : Room={asRoom}")]
    public class CategoryData : SettingsBase
    {
        public enum RoomOptionTypes { Room, Space }

        public string Name { get; private set; }
        public RoomOptionTypes DefaultOption { get; private set; }
        public RoomOptionTypes AllMepOption { get; private set; }
        public RoomOptionTypes MepRunOption { get; private set; }

        /// <summary>
        /// The current choice as stored in the settings XML.
        /// </summary>
        public RoomOptionTypes RoomOption
        {
            get { return asRoom ? RoomOptionTypes.Room : RoomOptionTypes.Space; }
        }

        private bool _asRoom;
        public bool asRoom
        {
            get { return _asRoom; }
            set
            {
                if (_asRoom != value)
                {
                    _asRoom = value;
                    isDirty = true;
                    OnPropertyChanged("asRoom");
                    OnPropertyChanged("RoomOption");
                }
            }
        }

        /// <summary>
        /// A new entry starts clean on its default choice.
        /// </summary>
        public CategoryData(string name, RoomOptionTypes defaultOption, RoomOptionTypes allMep, RoomOptionTypes mepRun)
        {
            Name = name;
            DefaultOption = defaultOption;
            AllMepOption = allMep;
            MepRunOption = mepRun;
            _asRoom = defaultOption == RoomOptionTypes.Room;
        }
    }
}
