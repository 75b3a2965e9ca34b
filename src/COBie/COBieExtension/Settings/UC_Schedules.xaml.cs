/*
 * Code-behind for a schedule-selection panel bound to a SettingsSchedules. Select all and select
 * none both go through SetAllSchedules, which writes one value to every schedule flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Schedules.xaml
    /// </summary>
    public partial class UC_Schedules : UserControl
        {
        public UC_Schedules()
            {
            InitializeComponent();
            }

        private void btn_SelectAll_Click(object sender, RoutedEventArgs e)
            {
            SetAllSchedules(true);
            }

        private void btn_SelectNone_Click(object sender, RoutedEventArgs e)
            {
            SetAllSchedules(false);
            }

        private void SetAllSchedules(bool setValue)
            {
            // The type check makes a click with no DataContext, or one of another type, a no-op
            // rather than an exception.
            if (this.DataContext is SettingsSchedules)
                {
                SettingsSchedules s = (SettingsSchedules)this.DataContext;

                // All twelve flags get the same value. A flag not listed here would keep its old
                // state after select all or select none.
                s.Levels = setValue;
                s.Families = setValue;
                s.Doors = setValue;
                s.Windows = setValue;
                s.Types = setValue;
                s.Spaces = setValue;
                s.Rooms = setValue;
                s.DuctSystems = setValue;
                s.PipeSystems = setValue;
                s.ElectricalCircuits = setValue;
                s.SwitchSystems = setValue;
                s.OmniClass = setValue;
                }
            }
        }
    }
