using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// View model for Dlg_Fields: the COBie fields with how each is to be filled, and the contact
    /// written as CreatedBy. WriteFields fills the fields in the model.
    /// </summary>
    public class FieldsVM : INotifyPropertyChanged
    {
        private Contact _contact;

        public ObservableCollection<FieldData> AllFields { get; private set; }
        public Contact SelectedContact
        {
            get { return _contact; }
            set { if (_contact != value) { _contact = value; OnPropertyChanged("SelectedContact"); } }
        }
        /// <summary>
        /// The contacts stored in the project, read anew on each read.
        /// </summary>
        public List<Contact> ContactOptions
        {
            get { return SharedData.myXS.ContactVM.Contacts.OrderBy(x => x.EmailText).ToList(); }
        }

        public FieldsVM()
        {
            AllFields = new ObservableCollection<FieldData>();
        }

        /// <summary>
        /// Writes every field not set to None into the parameter mapped for "COBie.Sheet.Field" on
        /// that sheet's elements, in one transaction: All overwrites, Blank fills only empty
        /// parameters. The "All" fields go to "COBie.CreatedBy"/"COBie.CreatedOn" on instances and
        /// "COBie.Type.CreatedBy"/"COBie.Type.CreatedOn" on types. Returns the element parameters
        /// that are missing or refused the value.
        /// </summary>
        public List<string> WriteFields(Document doc)
        {
            List<string> errors = new List<string>();
            Dictionary<string, List<Element>> sheets = GetSheetElements(doc);
            string now = DateTime.Now.ToString(SharedData.DateTimeFormat);

            using (Transaction t = new Transaction(doc, "Set COBie Fields"))
            {
                t.Start();
                foreach (FieldData myFd in AllFields.Where(x => x.FieldSetting != FieldData.FieldSettings.None))
                {
                    bool onlyBlank = myFd.FieldSetting == FieldData.FieldSettings.Blank;
                    if (myFd.SheetName == "All")
                    {
                        string value = myFd.FieldName == "CreatedBy" ? SelectedContact.EmailText : now;
                        foreach (KeyValuePair<string, List<Element>> sheet in sheets)
                        {
                            string paramName = SharedData.ParamMap.GetParamName(sheet.Key == "Type" ? "COBie.Type." + myFd.FieldName : "COBie." + myFd.FieldName);
                            foreach (Element e in sheet.Value)
                                SetParameter(e, paramName, value, onlyBlank, errors);
                        }
                    }
                    else if (sheets.ContainsKey(myFd.SheetName))
                    {
                        string paramName = SharedData.ParamMap.GetParamName("COBie." + myFd.SheetName + "." + myFd.FieldName);
                        foreach (Element e in sheets[myFd.SheetName])
                        {
                            object value = GetModelValue(doc, e, myFd.SheetName + "." + myFd.FieldName);
                            // Nothing in the model to copy (e.g. a type without a manufacturer).
                            if (value != null)
                                SetParameter(e, paramName, value, onlyBlank, errors);
                        }
                    }
                }
                t.Commit();
            }
            return errors;
        }

        /// <summary>
        /// The elements of each sheet, picked as the exporters pick them.
        /// </summary>
        private Dictionary<string, List<Element>> GetSheetElements(Document doc)
        {
            Dictionary<string, List<Element>> sheets = new Dictionary<string, List<Element>>();
            sheets.Add("Facility", new List<Element> { doc.ProjectInformation });
            sheets.Add("Floor", new FilteredElementCollector(doc).OfClass(typeof(Level)).Where(x => SharedData.ShouldElementExport(x)).ToList());
            sheets.Add("Space", new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).Where(x => (x is Room || x is Space) && SharedData.ShouldElementExport(x)).ToList());
            sheets.Add("Type", new List<Element>());
            sheets.Add("Component", new List<Element>());
            ParameterMapping pm = SharedData.ParamMap.Mappings.Where(x => x.ParameterName == "COBie.Type.AssetType").FirstOrDefault();
            if (pm != null)
            {
                foreach (BuiltInCategory bic in pm.BICategories)
                {
                    sheets["Type"].AddRange(new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsElementType().Where(x => SharedData.ShouldElementExport(x)));
                    sheets["Component"].AddRange(new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsNotElementType().Where(x => SharedData.ShouldElementExport(x)));
                }
            }
            sheets.Add("System", new FilteredElementCollector(doc).OfClass(typeof(MEPSystem)).Where(x => SharedData.ShouldElementExport(x)).ToList());
            return sheets;
        }

        /// <summary>
        /// The model's value for one "Sheet.Field" of an element, or null when the model has none.
        /// </summary>
        private object GetModelValue(Document doc, Element e, string field)
        {
            switch (field)
            {
                case "Facility.Name":
                case "Facility.ProjectName": return doc.ProjectInformation.Name;
                case "Floor.Elevation": return ((Level)e).Elevation;
                case "Space.GrossArea":
                case "Space.NetArea": return ((SpatialElement)e).Area;
                case "Type.Category": return e.Category.Name;
                case "Type.Description": return GetBuiltInValue(e, BuiltInParameter.ALL_MODEL_DESCRIPTION);
                case "Type.Manufacturer": return GetBuiltInValue(e, BuiltInParameter.ALL_MODEL_MANUFACTURER);
                case "Type.ModelNumber": return GetBuiltInValue(e, BuiltInParameter.ALL_MODEL_MODEL);
                case "Type.ReplacementCost": return GetBuiltInValue(e, BuiltInParameter.ALL_MODEL_COST);
                case "Component.Space": return e is FamilyInstance ? SharedData.GetSpaceName((FamilyInstance)e) : null;
                default: return e.Name; // Floor, Space, Type, Component and System names
            }
        }

        private object GetBuiltInValue(Element e, BuiltInParameter bip)
        {
            Parameter p = e.get_Parameter(bip);
            if (p == null) return null;
            if (p.StorageType == StorageType.Double) return p.AsDouble();
            return string.IsNullOrEmpty(p.AsString()) ? null : p.AsString();
        }

        /// <summary>
        /// Sets one parameter of an element, converting the value to the parameter's storage type.
        /// With onlyBlank a parameter that already holds a value is left as it is. A missing, read-only
        /// parameter, or one that refuses the value, is added to errors instead.
        /// </summary>
        internal static void SetParameter(Element e, string paramName, object value, bool onlyBlank, List<string> errors)
        {
            Parameter p = string.IsNullOrEmpty(paramName) ? null : e.LookupParameter(paramName);
            bool done = false;
            if (p != null && !p.IsReadOnly)
            {
                bool filled = p.StorageType == StorageType.String ? !string.IsNullOrEmpty(p.AsString()) : p.HasValue;
                if (onlyBlank && filled)
                    return;
                double d;
                int i;
                switch (p.StorageType)
                {
                    case StorageType.String:
                        done = p.Set(value.ToString());
                        break;
                    case StorageType.Double:
                        if (value is double) d = (double)value;
                        else if (!double.TryParse(value.ToString(), out d)) break;
                        done = p.Set(d);
                        break;
                    case StorageType.Integer:
                        done = int.TryParse(value.ToString(), out i) && p.Set(i);
                        break;
                }
            }
            if (!done)
                errors.Add(e.Name + " [" + e.Id.IntegerValue + "]: " + (p == null ? "missing parameter " : "could not set ") + paramName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }

    /// <summary>
    /// One COBie field of Dlg_Fields (a sheet and a column) and how it is to be filled. SetNone,
    /// SetBlank and SetAll are the radio buttons' views of FieldSetting.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{SheetName}.{FieldName} : {FieldSetting}")]
    public class FieldData : INotifyPropertyChanged
    {
        /// <summary>
        /// None leaves the field alone, Blank fills only empty parameters, All overwrites.
        /// </summary>
        public enum FieldSettings { None, Blank, All }

        private FieldSettings _setting = FieldSettings.None;

        public string SheetName { get; private set; }
        public string FieldName { get; private set; }
        public FieldSettings FieldSetting
        {
            get { return _setting; }
            set
            {
                if (_setting != value)
                {
                    _setting = value;
                    OnPropertyChanged("FieldSetting");
                    OnPropertyChanged("SetNone");
                    OnPropertyChanged("SetBlank");
                    OnPropertyChanged("SetAll");
                }
            }
        }
        public bool SetNone
        {
            get { return FieldSetting == FieldSettings.None; }
            set { if (value) FieldSetting = FieldSettings.None; }
        }
        public bool SetBlank
        {
            get { return FieldSetting == FieldSettings.Blank; }
            set { if (value) FieldSetting = FieldSettings.Blank; }
        }
        public bool SetAll
        {
            get { return FieldSetting == FieldSettings.All; }
            set { if (value) FieldSetting = FieldSettings.All; }
        }

        public FieldData(string sheet, string field)
        {
            SheetName = sheet;
            FieldName = field;
        }

        /// <summary>
        /// The default fills only empty fields, so nothing already entered is overwritten.
        /// </summary>
        public void SetToDefault() { FieldSetting = FieldSettings.Blank; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
