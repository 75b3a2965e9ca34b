/*
 * Code-behind for the finalize panel, which only loads its XAML and has no handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
    {
    /// <summary>
    /// Interaction logic for UC_Finalize.xaml
    /// </summary>
    public partial class UC_Finalize : UserControl
        {
        public UC_Finalize()
            {
            InitializeComponent();
            }
        }
    }
