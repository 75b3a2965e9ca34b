using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// View model for Dlg_Identify: the categories the Type and Component sheets export, each with its
    /// element types and their placed instances. A type is checked when its COBie flag is set.
    /// </summary>
    public class IdentifyVM
    {
        private string _instParam;
        private string _typeParam;

        public ObservableCollection<CategoryData> Categories { get; private set; }

        /// <summary>
        /// paramNames[0] is the instance flag parameter ("COBie"), paramNames[1] the type flag
        /// parameter ("COBie.Type").
        /// </summary>
        public IdentifyVM(UIDocument Doc, List<string> paramNames)
        {
            _instParam = paramNames[0];
            _typeParam = paramNames[1];
            Categories = new ObservableCollection<CategoryData>();

            // The categories come from the AssetType mapping, as in the exporters.
            ParameterMapping pm = SharedData.ParamMap.Mappings.Where(x => x.ParameterName == "COBie.Type.AssetType").FirstOrDefault();
            if (pm == null)
                return;
            foreach (BuiltInCategory bic in pm.BICategories)
            {
                List<Element> types = new FilteredElementCollector(Doc.Document).OfCategory(bic).WhereElementIsElementType().ToElements().OrderBy(x => x.Name).ToList();
                // A category is listed under the name of its types' category, so one without types is left out.
                if (types.Count == 0)
                    continue;
                List<Element> instances = new FilteredElementCollector(Doc.Document).OfCategory(bic).WhereElementIsNotElementType().ToElements().ToList();

                CategoryData myCd = new CategoryData(types[0].Category.Name);
                foreach (Element t in types)
                {
                    Parameter p = t.LookupParameter(_typeParam);
                    myCd.Types.Add(new TypeData(t, instances.Where(x => x.GetTypeId() == t.Id).ToList(), p != null && p.AsInteger() == 1));
                }
                Categories.Add(myCd);
            }
        }

        /// <summary>
        /// Writes each listed type's flag and the flag of each of its instances (1 = Yes, 0 = No) in
        /// one transaction. Returns the elements whose flag parameter is missing or refused the value.
        /// </summary>
        public List<string> WriteFlags(Document doc)
        {
            List<string> errors = new List<string>();
            using (Transaction t = new Transaction(doc, "Identify COBie Elements"))
            {
                t.Start();
                foreach (CategoryData myCd in Categories)
                {
                    foreach (TypeData myTd in myCd.Types)
                    {
                        int flag = myTd.isChecked ? 1 : 0;
                        FieldsVM.SetParameter(myTd.RevitType, _typeParam, flag, false, errors);
                        foreach (Element e in myTd.Instances)
                            FieldsVM.SetParameter(e, _instParam, flag, false, errors);
                    }
                }
                t.Commit();
            }
            return errors;
        }
    }

    /// <summary>
    /// One category of the Identify tree. Its check state is derived from its types: true when all
    /// are checked, false when none are, null otherwise; setting it sets every type.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class CategoryData : INotifyPropertyChanged
    {
        private bool _exp = false;

        public string Name { get; private set; }
        public ObservableCollection<TypeData> Types { get; private set; }
        public bool HasTypes { get { return Types.Count > 0; } }
        public bool IsExpanded
        {
            get { return _exp; }
            set { if (_exp != value) { _exp = value; OnPropertyChanged("IsExpanded"); } }
        }
        public bool? IsChecked
        {
            get
            {
                if (Types.All(x => x.isChecked)) return true;
                if (Types.All(x => !x.isChecked)) return false;
                return null;
            }
            set
            {
                if (value.HasValue)
                    foreach (TypeData myTd in Types) { myTd.isChecked = value.Value; }
            }
        }

        public CategoryData(string name)
        {
            Name = name;
            Types = new ObservableCollection<TypeData>();
            Types.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (TypeData myTd in e.NewItems) { myTd.PropertyChanged += TypeChange; }
                OnPropertyChanged("HasTypes");
                OnPropertyChanged("IsChecked");
            };
        }

        void TypeChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "isChecked") OnPropertyChanged("IsChecked");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// One element type of the Identify tree with its placed instances; the instances follow the
    /// type's check when the flags are written.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name} : {isChecked}")]
    public class TypeData : INotifyPropertyChanged
    {
        private bool _checked;
        private bool _exp = false;

        public Element RevitType { get; private set; }
        public string Name { get { return RevitType.Name; } }
        public List<Element> Instances { get; private set; }
        public bool HasInstances { get { return Instances.Count > 0; } }
        public bool isChecked
        {
            get { return _checked; }
            set { if (_checked != value) { _checked = value; OnPropertyChanged("isChecked"); } }
        }
        public bool IsExpanded
        {
            get { return _exp; }
            set { if (_exp != value) { _exp = value; OnPropertyChanged("IsExpanded"); } }
        }

        public TypeData(Element type, List<Element> instances, bool check)
        {
            RevitType = type;
            Instances = instances;
            _checked = check;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
