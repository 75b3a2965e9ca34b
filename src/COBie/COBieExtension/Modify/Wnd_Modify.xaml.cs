/*
 * Gives three buttons that open modal dialogs owned by this window for the document passed to the
 * constructor. When Identify or Fields closes with OK, its view model writes into the document and
 * the returned failures go to ShowErrors. Before Fields opens, SharedData.myXS is rebuilt if it is
 * missing or was made for another document path.
 */
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Windows;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Interaction logic for Wnd_Modify.xaml. Starts Identify, Fields and the parameter map view, and
    /// has the view models write the dialogs' results into the model.
    /// </summary>
    public partial class Wnd_Modify : Window
    {
        //Vars
        private UIDocument _doc;
        public Wnd_Modify(UIDocument Doc)
        {
            InitializeComponent();
            _doc = Doc;
        }

        //Controls
        private void btn_Identify_Click(object sender, RoutedEventArgs e)
        {
            Dlg_Identify myDlg = new Dlg_Identify(_doc);
            myDlg.Owner = this;
            // ShowDialog returns a nullable bool, so only OK (true) writes the flags; Cancel or
            // closing the window (false) writes nothing.
            if (myDlg.ShowDialog() == true)
                ShowErrors("The COBie flag could not be set on these elements:", myDlg.myContext.WriteFlags(_doc.Document));
        }
        private void btn_Fields_Click(object sender, RoutedEventArgs e)
        {
            // The contact choice lists the contacts stored in this document.
            if (SharedData.myXS == null || SharedData.myXS.RevDoc.Document == null || SharedData.myXS.RevDoc.Document.PathName != _doc.Document.PathName)
            { SharedData.myXS = new COBieXS(_doc); }
            // A storage object without a contact view model stops the command here, before the
            // Fields dialog is created.
            if (SharedData.myXS.ContactVM == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Dlg_Fields myDlg = new Dlg_Fields(_doc);
            myDlg.Owner = this;
            // Preselects the stored default contact, so the user starts from it rather than from
            // no contact.
            myDlg.myVM.SelectedContact = SharedData.myXS.ContactVM.DefaultContact;
            if (myDlg.ShowDialog() == true)
                ShowErrors("These fields could not be written:", myDlg.myVM.WriteFields(_doc.Document));
        }
        private void btn_ParamMap_Click(object sender, RoutedEventArgs e)
        {
            // Only displays the shared map, so the dialog's result is ignored.
            Dlg_MapDisplay myDlg = new Dlg_MapDisplay(SharedData.ParamMap);
            myDlg.Owner = this;
            myDlg.ShowDialog();
        }
        private void btn_Close_Click(object sender, RoutedEventArgs e) { Close(); }

        //Functions
        private void ShowErrors(string desc, List<string> errors)
        {
            // An empty failure list shows no dialog at all, so a fully successful write stays
            // silent.
            if (errors.Count == 0)
                return;
            Dlg_ErrorList myDlg = new Dlg_ErrorList(desc);
            foreach (string s in errors) { myDlg.Items.Add(s); }
            myDlg.Owner = this;
            myDlg.ShowDialog();
        }
    }
}
