namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    using System.ComponentModel;
    using System.Diagnostics;
    using Autodesk.Revit.DB;

    /// <summary>
    /// One room or space of the model as the zone manager lists it.
    /// </summary>
    [DebuggerDisplay("{Number} {Name} : {ID}")]
    public class SpaceData : INotifyPropertyChanged
    {
        #region Declarations

        private bool _selected = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void SelectionChangeDelegate(SpaceData sender, bool NewSelectionState);
        public event SelectionChangeDelegate SelectionChange;
        #endregion
        #region Properties

        /// <summary>
        /// UniqueId of the room or space element.
        /// </summary>
        public string ID { get; set; }

        public string Name { get; private set; }

        public string Number { get; private set; }

        public bool IsRoom { get; set; }

        /// <summary>
        /// Anything that is not a room is a space.
        /// </summary>
        public bool IsSpace { get { return !IsRoom; } }

        public ElementId LevelID { get; set; }

        /// <summary>
        /// False for a room or space without an enclosed outline; it gets no preview floor.
        /// </summary>
        public bool HasValidOutline { get; set; }

        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            // SelectionChange fires after PropertyChanged and only on an actual change.
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                    if (SelectionChange != null)
                    {
                        SelectionChange(this, value);
                    }
                }
            }
        }
        #endregion

        #region Constructors
        public SpaceData(string name, string number)
        {
            this.Name = name;
            this.Number = number;
        }
        #endregion

        #region Methods
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
