using System;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Names.xaml; the controls bind to SettingsNames.
    /// </summary>
    public partial class UC_Names : UserControl
        {
        public UC_Names()
            {
            InitializeComponent();
            // Both list choices offer every ListOptions member.
            cb_Zones.ItemsSource = Enum.GetValues(typeof(SettingsNames.ListOptions));
            cb_Components.ItemsSource = Enum.GetValues(typeof(SettingsNames.ListOptions));
            }
        }
    }
