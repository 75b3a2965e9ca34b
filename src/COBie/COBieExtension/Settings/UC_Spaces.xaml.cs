using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Spaces.xaml
    /// </summary>
    public partial class UC_Spaces : UserControl
        {
        public UC_Spaces()
            {
            InitializeComponent();
            }

        private void btn_AllRooms_Click(object sender, RoutedEventArgs e)
            {
            // These handlers cast without checking, so a DataContext other than SettingsSpaces
            // throws.
            SettingsSpaces s = (SettingsSpaces)this.DataContext;

            foreach (CategoryData cat in s.CategorySettings)
                {
                cat.asRoom = true;
                }
            }

        private void btn_AllSpaces_Click(object sender, RoutedEventArgs e)
            {
            SettingsSpaces s = (SettingsSpaces)this.DataContext;

            foreach (CategoryData cat in s.CategorySettings)
                {
                cat.asRoom = false;
                }
            }

        /// <summary>
        /// Each category takes its preset AllMepOption: Room maps to a room, and any other option
        /// maps to a space.
        /// </summary>
        private void btn_SpacesMEP_Click(object sender, RoutedEventArgs e)
            {
            SettingsSpaces s = (SettingsSpaces)this.DataContext;

            foreach (CategoryData cat in s.CategorySettings)
                {
                if (cat.AllMepOption == CategoryData.RoomOptionTypes.Room)
                    cat.asRoom = true;
                else
                    cat.asRoom = false;
                }
            }

        /// <summary>
        /// Same mapping using MepRunOption: only Room gives a room.
        /// </summary>
        private void btn_MEPRuns_Click(object sender, RoutedEventArgs e)
            {
            SettingsSpaces s = (SettingsSpaces)this.DataContext;

            foreach (CategoryData cat in s.CategorySettings)
                {
                if (cat.MepRunOption == CategoryData.RoomOptionTypes.Room)
                    cat.asRoom = true;
                else
                    cat.asRoom = false;
                }
            }

        /// <summary>
        /// Restores each category from DefaultOption; every value other than Room becomes a
        /// space.
        /// </summary>
        private void btn_Default_Click(object sender, RoutedEventArgs e)
            {
            SettingsSpaces s = (SettingsSpaces)this.DataContext;

            foreach (CategoryData cat in s.CategorySettings)
                {
                if (cat.DefaultOption == CategoryData.RoomOptionTypes.Room)
                    cat.asRoom = true;
                else
                    cat.asRoom = false;
                }
            }
        }
    }
