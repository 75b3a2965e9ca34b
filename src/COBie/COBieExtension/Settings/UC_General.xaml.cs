/*
 * Code-behind for a general-options panel bound to a SettingsGeneral. Four radio buttons are told
 * apart by their Tag text. RadioButton_Checked maps the checked button to one property and sets it
 * to true. UserControl_DataContextChanged copies the four properties into the buttons when the
 * settings object arrives. Those assignments can themselves raise RadioButton_Checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_General.xaml
    /// </summary>
    public partial class UC_General : UserControl
        {
        public UC_General()
            {
            InitializeComponent();
            }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
            {
            RadioButton rb = (RadioButton)sender;

            // These checks skip events raised before a SettingsGeneral is the DataContext, such as
            // those during XAML initialization.
            if (rb.DataContext != null)
                {
                if (rb.DataContext is SettingsGeneral)
                    {
                    SettingsGeneral s = (SettingsGeneral)rb.DataContext;

                    // The Tag string selects the property. A checked button only sets its own flag
                    // to true, and this handler clears none of the others. An unrecognised Tag
                    // falls to the default case and changes nothing.
                    switch (rb.Tag.ToString())
                        {
                        case "RevitID":
                            s.UseRevitID = true;
                            break;
                        case "GUID":
                            s.UseGUID = true;
                            break;
                        case "TypeProps":
                            s.UseDescFromTypeProps = true;
                            break;
                        case "FamType":
                            s.UseFamType = true;
                            break;
                        default:
                            break;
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
                    // Here a failed cast or any other exception is shown to the user in a message
                    // box, not silently ignored.
                    SettingsGeneral s = (SettingsGeneral)this.DataContext;

                    // A true value checks the button, which raises RadioButton_Checked and sets
                    // the same flag to true again.
                    rb_RevID.IsChecked = s.UseRevitID;
                    rb_GUID.IsChecked = s.UseGUID;
                    rb_TypeProps.IsChecked = s.UseDescFromTypeProps;
                    rb_FamType.IsChecked = s.UseFamType;
                    }
                catch (Exception ex)
                    {
                    MessageBox.Show(ex.ToString());
                    }
                }
            }
        }
    }
