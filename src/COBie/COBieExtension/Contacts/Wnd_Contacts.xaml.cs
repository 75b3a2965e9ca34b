using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// Interaction logic for Wnd_Contacts.xaml. Edits the given view model in place; the caller
    /// stores it when the window returns true and myVM.isDirty is set. Any other close puts the
    /// contacts, references, default creator and dirty flag back as they were on opening.
    /// </summary>
    public partial class Wnd_Contacts : Window
    {
        /// <summary>
        /// Read by the caller after the window closes.
        /// </summary>
        public ContactDialogVM myVM { get; private set; }

        // The listed contact being edited; null while a new contact is being created.
        private Contact _editTarget = null;

        // What the window can change, as it was on opening: the listed contacts with each field's
        // value, and each reference with its user name and email.
        private readonly List<Contact> _openContacts;
        private readonly List<Tuple<ContactField, string>> _openFields;
        private readonly List<Tuple<ContactReference, string, string>> _openRefs;
        private readonly string _openCreator;
        private readonly bool _openDirty;

        public Wnd_Contacts(ContactDialogVM vm)
        {
            InitializeComponent();
            myVM = vm;
            _openContacts = vm.Contacts.ToList();
            _openFields = _openContacts.SelectMany(c => c.AllFields).Select(f => Tuple.Create(f, f.Value)).ToList();
            _openRefs = SharedData.myXS.RefMgr.AllReferences.Select(r => Tuple.Create(r, r.RevitID, r.ContactEmail)).ToList();
            _openCreator = vm.DefaultCreator;
            _openDirty = vm.isDirty;
            cmb_ImportMode.ItemsSource = Enum.GetValues(typeof(ContactDialogVM.ImportMode));
            cmb_ImportMode.SelectedItem = ContactDialogVM.ImportMode.AddIgnore;
            this.DataContext = myVM;
        }

        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            _editTarget = null;
            myVM.EditingContact = new Contact(string.Empty, string.Empty, string.Empty, string.Empty, null);
            myVM.EditMode = true;
        }

        private void btn_Edit_Click(object sender, RoutedEventArgs e)
        {
            // A copy is edited, so Discard leaves the listed contact as it was.
            _editTarget = lst_Contacts.SelectedItem as Contact;
            if (_editTarget == null)
                return;
            myVM.EditingContact = _editTarget.Clone();
            myVM.EditMode = true;
        }

        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            Contact c = lst_Contacts.SelectedItem as Contact;
            if (c == null)
                return;
            myVM.Contacts.Remove(c);
            myVM.isDirty = true;
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            Contact c = myVM.EditingContact;
            // An empty creator is shown as the default choice; store what is shown.
            if (string.IsNullOrEmpty(c.Creator.Value))
                c.Creator.Value = myVM.SelectedCreator;
            foreach (ContactField f in c.RequiredFields)
            {
                ValidationResult res = new ContactValidator() { ValidatingField = f }.Validate(f.Value, CultureInfo.CurrentCulture);
                if (!res.IsValid)
                {
                    MessageBox.Show(res.ErrorContent.ToString(), "Contact", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            if (_editTarget == null)
                myVM.Contacts.Add(c);
            else
                _editTarget.CloneFromExisting(c);
            myVM.isDirty = true;
            btn_Discard_Click(sender, e);
            lst_Contacts.Items.Refresh();
        }

        private void btn_Discard_Click(object sender, RoutedEventArgs e)
        {
            _editTarget = null;
            myVM.EditingContact = null;
            myVM.EditMode = false;
        }

        private void btn_Claim_Click(object sender, RoutedEventArgs e)
        {
            // Links the current Revit user to this contact; it also becomes the default creator,
            // which the caller stores as this user's reference.
            Contact c = lst_Contacts.SelectedItem as Contact;
            if (c == null)
                return;
            SharedData.myXS.RefMgr.AllReferences.Add(new ContactReference(SharedData.myXS.RefMgr.RevitUserName, c.EmailText));
            cmb_DefaultCreator.SelectedValue = c.EmailText;
            myVM.isDirty = true;
        }

        private void btn_Detach_Click(object sender, RoutedEventArgs e)
        {
            ContactReference cRef = SharedData.myXS.RefMgr.GetReference(SharedData.myXS.RefMgr.RevitUserName);
            if (cRef == null)
                return;
            SharedData.myXS.RefMgr.AllReferences.Remove(cRef);
            cmb_DefaultCreator.SelectedIndex = -1;
            myVM.isDirty = true;
        }

        private void cmb_DefaultCreator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection comes from the binding while the window loads, not from the user.
            if (IsLoaded)
                myVM.isDirty = true;
        }

        private void btn_Import_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
            if (dlg.ShowDialog(this) != true)
                return;
            List<Contact> before = myVM.Contacts.ToList();
            Exception ex = myVM.ImportContacts(File.ReadAllText(dlg.FileName), (ContactDialogVM.ImportMode)cmb_ImportMode.SelectedItem);
            // Imported contacts come from XML, so they are subscribed to reference changes here.
            foreach (Contact c in myVM.Contacts.Except(before))
                c.SetupRefMgrSubscription(SharedData.myXS.RefMgr);
            // A failed import keeps the contacts read before the failure, so the list may still
            // have changed.
            myVM.isDirty = true;
            if (ex != null)
                MessageBox.Show(ex.Message, "Import Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void btn_Export_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "XML Files (*.xml)|*.xml";
            if (dlg.ShowDialog(this) != true)
                return;
            myVM.GetXml().Save(dlg.FileName);
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (DialogResult == true)
                return;
            // Cancel or the close box: the bindings are let go first, so that emptying the lists
            // below writes nothing back into the view model.
            DataContext = null;
            btn_Discard_Click(this, null);
            myVM.Contacts.Clear();
            foreach (Contact c in _openContacts)
                myVM.Contacts.Add(c);
            foreach (Tuple<ContactField, string> f in _openFields)
                f.Item1.Value = f.Item2;
            SharedData.myXS.RefMgr.AllReferences.Clear();
            foreach (Tuple<ContactReference, string, string> r in _openRefs)
            {
                r.Item1.RevitID = r.Item2;
                r.Item1.ContactEmail = r.Item3;
                SharedData.myXS.RefMgr.AllReferences.Add(r.Item1);
            }
            myVM.DefaultCreator = _openCreator;
            myVM.isDirty = _openDirty;
        }
    }
}
