/*
 * A dialog where the user chooses, per COBie sheet and field, how values are filled, and picks the
 * contact for created-by data. The constructor builds a fixed list of FieldData entries, resets
 * each one to its default and binds the FieldsVM as data context. The default-settings and
 * contacts buttons share the static SharedData.myXS extensible-storage wrapper. They rebuild it
 * when it is missing or belongs to another document path, then open child windows owned by this
 * one. Contact edits are written back to extensible storage before the view model is told to
 * refresh its contact options. Finish closes with a true result only when a contact is selected
 * wherever CreatedBy is to be set.
 */
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Interaction logic for Dlg_Fields.xaml
    /// </summary>
    public partial class Dlg_Fields : Window
    {
        //Vars
        private UIDocument _doc;
        /// <summary>
        /// The public getter lets code outside the window read the field settings and
        /// SelectedContact chosen here; only the constructor assigns it.
        /// </summary>
        public FieldsVM myVM { get; private set; }
        public Dlg_Fields(UIDocument Doc)
        {
            InitializeComponent();
            _doc = Doc;

            myVM = new FieldsVM();
            // Each entry pairs a sheet name with a field name. Finish looks up CreatedBy by field
            // name, so if that entry is renamed or removed, FirstOrDefault returns null and the
            // contact check is skipped.
            myVM.AllFields.Add(new FieldData("All", "CreatedBy"));
            myVM.AllFields.Add(new FieldData("All", "CreatedOn"));
            myVM.AllFields.Add(new FieldData("Facility", "Name"));
            myVM.AllFields.Add(new FieldData("Facility", "ProjectName"));
            myVM.AllFields.Add(new FieldData("Floor", "Elevation"));
            myVM.AllFields.Add(new FieldData("Floor", "Name"));
            myVM.AllFields.Add(new FieldData("Space", "Name"));
            myVM.AllFields.Add(new FieldData("Space", "GrossArea"));
            myVM.AllFields.Add(new FieldData("Space", "NetArea"));
            myVM.AllFields.Add(new FieldData("Type", "Name"));
            myVM.AllFields.Add(new FieldData("Type", "Category"));
            myVM.AllFields.Add(new FieldData("Type", "Description"));
            myVM.AllFields.Add(new FieldData("Type", "Manufacturer"));
            myVM.AllFields.Add(new FieldData("Type", "ModelNumber"));
            myVM.AllFields.Add(new FieldData("Type", "ReplacementCost"));
            myVM.AllFields.Add(new FieldData("Component", "Name"));
            myVM.AllFields.Add(new FieldData("Component", "Space"));
            myVM.AllFields.Add(new FieldData("System", "Name"));

            // Resetting runs after every entry is added, so all fields start from their defaults
            // before the list is bound.
            foreach (FieldData myFd in myVM.AllFields) { myFd.SetToDefault(); }

            // The data context is set last, so the bindings see the fully built and reset field
            // list.
            this.DataContext = myVM;
        }

        //Controls
        private void btn_Default_Click(object sender, RoutedEventArgs e)
        {
            // The cached storage wrapper is reused only while it is tied to this document's path.
            // A missing wrapper, a null document or a different project path forces a fresh
            // COBieXS to be built from _doc.
            if (SharedData.myXS == null || SharedData.myXS.RevDoc.Document == null || SharedData.myXS.RevDoc.Document.PathName != _doc.Document.PathName)
            { SharedData.myXS = new COBieXS(_doc); }
            // A freshly built wrapper can still lack SettingVM, so this check stops the command
            // when storage could not be read.
            if (SharedData.myXS == null || SharedData.myXS.SettingVM == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Setting the owner keeps the settings window modal over this dialog.
            Wnd_DefSettings myWnd = new Wnd_DefSettings(SharedData.myXS.SettingVM);
            myWnd.Owner = this;
            myWnd.ShowDialog();
        }
        /// <summary>
        /// Each of these buttons applies the same choice to every field in the list.
        /// </summary>
        private void btn_Blank_Click(object sender, RoutedEventArgs e) { foreach (FieldData myFd in myVM.AllFields) { myFd.SetBlank = true; } }
        private void btn_All_Click(object sender, RoutedEventArgs e) { foreach (FieldData myFd in myVM.AllFields) { myFd.SetAll = true; } }
        private void btn_None_Click(object sender, RoutedEventArgs e) { foreach (FieldData myFd in myVM.AllFields) { myFd.SetNone = true; } }
        private void btn_Contacts_Click(object sender, RoutedEventArgs e)
        {
            if (SharedData.myXS == null || SharedData.myXS.RevDoc.Document.PathName != _doc.Document.PathName)
            { SharedData.myXS = new COBieXS(_doc); }
            if (SharedData.myXS == null || SharedData.myXS.ContactVM == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Wnd_Contacts myWnd = new Wnd_Contacts(SharedData.myXS.ContactVM);
            myWnd.Owner = this;
            // ShowDialog returns a nullable bool; storage is written only on a true result and
            // only when the contact list reports changes through isDirty.
            if (myWnd.ShowDialog().Value)
            {
                if (myWnd.myVM.isDirty)
                {
                    XmlDocument myXmlDoc = myWnd.myVM.GetXml();
                    // The whole contact list is serialised to XML and stored under the
                    // XSContactsName field.
                    SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactsName, myXmlDoc.OuterXml, "Store contacts in Extensible Storage");

                    // References are updated only when the reference manager loaded without error,
                    // so a reference list that failed to load is not written back.
                    if (SharedData.myXS.RefMgr.LoadException == null)
                    {
                        if (!string.IsNullOrEmpty(myWnd.myVM.DefaultCreator))
                        {
                            // The Revit user name keys the reference: a user without one gets a
                            // new ContactReference, and an existing one has its email replaced by
                            // the chosen default creator.
                            ContactReference myContRef = SharedData.myXS.RefMgr.GetReference(SharedData.myXS.RevDoc.Application.Application.Username);
                            if (myContRef == null)
                            {
                                myContRef = new ContactReference(SharedData.myXS.RevDoc.Application.Application.Username, myWnd.myVM.DefaultCreator);
                                SharedData.myXS.RefMgr.AllReferences.Add(myContRef);
                            }
                            else { myContRef.ContactEmail = myWnd.myVM.DefaultCreator; }
                            // Contacts are matched by exact email text; if none matches, the
                            // current selection is left as it was.
                            Contact myCont = SharedData.myXS.ContactVM.Contacts.Where(x => x.EmailText == myContRef.ContactEmail).FirstOrDefault();
                            if (myCont != null) { myVM.SelectedContact = myCont; }
                        }
                        // The reference list is saved even when no default creator was chosen.
                        SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.RefMgr.GetXml().OuterXml, "Store Contact References");
                    }
                    // This is raised after saving, so bound contact choices reflect the edited
                    // list.
                    myVM.OnPropertyChanged("ContactOptions");
                }
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; Close(); }
        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            //Contact
            FieldData myFD = myVM.AllFields.Where(x => x.FieldName == "CreatedBy").FirstOrDefault();
            // A CreatedBy field set to anything but None needs a selected contact, otherwise the
            // dialog stays open.
            if (myFD != null && myFD.FieldSetting != FieldData.FieldSettings.None && myVM.SelectedContact == null)
            {
                MessageBox.Show("You have selected to set contacts but no valid contact is selected.  Please select a contact before proceeding.",
                    "No Contact", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //Finish
            DialogResult = true;
            Close();
        }
    }
}
