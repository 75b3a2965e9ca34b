/*
 * Code-behind for an attribute-selection panel whose DataContext is expected to be a
 * SettingsAttributes. Four button handlers walk its catData collection of CategoryParameterData
 * entries and overwrite a flag on every entry. Select all and select none set IsChecked. Expand
 * all and collapse all share ChangeExpansion, which sets IsExpanded on each category and on each
 * of its ParamLists.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Attributes.xaml
    /// </summary>
    public partial class UC_Attributes : UserControl
        {
        public UC_Attributes()
            {
            InitializeComponent();
            }

        private void Btn_SelectAll_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // The cast comes first. If the DataContext is not a SettingsAttributes, it throws,
                // and the empty catch ends the click with no entry changed.
                SettingsAttributes d = (SettingsAttributes)this.DataContext;

                foreach (CategoryParameterData c in d.catData)
                    {
                    c.IsChecked = true;
                    }
                }
            catch
                {

                }
            }

        private void Btn_SelectNone_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Mirrors the select-all handler with false. A failed cast is also swallowed here.
                SettingsAttributes d = (SettingsAttributes)this.DataContext;

                foreach (CategoryParameterData c in d.catData)
                    {
                    c.IsChecked = false;
                    }
                }
            catch
                {

                }
            }

        private void Btn_ExpandAll_Click(object sender, RoutedEventArgs e)
            {
            ChangeExpansion(true);
            }

        /// <summary>
        /// Sets both levels, each category and every ParamList inside it, to the same value. Nested
        /// lists are then never left in a different state from their category. There is no try
        /// block here, so a DataContext of another type throws out of the click handler.
        /// </summary>
        private void ChangeExpansion(bool isExpanded)
            {
            SettingsAttributes d = (SettingsAttributes)this.DataContext;

            foreach (CategoryParameterData c in d.catData)
                {
                c.IsExpanded = isExpanded;

                foreach (ParamList p in c.ParamLists)
                    {
                    p.IsExpanded = isExpanded;
                    }
                }
            }

        private void Btn_CollapseAll_Click(object sender, RoutedEventArgs e)
            {
            ChangeExpansion(false);
            }
        }
    }
