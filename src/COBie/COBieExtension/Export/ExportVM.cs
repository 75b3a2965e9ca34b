/*
 * Holds export settings as bindable state: a target file path, a set of on/off export flags, a
 * US/UK template choice and a create-new versus append choice. Every setter raises PropertyChanged
 * so a bound view stays in sync. The paired properties USTemplate/UKTemplate and
 * CreateNew/AppendExisting each share one backing field and raise notices for both names, so
 * setting either side updates both. TotalSheets is computed on each read from the flags, and the
 * pu* properties look up popup entries by field name from a shared reader each time they are read.
 */
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
    /// <summary>
    /// The debugger view reads TotalSheets, so showing this object in the debugger counts the flags
    /// again.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ExportVM : New={CreateNew} : Sheets={TotalSheets} : Path={FilePath}")]
    public class ExportVM : INotifyPropertyChanged
    {
        private string _path = string.Empty;
        /// <summary>
        /// Every export flag and CreateNew start as true, so all sheets are selected and a new file
        /// is the default until the user changes them.
        /// </summary>
        private bool _contact = true;
        private bool _facility = true;
        private bool _floor= true;
        private bool _space = true;
        private bool _zone = true;
        private bool _type = true;
        private bool _component = true;
        private bool _system = true;
        private bool _attribute = true;
        private bool _coordinate = true;
        private bool _new = true;
        /// <summary>
        /// This one field backs USTemplate, UKTemplate and Template, so the two bool views can
        /// never both be true.
        /// </summary>
        private TemplateTypes _template = TemplateTypes.US;
        public bool USTemplate {
            get { return _template == TemplateTypes.US; }
            set
            {
                // There are only two templates, so setting false means the other one. This setter
                // has no change guard and raises both notices on every assignment, even when the
                // value is unchanged.
                if (value)
                    _template = TemplateTypes.US;
                else
                    _template = TemplateTypes.UK;
                // Both names are raised because a change to one bool always flips the other, and a
                // control bound to the other property must refresh as well.
                OnPropertyChanged("USTemplate");
                OnPropertyChanged("UKTemplate");
            }
        }
        public bool UKTemplate
        {
            get { return _template == TemplateTypes.UK; }
            set
            {
                if (value)
                    _template = TemplateTypes.UK;
                else
                    _template = TemplateTypes.US;
                OnPropertyChanged("USTemplate");
                OnPropertyChanged("UKTemplate");
            }
        }
        public enum TemplateTypes
        {
            US, UK
        }
        /// <summary>
        /// Read-only. The template can only be changed through USTemplate or UKTemplate, which
        /// keeps the two bool views consistent.
        /// </summary>
        public TemplateTypes Template { get { return _template; } }

        public string FilePath {
            get { return _path; }
            set
            {
                // The notice is raised only when the value actually changes. The export flags
                // below follow the same pattern.
                if (_path != value)
                {
                    _path = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }
        public bool ExportContact {
            get { return _contact; }
            set
            {
                if (_contact != value)
                {
                    _contact = value;
                    OnPropertyChanged("ExportContact");
                }
            }
        }
        public bool ExportFloor {
            get { return _floor; }
            set
            {
                if (_floor != value)
                {
                    _floor = value;
                    OnPropertyChanged("ExportFloor");
                }
            }
        }
        public bool ExportFacility {
            get { return _facility; }
            set
            {
                if (_facility != value)
                {
                    _facility = value;
                    OnPropertyChanged("ExportFacility");
                }
            }
        }
        public bool ExportSpace {
            get { return _space; }
            set
            {
                if (_space != value)
                {
                    _space = value;
                    OnPropertyChanged("ExportSpace");
                }
            }
        }
        public bool ExportZone {
            get { return _zone; }
            set
            {
                if (_zone != value)
                {
                    _zone = value;
                    OnPropertyChanged("ExportZone");
                }
            }
        }
        public bool ExportType {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("ExportType");
                }
            }
        }
        public bool ExportComponent {
            get { return _component; }
            set
            {
                if (_component != value)
                {
                    _component = value;
                    OnPropertyChanged("ExportComponent");
                }
            }
        }
        public bool ExportSystem {
            get { return _system; }
            set
            {
                if (_system != value)
                {
                    _system = value;
                    OnPropertyChanged("ExportSystem");
                }
            }
        }
        public bool ExportAttribute {
            get { return _attribute; }
            set
            {
                if (_attribute != value)
                {
                    _attribute = value;
                    OnPropertyChanged("ExportAttribute");
                }
            }
        }
        /// <summary>
        /// This flag is not among those counted by TotalSheets, so toggling it leaves the count
        /// unchanged.
        /// </summary>
        public bool ExportCoordinate {
            get { return _coordinate; }
            set
            {
                if (_coordinate != value)
                {
                    _coordinate = value;
                    OnPropertyChanged("ExportCoordinate");
                }
            }
        }
        public bool CreateNew {
            get { return _new; }
            set
            {
                if (_new != value)
                {
                    _new = value;
                    OnPropertyChanged("CreateNew");
                    // AppendExisting has no field of its own; it is derived as !_new, so its
                    // notice must go out here too.
                    OnPropertyChanged("AppendExisting");
                }
            }
        }
        public bool AppendExisting {
            get { return !_new; }
            set
            {
                // Because AppendExisting equals !_new, a value equal to _new means a change is
                // needed. For example, with _new true, setting AppendExisting to true stores false
                // and raises both notices.
                if (_new == value)
                {
                    _new = !value;
                    OnPropertyChanged("CreateNew");
                    OnPropertyChanged("AppendExisting");
                }
            }
        }
        /// <summary>
        /// Counts nine flags: with the defaults it returns 9, and clearing ExportZone gives 8. No
        /// notice is raised for this name when a flag changes, so a binding to it does not refresh
        /// by itself.
        /// </summary>
        public int TotalSheets {
            get {
                int total = 0;
                if (ExportContact) total++;
                if (ExportFloor) total++;
                if (ExportFacility) total++;
                if (ExportSpace) total++;
                if (ExportZone) total++;
                if (ExportType) total++;
                if (ExportComponent) total++;
                if (ExportSystem) total++;
                if (ExportAttribute) total++;
                return total;
            }
        }
        public PopupData puNew {
            get {
                // Returns the first entry whose FieldName matches exactly, or null if there is
                // none. The match is case- and space-sensitive, so "Create New" here and
                // "AppendExisting" below must match the reader's names as written.
                return SharedData.puReader.ExportPopups.Where(x => x.FieldName == "Create New").FirstOrDefault();
            }
        }
        public PopupData puAppend {
            get {
                return SharedData.puReader.ExportPopups.Where(x => x.FieldName == "AppendExisting").FirstOrDefault();
            }
        }
        public PopupData puExport {
            get {
                return SharedData.puReader.ExportPopups.Where(x => x.FieldName == "ExportFile").FirstOrDefault();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached. Each setter passes its own property name as a
        /// string, so renaming a property means updating that string too.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
