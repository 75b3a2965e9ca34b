/*
 * Builds a three-level tree for picking Revit parameters per built-in category: a category holds
 * lists split into instance and type parameters, and each list holds parameter entries. The check
 * and dirty flags roll up. A parent getter reports true when any child is set, and a parent setter
 * pushes the value down to every child. IsChecked notifications travel from entry to list to
 * category through handlers that are attached when items are added to the observable collections.
 * AddParameter is the entry point. It creates at most one list per kind on first use and skips a
 * name already present in that list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    [System.Diagnostics.DebuggerDisplay("{CatName} : {Cat}")]
    public class CategoryParameterData : INotifyPropertyChanged
    {
        public ObservableCollection<ParamList> ParamLists { get; set; }
        public Autodesk.Revit.DB.BuiltInCategory Cat { get; set; }
        public string CatName { get; set; }
        /// <summary>
        /// Backing field for IsExpanded. It raises a change notification only when the value
        /// actually changes.
        /// </summary>
        bool _exp = false;
        public bool IsExpanded
        {
            get { return _exp; }
            set { if (_exp != value) { _exp = value; OnPropertyChanged("IsExpanded"); } }
        }

        /// <summary>
        /// This is false when ParamLists is empty or every list has zero entries.
        /// </summary>
        public bool HasParameters
        {
            get { return ParamLists.Where(x => x.HasParams).FirstOrDefault() != null; }
        }

        /// <summary>
        /// Setting this cascades through each list to every entry. Notifications reach this object
        /// only through entries whose value changes, once per changed entry. If nothing changes, no
        /// event is raised.
        /// </summary>
        public bool IsChecked
        {
            get { return ParamLists.Where(x => x.IsChecked).FirstOrDefault() != null; }
            set { foreach (var p in ParamLists) { p.IsChecked = value; } }
        }

        /// <summary>
        /// Computed on demand. Only IsChecked is forwarded up the tree, so no IsDirty notification
        /// ever comes from this object.
        /// </summary>
        public bool IsDirty
        {
            get { return ParamLists.Where(x => x.IsDirty).FirstOrDefault() != null; }
            set { foreach (var p in ParamLists) { p.IsDirty = value; } }
        }


        /// <summary>
        /// The handler is attached before any list exists, so every list added later gets wired for
        /// IsChecked forwarding. CatName is not set here.
        /// </summary>
        public CategoryParameterData(Autodesk.Revit.DB.BuiltInCategory c)
        {
            Cat = c;
            ParamLists = new ObservableCollection<ParamList>();
            ParamLists.CollectionChanged += this.ColChange;
        }

        public void AddParameter(Autodesk.Revit.DB.Parameter p, bool isInstance)
        {
            ParamList pListItem;
            // The isInstance flag selects the target list, creating it on first use. Adding "Mark"
            // as an instance parameter and then as a type parameter therefore puts one entry in
            // each list.
            if (isInstance)
            {
                pListItem = ParamLists.Where(x => x.ParamType == ParamList.ParameterTypes.Instance).FirstOrDefault();
                if (pListItem == null)
                {
                    pListItem = new ParamList(ParamList.ParameterTypes.Instance);
                    this.ParamLists.Add(pListItem);
                }
            }
            else
            {
                pListItem = ParamLists.Where(x => x.ParamType == ParamList.ParameterTypes.Type).FirstOrDefault();
                if (pListItem == null)
                {
                    pListItem = new ParamList(ParamList.ParameterTypes.Type);
                    this.ParamLists.Add(pListItem);
                }
            }

            // Duplicates are detected by definition name only. A second call with the same name
            // for the same kind is ignored, even if it passes a different Parameter object.
            string searchName = p.Definition.Name;
            ParameterData pListParam = pListItem.Params.Where(x => x.ParamName == searchName).FirstOrDefault();
            if (pListParam == null) pListItem.Params.Add(new ParameterData(p, isInstance));
        }
        void ColChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions are handled. A Reset event carries no NewItems, so it returns here.
            if (e.NewItems == null) return;
            foreach (ParamList p in e.NewItems)
            {
                p.PropertyChanged += this.PropChange;
            }
        }

        void PropChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked") OnPropertyChanged("IsChecked");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    [System.Diagnostics.DebuggerDisplay("{ParamName} : Instance={IsInstance}")]
    public class ParameterData : INotifyPropertyChanged
    {
        bool _checked;
        bool _dirty;
        Autodesk.Revit.DB.Parameter _param;
        private bool _instance;
        /// <summary>
        /// Replacing the parameter also refreshes the cached name and marks the entry dirty. It
        /// raises notifications for Param, ParamName and IsDirty.
        /// </summary>
        public Autodesk.Revit.DB.Parameter Param
        {
            get { return _param; }
            set { if (_param != value) { _param = value; _pName = Param.Definition.Name; _dirty = true; OnPropertyChanged("Param"); OnPropertyChanged("ParamName"); OnPropertyChanged("IsDirty"); } }
        }
        public bool IsInstance
        {
            get { return _instance; }
            set { if (_instance != value) { _instance = value; _dirty = true; OnPropertyChanged("IsInstance"); OnPropertyChanged("IsDirty"); } }
        }
        public bool IsChecked
        {
            get { return _checked; }
            // Any change marks the entry dirty. Checking and then unchecking leaves IsDirty true
            // until a parent or caller clears it.
            set { if (_checked != value) { _checked = value; _dirty = true; OnPropertyChanged("IsChecked"); OnPropertyChanged("IsDirty"); } }
        }
        public bool IsDirty
        {
            get { return _dirty; }
            set { if (_dirty != value) { _dirty = value; OnPropertyChanged("IsDirty"); } }
        }
        /// <summary>
        /// A cached copy of the definition name, kept in step by the Param setter and the
        /// constructor.
        /// </summary>
        private string _pName = string.Empty;
        public string ParamName
        {
            get { return this._pName; }
        }
        /// <summary>
        /// The constructor writes the fields directly, so a new entry starts unchecked and clean
        /// and raises no events.
        /// </summary>
        public ParameterData(Autodesk.Revit.DB.Parameter p, bool inst)
        {
            this._param = p;
            this._pName = p.Definition.Name;
            this._instance = inst;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    [System.Diagnostics.DebuggerDisplay("{ParamType}")]
    public class ParamList : INotifyPropertyChanged
    {
        public enum ParameterTypes { Type, Instance };
        public ParameterTypes ParamType { get; set; }
        public ObservableCollection<ParameterData> Params { get; set; }
        /// <summary>
        /// Returns the same list instance that ColChange maintains. Callers therefore see later
        /// updates, and any change they make alters the shared list.
        /// </summary>
        public List<string> paramNames { get { return allParamNames; } }
        public string ParamTypeText
        {
            get
            {
                // For example, ParamType Instance gives "Instance Parameters".
                return this.ParamType.ToString() + " Parameters";
            }
        }

        public bool HasParams
        {
            get { return this.Params.Count > 0; }
        }

        public bool IsChecked
        {
            get { return Params.Where(x => x.IsChecked).FirstOrDefault() != null; }
            set { foreach (var p in Params) { p.IsChecked = value; } }
        }

        public bool IsDirty
        {
            get { return Params.Where(x => x.IsDirty).FirstOrDefault() != null; }
            set { foreach (var p in Params) { p.IsDirty = value; } }
        }
        bool _exp = false;
        public bool IsExpanded
        {
            get { return _exp; }
            set { if (_exp != value) { _exp = value; OnPropertyChanged("IsExpanded"); } }
        }

        /// <summary>
        /// Distinct parameter names currently present in Params, in first-added order.
        /// </summary>
        List<string> allParamNames = new List<string>();

        public ParamList(ParameterTypes pType)
        {
            this.ParamType = pType;
            Params = new ObservableCollection<ParameterData>();
            Params.CollectionChanged += this.ColChange;
        }

        /// <summary>
        /// New entries are wired for IsChecked forwarding, and their names are appended only if
        /// they are not already listed.
        /// </summary>
        void ColChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ParameterData p in e.NewItems)
                {
                    p.PropertyChanged += this.PropChange;
                    if (!allParamNames.Contains( p.ParamName))
                    {
                        allParamNames.Add(p.ParamName);
                    }
                }
            }
            
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    foreach(var pd in e.OldItems)
                    {
                        if( allParamNames.Contains((pd as ParameterData).ParamName) )
                        {
                            
                            // When this event fires, Params no longer contains the removed item.
                            // With two entries named "Mark", removing one leaves a count of 1, so
                            // the name stays.
                            if(Params.Where(x=> x.ParamName == (pd as ParameterData).ParamName).Count() == 0)
                            {
                                allParamNames.Remove((pd as ParameterData).ParamName);
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // rebuild all parameter names, in the same list that paramNames hands out
                    allParamNames.Clear();
                    // A Clear on Params raises Reset after the items are gone, so this leaves the
                    // name list empty.
                    allParamNames.AddRange(Params.Select(x => x.ParamName));
                    break;
                // Add is already handled above. Replace and Move reach this branch, so the names
                // of replaced entries stay in the list.
                default:
                    break;
            }
                

        }
        /// <summary>
        /// Only IsChecked is forwarded to the category. Other entry property changes stop here.
        /// </summary>
        void PropChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked") OnPropertyChanged("IsChecked");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

    }
}
