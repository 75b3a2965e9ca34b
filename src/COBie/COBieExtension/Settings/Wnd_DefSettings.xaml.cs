using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Xml;

using DORRENO.Revit.COBie.COBieExtension;
using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Code behind for Wizard
    /// </summary>
    public partial class Wnd_DefSettings : Window
    {
        //Local bindings for obtaining references to the onscreen buttons
        public static RoutedCommand cmdNext = new RoutedCommand();
        public static RoutedCommand cmdPrev = new RoutedCommand();
        public static RoutedCommand cmdSave = new RoutedCommand();
        public static RoutedCommand cmdImport = new RoutedCommand();
        public static RoutedCommand cmdExport = new RoutedCommand();
        public static RoutedCommand cmdFinish = new RoutedCommand();
        public static RoutedCommand cmdSaveExport = new RoutedCommand();
        public static RoutedCommand cmdContacts = new RoutedCommand();

        /// <summary>
        /// When passing in the VM, join them on the current wizard VM
        /// </summary>
        /// <param name="vm"></param>
        public Wnd_DefSettings(WizardVM vm)
        {
            InitializeComponent();
            // The view model must be assigned before the bindings are added, because the
            // CanExecute handlers read myVM.
            myVM = vm;
            this.DataContext = myVM;

            //Create the keystroke bindings for the wizard
            cmdNext.InputGestures.Add(new KeyGesture(Key.Next));
            // Page Up moves to the previous page and Page Down to the next, matching Key.Prior and
            // Key.Next.
            cmdPrev.InputGestures.Add(new KeyGesture(Key.Prior));
            cmdSave.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
            cmdImport.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));

            //Hook the on screen buttons their commands
            CommandBinding cbNext = new CommandBinding(cmdNext, exec_Next, Avail_Forward);
            CommandBinding cbPrev = new CommandBinding(cmdPrev, exec_Previous, Avail_Back);
            CommandBinding cbSave = new CommandBinding(cmdSave, exec_Save, Avail_Always);
            CommandBinding cbSaveExp = new CommandBinding(cmdSaveExport, exec_SaveExport, Avail_Always);
            CommandBinding cbImport = new CommandBinding(cmdImport, exec_Import, Avail_Always);
            CommandBinding cbExport = new CommandBinding(cmdExport, exec_Export, Avail_Always);
            CommandBinding cbFinish = new CommandBinding(cmdFinish, exec_Finish, Avail_Finish);
            CommandBinding cbContacts = new CommandBinding(cmdContacts, exec_Contacts, Avail_Always);

            //Insert them into the window binding
            this.CommandBindings.Add(cbNext);
            this.CommandBindings.Add(cbPrev);
            this.CommandBindings.Add(cbSave);
            this.CommandBindings.Add(cbSaveExp);
            this.CommandBindings.Add(cbImport);
            this.CommandBindings.Add(cbExport);
            this.CommandBindings.Add(cbFinish);
            this.CommandBindings.Add(cbContacts);

            //Connect the Navigation commands
            btn_Next.Command = cmdNext;
            btn_Prev.Command = cmdPrev;

            //Connect the on page and off page buttons
            btn_Save.Command = cmdSave;
            // The finalize page buttons share these command objects, so they run the same handlers
            // and follow the same availability as the window buttons.
            SharedData.FinalizeControl.btn_Save.Command = cmdSave;
            SharedData.FinalizeControl.btn_SaveExport.Command = cmdSaveExport;
            btn_Import.Command = cmdImport;
            btn_Export.Command = cmdExport;
            btn_Finish.Command = cmdFinish;
            // Finish on the finalize page and Finish in the button bar close the window the same
            // way.
            SharedData.FinalizeControl.btn_Finish.Command = cmdFinish;
            SharedData.FinalizeControl.btn_Contacts.Command = cmdContacts;
        }

        #region Wizard Processing
        /// <summary>
        /// Call Back for the btn_next click event
        /// </summary>
        /// <param name="sender">sending object</param>
        /// <param name="e">Arguements</param>
        private void exec_Next(object sender, ExecutedRoutedEventArgs e)
        {
            myVM.NextPage();
        }

        /// <summary>
        /// Call Back for the btn_prev click event
        /// </summary>
        /// <param name="sender">sending object</param>
        /// <param name="e">Arguements</param>
        private void exec_Previous(object sender, ExecutedRoutedEventArgs e)
        {
            myVM.PreviousPage();
        }

        /// <summary>
        /// Used to handle when the user chooses to save the project settings, or when
        /// the user closes a project.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exec_Save(object sender, ExecutedRoutedEventArgs e)
        {
            //Save the project/user settings
            if (myVM.SettingMgr.isDirty)
            {
                try
                {
                    XmlDocument newDoc = myVM.SettingMgr.GetXml();
                    // Clean runs only after the write to extensible storage succeeds. A failed
                    // write (setFieldData returns false) leaves isDirty set, so the close prompt
                    // will still offer to save.
                    if (!SharedData.myXS.XSMgr.setFieldData(SharedData.XSSettingsName, newDoc.OuterXml, "Store Settings in Extensible Storage"))
                        throw new InvalidOperationException("The settings could not be written to the project's extensible storage.");
                    myVM.SettingMgr.Clean();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to save settings:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            // This message also appears when nothing was dirty and no write took place.
            MessageBox.Show("Settings saved to project successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Save and Export
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exec_SaveExport(object sender, ExecutedRoutedEventArgs e)
        {
            // The save runs first, then the export. exec_Save returns nothing, so the export
            // dialog opens even if the save reported an error.
            exec_Save(sender, e);
            exec_Export(sender, e);
        }

        /// <summary>
        /// Used to handle when the user chooses to edit the contacts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exec_Contacts(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a contacts view model there is nothing to edit, so the command does nothing.
            if (SharedData.myXS.ContactVM == null)
            {
                //Wrong view loaded.
                return;
            }

            Wnd_Contacts contacts = new Wnd_Contacts(SharedData.myXS.ContactVM);
            contacts.Owner = this;
            bool? result = contacts.ShowDialog();

            // Changes are stored only when the contacts dialog returns true. Cancelling or closing
            // it leaves the stored contacts untouched.
            if (result.Value)
            {
                if (contacts.myVM.isDirty)
                {
                    XmlDocument newDoc = contacts.myVM.GetXml();
                    SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactsName, newDoc.OuterXml, "Store contacts in Extensible Storage");

                    // The reference list is touched only when it loaded without error and a
                    // default creator email is set. The entry is keyed by the Revit user name of
                    // the current session.
                    if (SharedData.myXS.RefMgr.LoadException == null && !string.IsNullOrEmpty(contacts.myVM.DefaultCreator))
                    {
                        //Update contact information in the reference lists.
                        ContactReference thisContact = SharedData.myXS.RefMgr.GetReference(SharedData.myXS.RevDoc.Application.Application.Username);

                        if (thisContact == null)// not found
                        {
                            //Build a new contact reference.
                            ContactReference refUser = new ContactReference(SharedData.myXS.RevDoc.Application.Application.Username, contacts.myVM.DefaultCreator);
                            SharedData.myXS.RefMgr.AllReferences.Add(refUser);
                        }
                        else
                        {   //Update the email.
                            thisContact.ContactEmail = contacts.myVM.DefaultCreator;
                        }
                        //Update the revit references.
                        SharedData.myXS.XSMgr.setFieldData(SharedData.XSContactIDsName, SharedData.myXS.RefMgr.GetXml().OuterXml, "Store Contact References");
                    }
                }
            }
        }

        /// <summary>
        /// Used handle when the user chooses to import the settings from a file, then sets those to 
        /// the current workspace.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exec_Import(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dlgOpen = new OpenFileDialog();

            // The project path is used only when it exists on disk; otherwise the dialog picks its
            // own starting folder.
            if (Directory.Exists(SharedData.ProjectPath))
            {
                dlgOpen.InitialDirectory = SharedData.ProjectPath;
            }

            dlgOpen.DefaultExt = ".xml";
            dlgOpen.Filter = "Xml Documents (*.xml)|*.xml";
            dlgOpen.AddExtension = true;
            dlgOpen.CheckPathExists = true;
            dlgOpen.CheckFileExists = true;
            dlgOpen.Multiselect = false;
            dlgOpen.Title = "Locate Settings File to Load";

            if (dlgOpen.ShowDialog().Value)
            {
                try
                {
                    //Read the text
                    string fileContents = File.ReadAllText(dlgOpen.FileName);

                    //Parse it to the settings file.
                    myVM.SettingMgr.SetFromXml(fileContents);

                    // Only the General, Coords and Units pages are rebound to the new objects.
                    // Other pages keep whatever DataContext they already had.
                    foreach (SettingPage iter in myVM.AllPages)
                    {
                        switch (iter.Page)
                        {
                            case SharedData.Pages.General:
                                {
                                    FrameworkElement fElement = iter.WizardContent;

                                    //To refresh the data, client comboboxes need to be reset first.
                                    fElement.DataContext = null;
                                    fElement.DataContext = myVM.SettingMgr.General;
                                    break;
                                }
                            case SharedData.Pages.Coords:
                                {
                                    FrameworkElement fElement = iter.WizardContent;

                                    //To refresh the data, client comboboxes need to be reset first.
                                    fElement.DataContext = null;
                                    fElement.DataContext = myVM.SettingMgr.Coords;
                                    break;
                                }
                            case SharedData.Pages.Units:
                                {
                                    FrameworkElement fElement = iter.WizardContent;

                                    //To refresh the data, client comboboxes need to be reset first.
                                    fElement.DataContext = null;
                                    fElement.DataContext = myVM.SettingMgr.Units;
                                    break;
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error, failed to read file:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Used to handle when the user chooses to export their settings to a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exec_Export(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dlgSave = new SaveFileDialog();

            // The project path is used only when it exists on disk, as in the import dialog.
            if (Directory.Exists(SharedData.ProjectPath))
            {
                dlgSave.InitialDirectory = SharedData.ProjectPath;
            }

            dlgSave.DefaultExt = ".xml";
            dlgSave.Filter = "Xml Documents (*.xml)|*.xml";
            dlgSave.AddExtension = true;
            dlgSave.CheckPathExists = true;
            dlgSave.OverwritePrompt = true;
            dlgSave.Title = "Select Location of Settings File";

            if (dlgSave.ShowDialog().Value)
            {
                // The XML is built from the current in-memory settings, saved or not, so unsaved
                // edits are exported too.
                XmlDocument newDoc = myVM.SettingMgr.GetXml();
                try
                {
                    if (File.Exists(dlgSave.FileName))
                    {
                        // The overwrite prompt has already been confirmed here. The old file is
                        // removed so the new document fully replaces it.
                        File.Delete(dlgSave.FileName);
                    }
                    newDoc.Save(dlgSave.FileName);
                    MessageBox.Show("Settings Exported Successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error, failed to save file:\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Save Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Used on the finalize page, to close the window and save the values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exec_Finish(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog with true, which tells the caller the wizard
            // finished rather than being dismissed. Window_Closing still runs afterwards.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Used to set the command to always be available.
        /// </summary>
        private void Avail_Always(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // Marking the query handled stops it routing further, so this binding alone decides
            // availability.
            e.Handled = true;
        }

        /// <summary>
        /// Used to set the previous page command availability based on the VM
        /// </summary>
        private void Avail_Back(object sender, CanExecuteRoutedEventArgs e)
        {
            // Previous is enabled only while the view model reports a page behind the current one.
            e.CanExecute = myVM.BackAvailable;
            e.Handled = true;
        }

        /// <summary>
        /// Used to set the next page command availability based on the VM
        /// </summary>
        private void Avail_Forward(object sender, CanExecuteRoutedEventArgs e)
        {
            // Next is enabled only while the view model reports a page ahead of the current one.
            e.CanExecute = myVM.ForwardAvailable;
            e.Handled = true;
        }

        /// <summary>
        /// Used to set the finish command to always be available.
        /// </summary>
        private void Avail_Finish(object sender, CanExecuteRoutedEventArgs e)
        {
            // Finish has its own handler although it behaves like Avail_Always, so its
            // availability can be changed on its own.
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion

        #region getters/setters
        /// <summary>
        /// Used to hold the ViewModel.
        /// </summary>
        public WizardVM myVM { get; set; }
        #endregion

        /// <summary>
        /// Used to ask about unsaved changes before the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //Check to see if something has changed
            if (myVM.SettingMgr.isDirty)
            {
                string askAboutSaving = "You have unsaved changes, do you wish to save your settings before closing?";

                MessageBoxResult answer = MessageBox.Show(askAboutSaving, "Save Changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

                switch (answer)
                {
                    case MessageBoxResult.Yes:
                        {
                            // exec_Save ignores its sender and arguments, so null is passed. On
                            // success it clears isDirty and shows the confirmation before the
                            // window closes; a failed save leaves isDirty set, and the window
                            // stays open so the settings are not lost.
                            exec_Save(null, null);
                            if (myVM.SettingMgr.isDirty)
                            {
                                e.Cancel = true;
                                return;
                            }
                            break;
                        }
                    case MessageBoxResult.No:
                        {
                            //setup the settings back to the base (the last saved settings, or
                            //the defaults when none were saved), clean, with new pages over them,
                            //so that it's not leaving backing settings below.
                            myVM.Initialize(SharedData.myXS.RevDoc, SharedData.myXS.GetWizardXml());
                            break;
                        }
                    case MessageBoxResult.Cancel:
                        {
                            //No closing
                            e.Cancel = true;
                            // Returning here skips the page reset below, so a cancelled close
                            // leaves the user on the page they were editing.
                            return;
                        }
                }
            }

            //Reset to the default view.
            myVM.SelectPage(SharedData.Pages.General);
            // The cached view model outlives this window; unbinding releases its page controls so
            // that the next settings window can host them.
            this.DataContext = null;
        }
    }
}
