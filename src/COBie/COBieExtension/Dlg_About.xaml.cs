using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Interaction logic for Dlg_About.xaml; the view of AboutVM.
    /// </summary>
    public partial class Dlg_About : Window
    {
        public Dlg_About()
        {
            InitializeComponent();
            this.DataContext = new AboutVM();
        }

        /// <summary>
        /// Site and email links open in their default handler (browser, mail program).
        /// </summary>
        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
            e.Handled = true;
        }
    }
}
