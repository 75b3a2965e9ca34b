using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Units.xaml; the controls bind to SettingsUnits.
    /// </summary>
    public partial class UC_Units : UserControl
        {
        public UC_Units()
            {
            InitializeComponent();
            }
        }
    }
