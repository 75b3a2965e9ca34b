/*
 * Landing window for the COBie tools, opened on a Revit UIDocument. Its contacts and
 * default-settings buttons reuse a COBieXS held in SharedData, rebuild it when it belongs to a
 * different document path, and open child dialogs bound to its view models. When changed contacts
 * are accepted, they are written back to extensible storage as XML, together with a mapping from
 * the current Revit user name to the default creator. Accepting the settings dialog sets
 * SettingsFinished, and Finish or Cancel sets DialogResult for the caller.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension.Landing
{
    /// <summary>
    /// Interaction logic for Wnd_Landing.xaml
    /// </summary>
    public partial class Wnd_Landing : Window
    {
        private UIDocument _doc;
        public bool SettingsFinished { get; set; }


        public Wnd_Landing(UIDocument Doc)
        {
            InitializeComponent();
            _doc = Doc;
            try
            {
                // Records the document's folder in SharedData; if the path can't be turned into a
                // directory, the catch leaves ProjectPath unchanged.
                SharedData.ProjectPath = System.IO.Path.GetDirectoryName(Doc.Document.PathName);
            }
            catch{}
            SettingsFinished = false;
        }

        private void btn_ManageContacts_Click(object sender, RoutedEventArgs e)
        {
            // SharedData.myXS is a static cache that is rebuilt only when it is missing or was
            // read from a different document path, so the same document reuses it.
            if (SharedData.myXS == null || SharedData.myXS.DocumentPath != _doc.Document.PathName)
            {
                SharedData.myXS = new COBieXS(_doc);
            }

            // A null ContactVM means the storage could not be read, so the command stops here.
            if (SharedData.myXS == null || SharedData.myXS.ContactVM == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Wnd_Contacts contactsWindow = new Wnd_Contacts(SharedData.myXS.ContactVM);
            contactsWindow.Owner = this;
            bool? result = contactsWindow.ShowDialog();
            // Storage is written only when the dialog was accepted and the contacts were changed.
            if (result.Value && contactsWindow.myVM.isDirty)
            {
                XmlDocument myXmlDoc = contactsWindow.myVM.GetXml();
                SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactsName, myXmlDoc.OuterXml, "Store contacts in Extensible Storage");

                //update the creator field in the contact references as well
                if (SharedData.myXS.RefMgr.LoadException == null && !String.IsNullOrEmpty(contactsWindow.myVM.DefaultCreator))
                {
                    // This block runs only if the references loaded without error and a default
                    // creator is set. References are keyed by the Revit user name: an existing
                    // entry gets its email replaced, and otherwise a new one is added.
                    ContactReference cur = SharedData.myXS.RefMgr.GetReference(SharedData.myXS.RevDoc.Application.Application.Username);
                    if (cur == null)
                    {
                        ContactReference newCR = new ContactReference(SharedData.myXS.RevDoc.Application.Application.Username, contactsWindow.myVM.DefaultCreator);
                        SharedData.myXS.RefMgr.AllReferences.Add(newCR);
                    }
                    else
                    {
                        cur.ContactEmail = contactsWindow.myVM.DefaultCreator;
                    }
                    // The whole reference list is serialized again and stored, not only the
                    // changed entry.
                    SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.RefMgr.GetXml().OuterXml, "Store Contact References");
                }

            }
        }

        private void btn_DefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            if (SharedData.myXS == null || SharedData.myXS.DocumentPath != _doc.Document.PathName)
            {
                SharedData.myXS = new COBieXS(_doc);
            }

            if (SharedData.myXS == null || SharedData.myXS.SettingVM == null)
            {
                MessageBox.Show("Failed to read extensible storage, could not run command.", "Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Wnd_DefSettings settingsWindow = new Wnd_DefSettings(SharedData.myXS.SettingVM);
            settingsWindow.Owner = this;
            bool? result = settingsWindow.ShowDialog();
            if (result.Value )
            {
                // Only an accepted settings dialog sets SettingsFinished, and this window never
                // resets it to false.
                SettingsFinished = true;
            }
        }

        private void btn_TutorialBasics_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Basic Tutorials");
        }

        private void btn_RevitCobie_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Revit and Cobie");
        }

        private void btn_Help_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(SharedData.HelpLink);
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void btn_Finish_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}
