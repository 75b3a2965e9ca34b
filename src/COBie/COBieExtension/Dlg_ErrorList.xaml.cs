/*
 * Shows a description above a list of error strings, in a window that binds to its own properties.
 * Items starts empty, so entries are added after the window is built, and the OK button closes it.
 */
namespace DORRENO.Revit.COBie.COBieExtension {
    public partial class Dlg_ErrorList : System.Windows.Window {
        public string Description {
            get;
            set;
        }
        public System.Collections.ObjectModel.ObservableCollection<string> Items {
            get;
            set;
        }
        public Dlg_ErrorList(string desc) {
            InitializeComponent();
            Items = new System.Collections.ObjectModel.ObservableCollection<string>();
            Description = desc;
            // Binding to itself lets the XAML read Description and Items directly, and because
            // Items is observable, entries added later still appear.
            this.DataContext = this;
        }
        private void btn_OK_Click(object sender, System.Windows.RoutedEventArgs e) {
            Close();
        }
    }
}
