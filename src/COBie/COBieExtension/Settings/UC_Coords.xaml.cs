/*
 * Code-behind for a coordinate-source panel whose DataContext is a SettingsCoords. There are four
 * element kinds: families, floors, rooms and spaces. Each kind has a Box/Point pair of radio
 * buttons. RadioButton_Checked turns a click into one boolean, the kind's ByBoundingBox flag.
 * UserControl_DataContextChanged fills the buttons from the settings when a new settings object
 * arrives. Each assignment in that step can raise RadioButton_Checked, which writes back into the
 * same object.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Coords.xaml
    /// </summary>
    public partial class UC_Coords : UserControl
        {
        public UC_Coords()
            {
            InitializeComponent();
            }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
            {
            RadioButton rb = (RadioButton)sender;

            // Checked can be raised before any DataContext is present, for example while the XAML
            // initial state is applied. The null and type checks make those early events no-ops.
            if (rb.DataContext != null)
                {
                if (rb.DataContext is SettingsCoords)
                    {
                    SettingsCoords s = (SettingsCoords)rb.DataContext;

                    // Each pair drives a single flag. The Box button stores true and the Point
                    // button stores false. Only the ByBoundingBox properties are written here.
                    if (rb == rb_FamBox)
                        {
                        s.FamilyByBoundingBox = true;
                        }
                    else if (rb == rb_FamPoint)
                        {
                        // Checking a Point button does not set a ByLocationPoint property. It only
                        // clears the matching ByBoundingBox flag.
                        s.FamilyByBoundingBox = false;
                        }
                    else if (rb == rb_FloorBox)
                        {
                        s.FloorsByBoundingBox = true;
                        }
                    else if (rb == rb_FloorPoint)
                        {
                        s.FloorsByBoundingBox = false;
                        }
                    else if (rb == rb_RoomBox)
                        {
                        s.RoomsByBoundingBox = true;
                        }
                    else if (rb == rb_RoomPoint)
                        {
                        s.RoomsByBoundingBox = false;
                        }
                    else if (rb == rb_SpaceBox)
                        {
                        s.SpacesByBoundingBox = true;
                        }
                    else if (rb == rb_SpacePoint)
                        {
                        s.SpacesByBoundingBox = false;
                        }
                    }
                }
            }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
            if (this.DataContext != null)
                {
                try
                    {
                    // A DataContext of another type makes this cast throw. The empty catch then
                    // leaves the buttons as they were.
                    SettingsCoords s = (SettingsCoords)this.DataContext;

                    // Each button that becomes checked fires RadioButton_Checked. For example, if
                    // FamilyByLocationPoint is true, the next line checks rb_FamPoint, and the
                    // handler sets FamilyByBoundingBox to false.
                    rb_FamBox.IsChecked = s.FamilyByBoundingBox;
                    rb_FamPoint.IsChecked = s.FamilyByLocationPoint;
                    rb_FloorBox.IsChecked = s.FloorsByBoundingBox;
                    rb_FloorPoint.IsChecked = s.FloorsByLocationPoint;
                    rb_RoomBox.IsChecked = s.RoomsByBoundingBox;
                    rb_RoomPoint.IsChecked = s.RoomsByLocationPoint;
                    rb_SpaceBox.IsChecked = s.SpacesByBoundingBox;
                    rb_SpacePoint.IsChecked = s.SpacesByLocationPoint;
                    }
                catch
                    {

                    }
                }
            }
        }
    }
