/*
 * Export options window that binds an ExportVM as its data context, where the user picks or types
 * an .xlsx path and chooses Create New or Append to Existing. Export requires a path and creates
 * its folder if it is missing. In append mode it requires the file to exist or offers to switch to
 * Create New, and it closes with DialogResult true only after these checks. Browse fills the path
 * from a save dialog with the same append-mode check. The caller reads myVM after a true result.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
    /// <summary>
    /// Interaction logic for Wnd_Export.xaml
    /// </summary>
    public partial class Wnd_Export : Window
    {
        public ExportVM myVM { get; set; }

        public Wnd_Export()
        {
            InitializeComponent();
            myVM = new ExportVM();
            this.DataContext = myVM;
        }

        private void btn_Export_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(myVM.FilePath))
            {
                MessageBox.Show("You must enter a file path to export.", "Path Missing", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                string path;
                try
                {
                    // GetDirectoryName throws on a malformed path and CreateDirectory can fail on
                    // access or drive problems; either case lands in the catch and keeps the
                    // window open.
                    path = System.IO.Path.GetDirectoryName(myVM.FilePath);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch
                {
                    MessageBox.Show("File path is not valid.", "Invalid Path", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Append mode needs a real file: agreeing switches both mode flags and goes on to
                // close the window, while declining returns and leaves it open.
                if (myVM.AppendExisting && !File.Exists(myVM.FilePath))
                {
                    string msg = "File does not exist. You must specify an existing file to use 'Append to Existing' mode.  Would you like to switch to 'Create New'?";
                    var rslt = MessageBox.Show(msg, "Invalid File", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (rslt == MessageBoxResult.Yes)
                    {
                        myVM.AppendExisting = false;
                        myVM.CreateNew = true;
                    }
                    else
                    {
                        return;
                    }
                }
                this.DialogResult = true;
                this.Close();
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Select Location for New File";
            dlg.AddExtension = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = ".xlsx";
            dlg.DereferenceLinks = true;
            dlg.Filter = "Excel Files (*.xlsx)|*.xlsx";
            // The overwrite prompt is shown only in Create New mode, because in append mode
            // choosing an existing file is the expected case.
            dlg.OverwritePrompt = myVM.CreateNew;
            bool? rslt = dlg.ShowDialog();
            // Proceeds only when the user clicked Save; cancelling gives false or null and leaves
            // the path untouched.
            if (rslt.GetValueOrDefault() && rslt.HasValue)
            {
                //Verify that file exists if Append to Exist is selected. This is really only likely to occur when the path is typed in and not when the file select window is used.
                if (myVM.AppendExisting && !File.Exists(dlg.FileName))
                {
                    string msg = "File does not exist. You must specify an existing file to use 'Append to Existing' mode.  Would you like to switch to 'Create New'?";
                    var rslt2 = MessageBox.Show(msg, "Invalid File", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (rslt2 == MessageBoxResult.Yes)
                    {
                        myVM.CreateNew = true;
                        myVM.AppendExisting = false;
                        // If the user declines the switch, FilePath keeps its previous value and
                        // the mode stays Append.
                        myVM.FilePath = dlg.FileName;
                    }
                }
                else
                {
                    myVM.FilePath = dlg.FileName;
                }
            }
        }
    }
}
