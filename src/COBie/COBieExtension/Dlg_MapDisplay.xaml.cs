/*
 * Shows a ParameterMap by making it the data context for the window's XAML bindings.
 */
namespace DORRENO.Revit.COBie.COBieExtension {
    public partial class Dlg_MapDisplay : System.Windows.Window {
        public Dlg_MapDisplay(ParameterMap pm) {
            InitializeComponent();
            this.DataContext = pm;
        }
    }
}
