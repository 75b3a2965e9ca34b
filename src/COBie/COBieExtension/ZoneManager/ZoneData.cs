/*
 * Represents one zone for a bound view: its editable text fields, its selection and expansion
 * state, and an observable collection of SpaceData. Text setters act only when the value actually
 * changes; they then set Dirty and raise PropertyChanged. Adding or removing spaces also sets
 * Dirty, and announces SortedSpaces so bound lists re-read the sorted copy. Popup and contact
 * lists are looked up in the static SharedData state on every read. ID is fixed in the
 * constructor.
 */
namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Shows the zone as its name and ID in the debugger's variable views.
    /// </summary>
    [DebuggerDisplay("{Name} : {ID}")]
    public class ZoneData : INotifyPropertyChanged
    {
        #region Declarations

        private string _name = string.Empty;
        private string _category = string.Empty;
        private string _desc = string.Empty;
        private bool _selected = false;
        /// <summary>
        /// New zones start expanded.
        /// </summary>
        private bool _expanded = true;
        private string _createdby = string.Empty;
        private string _createdon = string.Empty;
        private Guid _id = Guid.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the new state only after IsSelected has changed and its PropertyChanged has
        /// fired.
        /// </summary>
        public delegate void SelectionChangeDelegate(ZoneData sender, bool NewSelectionState);
        public event SelectionChangeDelegate SelectionChange;
        #endregion
        #region Properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The inequality check stops a repeated assignment from setting Dirty or raising
                // events; the other four text setters follow the same pattern.
                if (_name != value)
                {
                    _name = value;
                    this.Dirty = true;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                if (_category != value)
                {
                    _category = value;
                    this.Dirty = true;
                    OnPropertyChanged("Category");
                }
            }
        }

        public string Description
        {
            get
            {
                return _desc;
            }
            set
            {
                if (_desc != value)
                {
                    _desc = value;
                    this.Dirty = true;
                    OnPropertyChanged("Description");
                }
            }
        }
        public string CreatedBy
        {
            get
            {
                return _createdby;
            }
            set
            {
                if (_createdby != value)
                {
                    _createdby = value;
                    this.Dirty = true;
                    OnPropertyChanged("CreatedBy");
                }
            }
        }
        public string CreatedOn
        {
            get
            {
                return _createdon;
            }
            set
            {
                if (_createdon != value)
                {
                    _createdon = value;
                    this.Dirty = true;
                    OnPropertyChanged("CreatedOn");
                }
            }
        }
        /// <summary>
        /// Selection is view state only: unlike the text fields, changing it never sets Dirty.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged("IsSelected");
                    // The event is null when nothing has subscribed, so the check avoids a
                    // NullReferenceException.
                    if (SelectionChange != null)
                    {
                        SelectionChange(this, value);
                    }
                }
            }
        }
        /// <summary>
        /// Expansion is also view state and does not set Dirty.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }
        public bool HasSelectedSpace
        {
            get
            {
                // True if any space is selected, false for an empty collection; no PropertyChanged
                // is raised for this property.
                SpaceData hasSelected = this.Spaces.Where(x => x.IsSelected).FirstOrDefault();
                return hasSelected == null ? false : true;
            }
        }
        public ObservableCollection<SpaceData> Spaces { get; private set; }
        /// <summary>
        /// Returns a sorted list of Spaces
        /// </summary>
        public List<SpaceData> SortedSpaces
        {
            get
            {
                // The sort key is the text of IsSpace ("False" or "True") followed by Number,
                // compared as strings. For example, spaces with IsSpace true and Numbers 9 and 10
                // give "True9" and "True10", so 10 sorts first. Each read builds a new list.
                return Spaces.OrderBy(x => x.IsSpace.ToString() + x.Number).ToList();
            }
        }

        public List<string> ContactOptions
        {
            get
            {
                // Rebuilt from the shared contact view model on every read, so it reflects current
                // contacts.
                return SharedData.myXS.ContactVM.Contacts.Select(x => x.EmailText).ToList();
            }
        }

        public Guid ID { get { return _id; } }

        /// <summary>
        /// Getter and Setter for if this data has changed since last save.
        /// </summary>
        public bool Dirty { get; set; }

        public PopupData puName
        {
            get
            {
                // Returns the first popup entry whose FieldName is "Name", or null if there is
                // none; the four getters below do the same for their own field names.
                return SharedData.puReader.ZoneManagerPopups.Where(x => x.FieldName == "Name").FirstOrDefault();
            }
        }

        public PopupData puCategory
        {
            get
            {
                return SharedData.puReader.ZoneManagerPopups.Where(x => x.FieldName == "Category").FirstOrDefault();
            }
        }

        public PopupData puDescription
        {
            get
            {
                return SharedData.puReader.ZoneManagerPopups.Where(x => x.FieldName == "Description").FirstOrDefault();
            }
        }

        public PopupData puCreatedBy
        {
            get
            {
                return SharedData.puReader.ZoneManagerPopups.Where(x => x.FieldName == "CreatedBy").FirstOrDefault();
            }
        }

        public PopupData puCreatedOn
        {
            get
            {
                return SharedData.puReader.ZoneManagerPopups.Where(x => x.FieldName == "CreatedOn").FirstOrDefault();
            }
        }

        #endregion

        #region Constructors
        public ZoneData(string ZoneName, string idOverride = "")
        {
            // Spaces is created before Name is assigned. Assigning a name that differs from the
            // initial value goes through the setter, so such a new zone starts Dirty.
            this.Spaces = new ObservableCollection<SpaceData>();
            this.Name = ZoneName;

            // The handler only sees changes made after this point; the collection is empty when it
            // is attached.
            this.Spaces.CollectionChanged += spacesChanged;

            if (string.IsNullOrEmpty(idOverride))
            {
                _id = Guid.NewGuid();
            }
            else
            {
                // The Guid constructor throws when the text is not a valid Guid. The catch then
                // falls back to a fresh Guid, so a bad override is silently replaced.
                try
                {
                    _id = new Guid(idOverride);
                }
                catch
                {
                    _id = Guid.NewGuid();
                }
            }
        }
        #endregion

        private void spacesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Dirty = true;
            // SortedSpaces has no setter, so this notification is the only thing that makes
            // bindings fetch a newly sorted list after spaces are added or removed.
            this.OnPropertyChanged("SortedSpaces");
        }
        #region Methods

        /// <summary>
        /// Public, so other code can raise notifications for computed properties such as
        /// HasSelectedSpace.
        /// </summary>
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
