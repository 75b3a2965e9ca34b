/*
 * Exports a Revit model to a COBie Excel workbook. Execute asks for a target file and the sheets
 * to fill, loads the parameter map and stored settings, copies a USA or UK template when a new
 * file is wanted, then calls one Export method per chosen sheet in a fixed order and gathers their
 * errors into the command message. Each sheet writer finds columns by header text in row 1 through
 * SetCellValue, and may add rows to the shared Attribute sheet through SetAttributes. ExportSystem
 * fills ExtraComponents and ExtraTypes for ExportType and ExportComponent to read, so System must
 * run before Type and Component.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;

using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using static DORRENO.Revit.COBie.COBieExtension.Settings.ParamList;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
#endregion


namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Revit calls Execute to run the command; in Manual transaction mode Revit opens no
    /// transaction around it, and the code here starts none itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cmdExport : IExternalCommand
    {
        /// <summary>
        /// Number of rows a sheet writer adds between intermediate Sht.Save calls; with 100, a
        /// sheet of 250 rows is saved after rows 100 and 200 and once more at the end.
        /// </summary>
        static int SaveQuantity = 100;
        /// <summary>
        /// Set at the start of Execute and read by every Export method and helper, so none of them
        /// may be called before Execute has assigned it.
        /// </summary>
        UIDocument RevDoc;
        /// <summary>
        /// Looked up once in Execute; SetAttributes writes into it for every sheet that exports
        /// attributes, and each of those sheet writers saves it after its own rows.
        /// </summary>
        xlConnector.xlSheet AttributeSheet;

        /// <summary>
        /// Revit version name and build, set in Execute and written to the ExtSystem or
        /// ExternalSystem column of every row on every sheet.
        /// </summary>
        string RevitInfo = String.Empty;
        /// <summary>
        /// Members of MEP systems that the user's filter would otherwise leave out; ExportSystem
        /// adds them and ExportComponent unions them into its rows before clearing the list.
        /// </summary>
        List<Element> ExtraComponents = new List<Element>();
        /// <summary>
        /// Element types of system members that the filter would otherwise leave out; filled by
        /// ExportSystem and read by ExportType the same way as ExtraComponents.
        /// </summary>
        List<Element> ExtraTypes = new List<Element>();

        /// <summary>
        /// Next free row on the Attribute sheet, shared by all sheets in one export: row 1 holds
        /// headers, so it starts at 2, or after the last used row in append mode, and SetAttributes
        /// advances it by one per attribute written.
        /// </summary>
        uint attCurrentRow = 2;

        /// <summary>
        /// Overwrite starts each sheet at row 2; Append starts after the last used cell of column A
        /// so earlier rows are kept.
        /// </summary>
        private enum WriteModes
        {
            Overwrite = 0,
            Append = 1
        }

        /// <summary>
        /// Returns Cancelled when the export dialog or the template prompt is cancelled, Failed
        /// when setup fails or any sheet reports an error, and Succeeded only when every chosen
        /// sheet finished with no message.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region Get File To Export, Create If Needed
            // The export dialog supplies the file path, the create or append choice and one flag
            // per sheet; its owner is set to Revit's main window so it stays above Revit.
            Export.Wnd_Export win = new Export.Wnd_Export();
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(win);
            wih.Owner = Process.GetCurrentProcess().MainWindowHandle;

            // ShowDialog returns a nullable bool; false, from closing or cancelling the dialog,
            // skips the whole export and returns Cancelled.
            if (win.ShowDialog().Value)
            {
                // The progress window is shown modelessly so the export keeps running while it is
                // visible; every return path below closes it first.
                Dlg_Progress pge = new Dlg_Progress();
                System.Windows.Interop.WindowInteropHelper wih2 = new System.Windows.Interop.WindowInteropHelper(pge);
                wih2.Owner = Process.GetCurrentProcess().MainWindowHandle;
                WriteModes writeMode = WriteModes.Overwrite;
                if (win.myVM.AppendExisting)
                    writeMode = WriteModes.Append;

                // From here on every early return must close pge, as each branch below does.
                pge.Show();

                if (writeMode == WriteModes.Overwrite)
                    pge.UpdateProgress(0, "Creating export file.");
                else
                    pge.UpdateProgress(0, "Opening export file.");

                //1 for attributes, 1 each for each export item
                double increment = 100d / win.myVM.TotalSheets;
                // Running progress percentage; each filled sheet and the final step add one
                // increment, so with TotalSheets of 4 each step adds 25.
                double total = 0;

                // Starts as the folder holding this assembly; the USA or UK template file name is
                // appended to it below.
                string templateFile = Path.GetDirectoryName(typeof(cmdExport).Assembly.Location);
                #region Revit Setup
                RevDoc = commandData.Application.ActiveUIDocument;
                // VersionName and VersionBuild are joined with ", Build: " into one string for the
                // external system columns.
                RevitInfo = RevDoc.Application.Application.VersionName + ", Build: " + RevDoc.Application.Application.VersionBuild;
                // The parameter map must load without errors, because every sheet resolves its
                // column parameters through it. It is built before the settings are read, since
                // loading them reads the map.
                SharedData.ParamMap = new ParameterMap(RevDoc.Document);
                // Any load error stops the export before a file is touched, since every later
                // lookup by GetParamName depends on the map.
                if (SharedData.ParamMap.LoadErrors.Count > 0)
                {
                    message = "Failed to load parameter map, export could not be completed.";
                    pge.Close();
                    return Result.Failed;
                }
                #endregion

                // Stored settings are cached in SharedData.myXS; they are read from the document
                // only when nothing is cached yet or the cached settings view model is missing.
                if (SharedData.myXS == null || SharedData.myXS.SettingVM == null)
                    SharedData.myXS = new COBieXS(commandData.Application.ActiveUIDocument);

                // Still missing after the read means the template choice could not be found, so
                // the user picks a template or cancels.
                if (SharedData.myXS == null || SharedData.myXS.SettingVM == null)
                {
                    TaskDialog td = new TaskDialog("Template Failed");
                    td.MainInstruction = "Failed to read template setting";
                    td.MainContent = "The template has not been set or could not be read properly from Extensible Storage, please select an option below.";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Export using USA Template");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Export using UK Template");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Cancel Export");
                    // The three command links map to the USA template, the UK template, or
                    // cancelling with Result.Cancelled after closing the progress window.
                    switch (td.Show())
                    {
                        case TaskDialogResult.CommandLink1:
                            templateFile = Path.Combine(templateFile, "COBie.Extension.Template.USA.xlsx");
                            break;
                        case TaskDialogResult.CommandLink2:
                            templateFile = Path.Combine(templateFile, "COBie.Extension.Template.UK.xlsx");
                            break;
                        case TaskDialogResult.CommandLink3:
                            pge.Close();
                            return Result.Cancelled;
                        default:
                            break;
                    }
                    // The sheets are then filled with the default settings.
                    SharedData.myXS.SettingVM = new Settings.WizardVM(RevDoc);
                }
                else
                {
                    // With stored settings the template follows the USTemplate flag without asking
                    // the user.
                    if (SharedData.myXS.SettingVM.SettingMgr.General.USTemplate)
                        templateFile = Path.Combine(templateFile, "COBie.Extension.Template.USA.xlsx");
                    else
                        templateFile = Path.Combine(templateFile, "COBie.Extension.Template.UK.xlsx");
                }

                // Declared outside the try so the catch block can close the file when an exception
                // is thrown after it was opened.
                xlConnector.xlFile cobieFile = null;
                try
                {
                    //Copy template file if required
                    if (win.myVM.CreateNew)
                    {
                        // CreateNew copies the template over the chosen path; without it the file
                        // at the path is opened as it is.
                        if (File.Exists(templateFile))
                        {
                            // An existing file is deleted first because File.Copy below is called
                            // without overwrite and would throw when the destination exists.
                            if (File.Exists(win.myVM.FilePath))
                            {
                                // Delete fails when the file is locked or not writable; the user
                                // sees a warning and the export returns Failed before anything is
                                // written.
                                try { File.Delete(win.myVM.FilePath); }
                                catch
                                {
                                    TaskDialog td = new TaskDialog("Export Failed");
                                    td.MainInstruction = "Failed to overwrite existing file.";
                                    td.MainContent = "COBie Extension failed to overwrite the existing file.  This could be due to file permissions or because ";
                                    td.MainContent += "the file is open in another program.  Please verify that the file is available to read/write by the current ";
                                    td.MainContent += "user and attempt export again.";
                                    td.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                                    td.TitleAutoPrefix = false;
                                    td.CommonButtons = TaskDialogCommonButtons.Ok;
                                    pge.Close();
                                    td.Show();
                                    return Result.Failed;
                                }
                            }

                            // The template supplies the sheets and their header rows, which
                            // SetCellValue finds by header text, and the row 2 cell styles that
                            // are copied to later rows.
                            File.Copy(templateFile, win.myVM.FilePath);
                        }
                        else
                        {
                            // Without the template there is nothing to create a file from, so the
                            // export stops here.
                            pge.Close();
                            message = "Template was not found, no export could be created.";
                            return Result.Failed;
                        }
                    }
                    #endregion

                    #region Open Excel file
                    // A non-null LoadError means the workbook could not be read, so no sheet is
                    // filled.
                    cobieFile = new xlConnector.xlFile(win.myVM.FilePath, true);
                    if (cobieFile.LoadError != null)
                    {
                        message = "Failed to open Excel file, new data could not be filled in.";
                        pge.Close();
                        return Result.Failed;
                    }

                    //Find known sheets by name
                    AttributeSheet = cobieFile.Sheets.Where(x => x.SheetName == "Attribute").FirstOrDefault();

                    // In append mode attribute rows continue after the last used row of column A
                    // on the Attribute sheet, as each sheet writer does for its own sheet.
                    if (writeMode == WriteModes.Append)
                        attCurrentRow = AttributeSheet.GetLastUsedCell("A") + 1;
                    #endregion

                    #region Fill Contact Worksheet
                    // Each sheet block follows the same pattern: advance progress, look the sheet
                    // up by name (null if the template has no such sheet), call its writer, and
                    // add any returned exception to message without stopping the remaining sheets.
                    if (win.myVM.ExportContact)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Contacts Worksheet");
                        // Contacts come from extensible storage, not from model elements, and
                        // export no attributes, so no ExportAttribute flag is passed.
                        Exception exContact = ExportContacts(cobieFile.Sheets.Where(x => x.SheetName == "Contact").FirstOrDefault(), writeMode);
                        if (exContact != null)
                        {
                            message += "Error in contact sheet, export may not have completed properly: " + exContact.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Fill Facility Worksheet
                    if (win.myVM.ExportFacility)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Facility Worksheet");
                        // The ExportAttribute flag decides whether the writer also adds this
                        // sheet's element parameters to the Attribute sheet.
                        Exception exFacility = ExportFacility(cobieFile.Sheets.Where(x => x.SheetName == "Facility").FirstOrDefault(), win.myVM.ExportAttribute, writeMode);
                        if (exFacility != null)
                        {
                            message += "Error in facility sheet, export may not have completed properly: " + exFacility.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Fill Floor Worksheet
                    if (win.myVM.ExportFloor)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Floor Worksheet");
                        Exception exFloor = ExportFloor(cobieFile.Sheets.Where(x => x.SheetName == "Floor").FirstOrDefault(), win.myVM.ExportAttribute, writeMode);
                        if (exFloor != null)
                        {
                            message += "Error in floor sheet, export may not have completed properly: " + exFloor.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Fill Space Worksheet
                    if (win.myVM.ExportSpace)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Space Worksheet");
                        // Rooms and MEP spaces both go to the Space sheet; the writer filters the
                        // collected spatial elements down to those two kinds.
                        Exception exSpace = ExportSpace(cobieFile.Sheets.Where(x => x.SheetName == "Space").FirstOrDefault(), win.myVM.ExportAttribute, writeMode);
                        if (exSpace != null)
                        {
                            message += "Error in space sheet, export may not have completed properly: " + exSpace.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Fill Zone Worksheet
                    if (win.myVM.ExportZone)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Zone Worksheet");
                        // Zones come from the zone manager's data rather than from model elements,
                        // so no attribute rows are written for them.
                        Exception exZone = ExportZone(cobieFile.Sheets.Where(x => x.SheetName == "Zone").FirstOrDefault(), writeMode);
                        if (exZone != null)
                        {
                            message += "Error in zone sheet, export may not have completed properly: " + exZone.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Fill System Worksheet
                    // System runs before Type and Component on purpose: it fills ExtraTypes and
                    // ExtraComponents, which those two writers add to their own rows.
                    if (win.myVM.ExportSystem)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling System Worksheet");
                        Exception exSystem = ExportSystem(cobieFile.Sheets.Where(x => x.SheetName == "System").FirstOrDefault(), win.myVM.ExportAttribute, writeMode);
                        if (exSystem != null)
                        {
                            message += "Error in system sheet, export may not have completed properly: " + exSystem.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Fill Type Worksheet
                    if (win.myVM.ExportType)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Type Worksheet");
                        // ExportType reads ExtraTypes filled by ExportSystem; if System was not
                        // chosen the list is empty and only filtered types are written.
                        Exception exType = ExportType(cobieFile.Sheets.Where(x => x.SheetName == "Type").FirstOrDefault(), win.myVM.ExportAttribute, writeMode);
                        if (exType != null)
                        {
                            message += "Error in type sheet, export may not have completed properly: " + exType.ToString() + "\n\n";
                        }

                    }
                    #endregion

                    #region Fill Component Worksheet
                    if (win.myVM.ExportComponent)
                    {
                        total += increment;
                        pge.UpdateProgress(total, "Filling Component Worksheet");
                        // ExportComponent reads ExtraComponents the same way that ExportType reads
                        // ExtraTypes.
                        Exception exComp = ExportComponent(cobieFile.Sheets.Where(x => x.SheetName == "Component").FirstOrDefault(), win.myVM.ExportAttribute, writeMode);
                        if (exComp != null)
                        {
                            message += "Error in component sheet, export may not have completed properly: " + exComp.ToString() + "\n\n";
                        }
                    }
                    #endregion

                    #region Clean Up
                    // The finalizing step adds one more increment after the filled sheets.
                    total += increment;
                    pge.UpdateProgress(total, "Finalizing");
                    // Each writer has already saved its sheet, so closing here ends the workbook
                    // session before the result is shown.
                    cobieFile.Close();
                    pge.Close();

                    // message stays empty only when no writer returned an exception, since every
                    // sheet error is appended to it above.
                    if (String.IsNullOrEmpty(message))
                    {
                        //show success message with link to file
                        TaskDialog td = new TaskDialog("Success");
                        td.MainInstruction = "Successfully Exported COBie file.  Would you like to open the file now?";
                        td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Open Exported File");
                        td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Don't Open & Return to Revit");
                        if (td.Show() == TaskDialogResult.CommandLink1)
                            Process.Start(win.myVM.FilePath);

                        return Result.Succeeded;
                    }
                    else
                    {
                        // The file is still written and closed here; Failed hands message, with
                        // its per-sheet errors, back to Revit to show.
                        return Result.Failed;
                    }
                    #endregion

                }
                catch (Exception ex)
                {
                    // The progress window and the Excel file are closed here as well, so neither
                    // stays open after an unexpected exception.
                    if (cobieFile != null)
                        cobieFile.Close();
                    // The full exception text, with stack trace, becomes the command message.
                    pge.Close();
                    message = "Failed to export:\n" + ex.ToString();
                    return Result.Failed;
                }

            }
            else
                return Result.Cancelled;
        }

        /// <summary>
        /// Writes one row per stored contact, starting at row 2 or after the last used row. Returns
        /// null on success or an exception whose text lists every column header that was missing,
        /// each named once.
        /// </summary>
        private Exception ExportContacts(xlConnector.xlSheet Sht, WriteModes mode)
        {
            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");
            // ContactVM holds the contacts read from extensible storage; without it there is
            // nothing to write.
            if (SharedData.myXS.ContactVM == null)
                return new Exception("Contacts could not be read from extensible storage.");

            List<string> errorColumns = new List<string>();
            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            foreach (Contact c in SharedData.myXS.ContactVM.Contacts)
            {
                // Each ContactField carries its own target column header, so columns are matched
                // by header rather than by position.
                foreach (ContactField cf in c.AllFields)
                {
                    SetCellValue(Sht, cf.COBieColumn, row, cf.Value, ref errorColumns);
                }

                // Creator and CreationTime are written outside the AllFields loop. CreationTime is
                // skipped when it has no date, which leaves that cell unwritten rather than "n/a";
                // so is a Creator that a contact read from XML lacks.
                if (c.Creator != null)
                    SetCellValue(Sht, c.Creator.COBieColumn, row, c.CreatorEmail, ref errorColumns);
                if (c.CreationTime.ValueAsDate != null)
                {
                    DateTime creationTime = c.CreationTime.ValueAsDate.Value;
                    SetCellValue(Sht, c.CreationTime.COBieColumn, row, creationTime.ToString(SharedData.DateTimeFormat), ref errorColumns);
                }

                //setting Revit Extension columns
                SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                // Each contact row is labelled as an IFC person-and-organization object,
                // identified by the contact's own ID.
                SetCellValue(Sht, "ExtObject", row, "IfcPersonAndOrganization", ref errorColumns);
                SetCellValue(Sht, "ExtIdentifier", row, c.ID.ToString(), ref errorColumns);

                // row advances once per contact, after all of that contact's cells, so each
                // contact occupies exactly one row.
                row++;
            }
            // Saved once at the end; the contact list is written without the periodic saves used
            // by the larger sheets.
            Sht.Save();

            if (errorColumns.Count > 0)
            {
                string errorMessage = "The following columns were not found: ";
                foreach (string s in errorColumns)
                    errorMessage += s + ", ";
                // Drops the trailing ", " left by the loop; for columns A and B the text "..found:
                // A, B, " becomes "..found: A, B".
                errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                return new Exception(errorMessage);
            }

            return null;
        }
        /// <summary>
        /// Writes a single row from the document's ProjectInformation element and, when asked, its
        /// parameters as attribute rows. Missing columns and missing parameters are collected
        /// separately and joined into one error message.
        /// </summary>
        private Exception ExportFacility(xlConnector.xlSheet Sht, bool ExportAttributes, WriteModes mode)
        {
            //This assumes only one project in a model.

            #region Get Sheet/Setup Internal Structures

            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");

            // SetCellValue adds a missing header here, each only once.
            List<string> errorColumns = new List<string>();
            // Parameters that the project information element lacks are listed here by name, each
            // only once, and reported after the row is written.
            List<string> errorParams = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            //We know all things on this sheet must have one value, so we can read it here
            //This file is the general project info
            ProjectInfo PI = RevDoc.Document.ProjectInformation;

            // Each column is read from the project parameter that the parameter map assigns to a
            // COBie field name; Facility fields resolve through keys starting with
            // "COBie.Facility.", while CreatedBy and CreatedOn use the shared keys.
            SetCellValueParam(Sht, "Name", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.Name"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "CreatedBy", row, PI, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "CreatedOn", row, PI, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "Category", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.Category"), ref errorParams, ref errorColumns);

            SetCellValueParam(Sht, "ProjectName", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.ProjectName"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "SiteName", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.SiteName"), ref errorParams, ref errorColumns);
            //Exporting linear, area and volume units are now required
            SetCellValueParam(Sht, "LinearUnits", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.LinearUnits"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "AreaUnits", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.AreaUnits"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "VolumeUnits", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.VolumeUnits"), ref errorParams, ref errorColumns);

            SetCellValueParam(Sht, "CurrencyUnit", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.CurrencyUnit"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "AreaMeasurement", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.AreaMeasurement"), ref errorParams, ref errorColumns);

            SetCellValueParam(Sht, "Description", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.Description"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "ProjectDescription", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.ProjectDescription"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "SiteDescription", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.SiteDescription"), ref errorParams, ref errorColumns);
            SetCellValueParam(Sht, "Phase", row, PI, SharedData.ParamMap.GetParamName("COBie.Facility.Phase"), ref errorParams, ref errorColumns);


            //setting Revit Extension columns
            SetCellValue(Sht, "ExternalSystem", row, RevitInfo, ref errorColumns);
            SetCellValue(Sht, "ExternalProjectObject", row, "IfcProject", ref errorColumns);
            // ExporterIFCUtils derives the project, site and building GUIDs from the document, so
            // the three identifier columns match the project-level GUIDs IFC export produces for
            // the same model.
            SetCellValue(Sht, "ExternalProjectIdentifier", row, ExporterIFCUtils.CreateProjectLevelGUID(RevDoc.Document, IFCProjectLevelGUIDType.Project), ref errorColumns);
            SetCellValue(Sht, "ExternalSiteObject", row, "IfcSite", ref errorColumns);
            SetCellValue(Sht, "ExternalSiteIdentifier", row, ExporterIFCUtils.CreateProjectLevelGUID(RevDoc.Document, IFCProjectLevelGUIDType.Site), ref errorColumns);
            SetCellValue(Sht, "ExternalFacilityObject", row, "IfcBuilding", ref errorColumns);
            SetCellValue(Sht, "ExternalFacilityIdentifier", row, ExporterIFCUtils.CreateProjectLevelGUID(RevDoc.Document, IFCProjectLevelGUIDType.Building), ref errorColumns);

            // The sheet is saved before attributes are written, so its row is stored even if the
            // attribute step throws.
            Sht.Save();
            #endregion

            if (ExportAttributes)
            {
                // Project information is exported as an instance, so SetAttributes takes CreatedBy
                // and CreatedOn from the instance parameters.
                SetAttributes(PI, Sht.SheetName, ParameterTypes.Instance, ref errorParams, ref errorColumns);
                AttributeSheet.Save();
            }
            #region Checking for Bad Values

            // Column errors come first and parameter errors follow on a new line; either kind
            // alone still produces an exception.
            if (errorColumns.Count > 0 || errorParams.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                if (errorParams.Count > 0)
                {
                    // The newline is added only when column errors were written, so a message with
                    // parameter errors alone does not start with a blank line.
                    if (!string.IsNullOrEmpty(errorMessage))
                        errorMessage += "\n";
                    errorMessage += "The following parameters were not found: ";
                    foreach (string s in errorParams)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            // null tells Execute the sheet finished without errors, so nothing is added to its
            // message.
            return null;

            #endregion

        }

        /// <summary>
        /// Writes one row per Level that the user's filter lets through, in collector order. Levels
        /// excluded by ShouldElementExport get no row and no attribute rows.
        /// </summary>
        private Exception ExportFloor(xlConnector.xlSheet Sht, bool ExportAttributes, WriteModes mode)
        {
            #region Get Sheet/Setup Internal Structures
            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");

            List<string> errorColumns = new List<string>();
            List<string> errorParams = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            FilteredElementCollector finalColl = new FilteredElementCollector(RevDoc.Document);
            // OfClass(typeof(Level)) returns every level element in the document.
            foreach (Level l in finalColl.OfClass(typeof(Level)))
            {
                //exclude this is set by the user
                if (!SharedData.ShouldElementExport(l))
                    continue;

                SetCellValueParam(Sht, "Name", row, l, SharedData.ParamMap.GetParamName("COBie.Floor.Name"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "CreatedBy", row, l, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "CreatedOn", row, l, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
                // "Floor" is the default override: when the category parameter value is empty or
                // "0", the cell gets "Floor" instead.
                SetCellValueParam(Sht, "Category", row, l, SharedData.ParamMap.GetParamName("COBie.Floor.Category"), ref errorParams, ref errorColumns, "Floor");



                //setting Revit Extension columns
                SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                SetCellValue(Sht, "ExtObject", row, typeof(Level).ToString(), ref errorColumns);

                // The UseRevitID setting picks the integer element id or the UniqueId string as
                // identifier; every model-based sheet makes the same choice so identifiers stay
                // consistent across sheets.
                if (SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID)
                    SetCellValue(Sht, "ExtIdentifier", row, l.Id.IntegerValue.ToString(), ref errorColumns);
                else
                    SetCellValue(Sht, "ExtIdentifier", row, l.UniqueId.ToString(), ref errorColumns);

                SetCellValueParam(Sht, "Description", row, l, SharedData.ParamMap.GetParamName("COBie.Floor.Description"), ref errorParams, ref errorColumns);
                // The empty default and OverrideZero of false are passed on to
                // SharedData.GetParamValue, unlike the other columns that keep OverrideZero true.
                SetCellValueParam(Sht, "Elevation", row, l, SharedData.ParamMap.GetParamName("COBie.Floor.Elevation"), ref errorParams, ref errorColumns, string.Empty, false);
                SetCellValueParam(Sht, "Height", row, l, SharedData.ParamMap.GetParamName("COBie.Floor.Height"), ref errorParams, ref errorColumns);


                // row advances before the attribute call; SetAttributes writes at attCurrentRow,
                // not row, so the order does not change its output.
                row++;

                if (ExportAttributes)
                    SetAttributes(l, Sht.SheetName, ParameterTypes.Instance, ref errorParams, ref errorColumns);
            }
            Sht.Save();
            // The Attribute sheet is saved only when this sheet wrote to it.
            if (ExportAttributes)
                AttributeSheet.Save();

            #endregion

            #region Checking for Bad Values

            if (errorColumns.Count > 0 || errorParams.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                if (errorParams.Count > 0)
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                        errorMessage += "\n";
                    errorMessage += "The following parameters were not found: ";
                    foreach (string s in errorParams)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            return null;

            #endregion
        }
        /// <summary>
        /// Writes one row per Room or MEP Space that passes the user's filter, saving the sheet
        /// every SaveQuantity rows. The FloorName column uses the level's floor name parameter, the
        /// same one the Floor sheet writes as Name, so rows can be matched between the two sheets.
        /// </summary>
        private Exception ExportSpace(xlConnector.xlSheet Sht, bool ExportAttributes, WriteModes mode)
        {
            #region Get Sheet/Setup Internal Structures
            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");

            List<string> errorColumns = new List<string>();
            List<string> errorParams = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            int saveListCount = 0;

            FilteredElementCollector finalColl = new FilteredElementCollector(RevDoc.Document);
            ICollection<Element> elems;
            // Collecting SpatialElement also returns other spatial kinds, such as areas; they are
            // skipped by the type check below.
            elems = finalColl.OfClass(typeof(SpatialElement)).ToElements();

            foreach (Element e in elems)
            {
                if (!(e is Room) && !(e is Autodesk.Revit.DB.Mechanical.Space))
                    continue;

                if (!SharedData.ShouldElementExport(e))
                    continue;

                // The cast cannot fail, because only Room and Space, both spatial elements, pass
                // the check above.
                SpatialElement se = (SpatialElement)e;
                string fullName = SharedData.GetExportName(e);


                SetCellValueParam(Sht, "Name", row, e, SharedData.ParamMap.GetParamName("COBie.Space.Name"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "CreatedBy", row, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "CreatedOn", row, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "Category", row, e, SharedData.ParamMap.GetParamName("COBie.Space.Category"), ref errorParams, ref errorColumns);

                // A room or space placed on no level has an invalid LevelId; its FloorName becomes
                // "<Unplaced>" instead of a level lookup.
                if (e.LevelId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
                    SetCellValue(Sht, "FloorName", row, "<Unplaced>", ref errorColumns);
                else
                    SetCellValue(Sht, "FloorName", row, SharedData.GetParamValue(RevDoc.Document.GetElement(e.LevelId), SharedData.ParamMap.GetParamName("COBie.Floor.Name"), RevDoc, false, false, "", ref errorParams), ref errorColumns);

                SetCellValueParam(Sht, "Description", row, e, SharedData.ParamMap.GetParamName("COBie.Space.Description"), ref errorParams, ref errorColumns);

                //setting Revit Extension columns
                SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                // GetType gives the managed Revit API class name, so rooms and spaces are told
                // apart in ExtObject.
                SetCellValue(Sht, "ExtObject", row, se.GetType().ToString(), ref errorColumns);

                if (SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID)
                    SetCellValue(Sht, "ExtIdentifier", row, e.Id.IntegerValue.ToString(), ref errorColumns);
                else
                    SetCellValue(Sht, "ExtIdentifier", row, e.UniqueId.ToString(), ref errorColumns);

                SetCellValueParam(Sht, "RoomTag", row, e, SharedData.ParamMap.GetParamName("COBie.Space.RoomTag"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "UsableHeight", row, e, SharedData.ParamMap.GetParamName("COBie.Space.UsableHeight"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "GrossArea", row, e, SharedData.ParamMap.GetParamName("COBie.Space.GrossArea"), ref errorParams, ref errorColumns);
                SetCellValueParam(Sht, "NetArea", row, e, SharedData.ParamMap.GetParamName("COBie.Space.NetArea"), ref errorParams, ref errorColumns);


                if (ExportAttributes)
                    SetAttributes(se, Sht.SheetName, ParameterTypes.Instance, ref errorParams, ref errorColumns);

                row++;
                // saveListCount counts rows since the last save; at SaveQuantity it resets to 0
                // and the sheet is saved, so at most 99 rows are unsaved at a time with 100.
                saveListCount++;

                if (saveListCount == SaveQuantity)
                {
                    saveListCount = 0;
                    Sht.Save();
                }
            }
            // The final save covers the rows after the last periodic save, or all rows when fewer
            // than SaveQuantity were written.
            Sht.Save();
            if (ExportAttributes)
                AttributeSheet.Save();
            #endregion

            #region Checking for Bad Values

            if (errorColumns.Count > 0 || errorParams.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                if (errorParams.Count > 0)
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                        errorMessage += "\n";
                    errorMessage += "The following parameters were not found: ";
                    foreach (string s in errorParams)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            return null;

            #endregion

        }
        /// <summary>
        /// Writes MEP systems that pass the user's filter, either one row per system or one row per
        /// member element depending on the ListOptionComponents setting. Afterwards it records
        /// system members and their types that the filter would otherwise drop, for the Type and
        /// Component sheets.
        /// </summary>
        private Exception ExportSystem(xlConnector.xlSheet Sht, bool ExportAttributes, WriteModes mode)
        {
            #region Get Sheet/Setup Internal Structures
            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");

            List<string> errorColumns = new List<string>();
            List<string> errorParams = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            int saveListCount = 0;

            FilteredElementCollector finalColl = new FilteredElementCollector(RevDoc.Document);
            ICollection<Element> elems;
            // OfClass(typeof(MEPSystem)) covers every MEP system subclass in the document, such as
            // piping and duct systems.
            elems = finalColl.OfClass(typeof(MEPSystem)).ToElements();
            foreach (MEPSystem ms in elems)
            {
                if (!SharedData.ShouldElementExport(ms))
                    continue;

                // AsDelimitedList writes one row per system; AsUniqueLines writes one row per
                // member, repeating the system's own columns on each.
                switch (SharedData.myXS.SettingVM.SettingMgr.Names.ListOptionComponents)
                {
                    case SettingsNames.ListOptions.AsDelimitedList:
                        SetCellValueParam(Sht, "Name", row, ms, SharedData.ParamMap.GetParamName("COBie.System.Name"), ref errorParams, ref errorColumns);
                        SetCellValueParam(Sht, "CreatedBy", row, ms, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
                        SetCellValueParam(Sht, "CreatedOn", row, ms, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
                        SetCellValueParam(Sht, "Category", row, ms, SharedData.ParamMap.GetParamName("COBie.System.Category"), ref errorParams, ref errorColumns);

                        //setting Revit Extension columns
                        SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                        SetCellValue(Sht, "ExtObject", row, ms.GetType().ToString(), ref errorColumns);
                        if (SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID)
                            SetCellValue(Sht, "ExtIdentifier", row, ms.Id.IntegerValue.ToString(), ref errorColumns);
                        else
                            SetCellValue(Sht, "ExtIdentifier", row, ms.UniqueId.ToString(), ref errorColumns);

                        // The member names are joined by commas, for example "A,B". A member
                        // without the name parameter is reported with the other missing parameters.
                        string componentNames = string.Empty;
                        // A system with no members leaves componentNames empty, which SetCellValue
                        // then writes as "n/a".
                        foreach (Element e in ms.Elements)
                            componentNames += SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Component.Name"), RevDoc, false, false, "", ref errorParams) + ",";

                        // TrimEnd removes only the trailing comma added after the last name, so
                        // "A,B," becomes "A,B".
                        SetCellValue(Sht, "ComponentNames", row, componentNames.TrimEnd(','), ref errorColumns);
                        SetCellValueParam(Sht, "Description", row, ms, SharedData.ParamMap.GetParamName("COBie.System.Description"), ref errorParams, ref errorColumns);

                        if (ExportAttributes)
                            SetAttributes(ms, Sht.SheetName, ParameterTypes.Instance, ref errorParams, ref errorColumns);

                        row++;
                        saveListCount++;

                        if (saveListCount == SaveQuantity)
                        {
                            saveListCount = 0;
                            Sht.Save();
                        }
                        break;
                    // Each member gets its own row with the system's Name, Category and
                    // identifiers repeated, so a system with 3 members produces 3 rows and one
                    // with no members produces none.
                    case SettingsNames.ListOptions.AsUniqueLines:
                        foreach (Element e in ms.Elements)
                        {
                            SetCellValueParam(Sht, "Name", row, ms, SharedData.ParamMap.GetParamName("COBie.System.Name"), ref errorParams, ref errorColumns);
                            SetCellValueParam(Sht, "CreatedBy", row, ms, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
                            SetCellValueParam(Sht, "CreatedOn", row, ms, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
                            SetCellValueParam(Sht, "Category", row, ms, SharedData.ParamMap.GetParamName("COBie.System.Category"), ref errorParams, ref errorColumns);

                            //setting Revit Extension columns
                            SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                            SetCellValue(Sht, "ExtObject", row, ms.GetType().ToString(), ref errorColumns);
                            if (SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID)
                                SetCellValue(Sht, "ExtIdentifier", row, ms.Id.IntegerValue.ToString(), ref errorColumns);
                            else
                                SetCellValue(Sht, "ExtIdentifier", row, ms.UniqueId.ToString(), ref errorColumns);

                            // Only ComponentNames differs between the rows of one system: it holds
                            // that single member's component name.
                            SetCellValue(Sht, "ComponentNames", row, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Component.Name"), RevDoc, false, false, "", ref errorParams), ref errorColumns);
                            SetCellValueParam(Sht, "Description", row, ms, SharedData.ParamMap.GetParamName("COBie.System.Description"), ref errorParams, ref errorColumns);

                            // Attributes are written once per member row here, so the same system
                            // attributes appear once for each of its members.
                            if (ExportAttributes)
                                SetAttributes(ms, Sht.SheetName, ParameterTypes.Instance, ref errorParams, ref errorColumns);

                            row++;
                            saveListCount++;

                            if (saveListCount == SaveQuantity)
                            {
                                saveListCount = 0;
                                Sht.Save();
                            }

                        }
                        break;
                }

                // This pass runs for every exported system in both list modes, after its rows are
                // written.
                foreach (Element e in ms.Elements)
                {
                    // A member is kept only when ComponentsInSystems is on, the user's filter
                    // would exclude it, and no element with the same integer id is listed yet;
                    // members the filter already includes are exported by ExportComponent anyway.
                    if (SharedData.myXS.SettingVM.SettingMgr.Names.ComponentsInSystems &&
                        !SharedData.ShouldElementExport(e) &&
                        ExtraComponents.Where(x => x.Id.IntegerValue == e.Id.IntegerValue).FirstOrDefault() == null
                        )
                        ExtraComponents.Add(e);


                    // GetTypeId may give an id with no element, so GetElement can return null;
                    // such members add no type.
                    Element eTy = RevDoc.Document.GetElement(e.GetTypeId());
                    // Types follow the same rule as members: setting on, excluded by the filter,
                    // not yet listed by id.
                    if (eTy != null && SharedData.myXS.SettingVM.SettingMgr.Names.ComponentsInSystems
                        && !SharedData.ShouldElementExport(eTy) &&
                        ExtraTypes.Where(x => x.Id.IntegerValue == eTy.Id.IntegerValue).FirstOrDefault() == null)
                    {
                        ExtraTypes.Add(eTy);
                    }
                }
            }
            Sht.Save();
            if (ExportAttributes)
                AttributeSheet.Save();

            #endregion

            #region Checking for Bad Values

            if (errorColumns.Count > 0 || errorParams.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                if (errorParams.Count > 0)
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                        errorMessage += "\n";
                    errorMessage += "The following parameters were not found: ";
                    foreach (string s in errorParams)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            return null;

            #endregion
        }
        /// <summary>
        /// Writes one row per element type in the categories of the "COBie.Type.AssetType" mapping
        /// that passes the user's filter, plus the types ExportSystem gathered. Core columns are
        /// written by name, then every other Type mapping is written generically. Type attributes
        /// use the type-level CreatedBy and CreatedOn parameters.
        /// </summary>
        private Exception ExportType(xlConnector.xlSheet Sht, bool ExportAttributes, WriteModes mode)
        {
            #region Get Sheet/Setup Internal Structures
            #region Check Sheets

            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");

            #endregion

            #region Get Data
            List<string> errorColumns = new List<string>();
            List<string> errorParams = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            int saveListCount = 0;

            // Names of the parameters written explicitly below, so the generic loop over Type
            // mappings does not write them a second time.
            List<string> skipParams = new List<string>();
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Name"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Category"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Manufacturer"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.ModelNumber"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.ReplacementCost"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Area"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Length"));


            // The BICategories of the AssetType mapping decide which categories appear on both the
            // Type and Component sheets; ExportComponent reads the same list.
            foreach (BuiltInCategory bic in SharedData.ParamMap.Mappings.Where(x => x.ParameterName == "COBie.Type.AssetType").FirstOrDefault().BICategories)
            {
                // WhereElementIsElementType restricts the collector to types, the counterpart of
                // the instance collector in ExportComponent.
                FilteredElementCollector coll = new FilteredElementCollector(RevDoc.Document).OfCategory(bic).WhereElementIsElementType();

                // Union drops duplicates while merging the filtered types with ExtraTypes.
                foreach (Element e in coll.Where(x => SharedData.ShouldElementExport(x)).Union(ExtraTypes))
                {
                    #region Core Values
                    SetCellValueParam(Sht, "Name", row, e, SharedData.ParamMap.GetParamName("COBie.Type.Name"), ref errorParams, ref errorColumns);
                    // Types read their creator and creation time from the type-specific keys, not
                    // the shared "COBie.CreatedBy" and "COBie.CreatedOn" used by instances.
                    SetCellValueParam(Sht, "CreatedBy", row, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedBy"), ref errorParams, ref errorColumns);
                    SetCellValueParam(Sht, "CreatedOn", row, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedOn"), ref errorParams, ref errorColumns);

                    SetCellValueParam(Sht, "Category", row, e, SharedData.ParamMap.GetParamName("COBie.Type.Category"), ref errorParams, ref errorColumns);

                    SetCellValueParam(Sht, "Description", row, e, SharedData.ParamMap.GetParamName("COBie.Type.Description"), ref errorParams, ref errorColumns);

                    SetCellValueParam(Sht, "Manufacturer", row, e, SharedData.ParamMap.GetParamName("COBie.Type.Manufacturer"), ref errorParams, ref errorColumns);
                    SetCellValueParam(Sht, "ModelNumber", row, e, SharedData.ParamMap.GetParamName("COBie.Type.ModelNumber"), ref errorParams, ref errorColumns);

                    //setting Revit Extension columns
                    SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                    SetCellValue(Sht, "ExtObject", row, e.GetType().ToString(), ref errorColumns);

                    if (SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID)
                        SetCellValue(Sht, "ExtIdentifier", row, e.Id.IntegerValue.ToString(), ref errorColumns);
                    else
                        SetCellValue(Sht, "ExtIdentifier", row, e.UniqueId.ToString(), ref errorColumns);
                    #endregion

                    #region Custom COBie Params
                    SetCellValueParam(Sht, "ReplacementCost", row, e, SharedData.ParamMap.GetParamName("COBie.Type.ReplacementCost"), ref errorParams, ref errorColumns);

                    // Length and Area are read with both override flags true and "n/a" as default,
                    // then written directly with SetCellValue rather than through the parameter
                    // overload.
                    SetCellValue(Sht, "Length", row, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Type.Length"), RevDoc, true, true, "n/a", ref errorParams), ref errorColumns);
                    SetCellValue(Sht, "Area", row, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Type.Area"), RevDoc, true, true, "n/a", ref errorParams), ref errorColumns);

                    //All other values that were already mapped
                    foreach (ParameterMapping pm in SharedData.ParamMap.Mappings.Where(x => x.COBieSheet == "Type" && (!skipParams.Contains(SharedData.ParamMap.GetParamName(x.ParameterName)))))
                    {
                        // Each mapping supplies its own column header, so the header must exist in
                        // the template or it is reported as a missing column.
                        SetCellValueParam(Sht, pm.COBieColumn, row, e, SharedData.ParamMap.GetParamName(pm.ParameterName), ref errorParams, ref errorColumns);
                    }
                    #endregion

                    // ParameterTypes.Type makes SetAttributes choose the type-level exportable
                    // parameters and creator fields.
                    if (ExportAttributes)
                        SetAttributes(e, Sht.SheetName, ParameterTypes.Type, ref errorParams, ref errorColumns);

                    row++;
                    saveListCount++;

                    // Same periodic save as the other sheets, counted across all categories, since
                    // saveListCount is not reset per category.
                    if (saveListCount == SaveQuantity)
                    {
                        saveListCount = 0;
                        Sht.Save();
                    }
                }

                ExtraTypes.Clear();
            }
            #endregion

            #endregion
            Sht.Save();
            if (ExportAttributes)
                AttributeSheet.Save();

            #region Checking for Bad Values

            if (errorColumns.Count > 0 || errorParams.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                if (errorParams.Count > 0)
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                        errorMessage += "\n";
                    errorMessage += "The following parameters were not found: ";
                    foreach (string s in errorParams)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            return null;

            #endregion

        }
        /// <summary>
        /// Writes one row per element instance in the AssetType categories that passes the user's
        /// filter, plus the members ExportSystem gathered. TypeName reads the Type sheet's name
        /// parameter from the element's type, so each component row names the Type row it belongs
        /// to.
        /// </summary>
        private Exception ExportComponent(xlConnector.xlSheet Sht, bool ExportAttributes, WriteModes mode)
        {
            #region Get Sheet/Setup Internal Structures
            #region Check Sheets

            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");
            #endregion

            #region Get Data
            List<string> errorColumns = new List<string>();
            List<string> errorParams = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            int saveListCount = 0;

            foreach (BuiltInCategory bic in SharedData.ParamMap.Mappings.Where(x => x.ParameterName == "COBie.Type.AssetType").FirstOrDefault().BICategories)
            {
                // WhereElementIsNotElementType keeps instances only, so the same categories give
                // types on the Type sheet and instances here.
                FilteredElementCollector coll = new FilteredElementCollector(RevDoc.Document).OfCategory(bic).WhereElementIsNotElementType();
                // Union merges the filtered instances with ExtraComponents and drops duplicates
                // between the two.
                foreach (Element e in coll.Where(x => SharedData.ShouldElementExport(x)).Union(ExtraComponents))
                {
                    #region Core Values
                    //Skip some params here, because we need to manually setit or they are special cases
                    List<string> skipParams = new List<string>();
                    // The list holds the same five resolved names for every element; those columns
                    // are written explicitly above and below the generic loop.
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Name"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Description"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Space"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Area"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Length"));

                    SetCellValueParam(Sht, "Name", row, e, SharedData.ParamMap.GetParamName("COBie.Component.Name"), ref errorParams, ref errorColumns);
                    SetCellValueParam(Sht, "CreatedBy", row, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
                    SetCellValueParam(Sht, "CreatedOn", row, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
                    // The type is fetched from the instance's type id so the TypeName value comes
                    // from the type's own name parameter.
                    SetCellValueParam(Sht, "TypeName", row, RevDoc.Document.GetElement(e.GetTypeId()), SharedData.ParamMap.GetParamName("COBie.Type.Name"), ref errorParams, ref errorColumns);

                    // Space is taken from the mapped component parameter on the element itself.
                    SetCellValueParam(Sht, "Space", row, e, SharedData.ParamMap.GetParamName("COBie.Component.Space"), ref errorParams, ref errorColumns);

                    SetCellValueParam(Sht, "Description", row, e, SharedData.ParamMap.GetParamName("COBie.Component.Description"), ref errorParams, ref errorColumns);

                    //setting Revit Extension columns
                    SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                    SetCellValue(Sht, "ExtObject", row, e.GetType().ToString(), ref errorColumns);

                    if (SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID)
                        SetCellValue(Sht, "ExtIdentifier", row, e.Id.IntegerValue.ToString(), ref errorColumns);
                    else
                        SetCellValue(Sht, "ExtIdentifier", row, e.UniqueId.ToString(), ref errorColumns);
                    #endregion

                    #region Custom COBie Params
                    //Get Length/Area, look up by DB for features, family parameter for systems
                    SetCellValue(Sht, "Length", row, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Component.Length"), RevDoc, true, true, "n/a", ref errorParams), ref errorColumns);
                    SetCellValue(Sht, "Area", row, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Component.Area"), RevDoc, true, true, "n/a", ref errorParams), ref errorColumns);

                    //All other values that were already mapped
                    foreach (ParameterMapping pm in SharedData.ParamMap.Mappings.Where(x => x.COBieSheet == "Component" && (!skipParams.Contains(SharedData.ParamMap.GetParamName(x.ParameterName)))))
                    {
                        SetCellValueParam(Sht, pm.COBieColumn, row, e, SharedData.ParamMap.GetParamName(pm.ParameterName), ref errorParams, ref errorColumns);
                    }
                    #endregion

                    // Components are instances, so attributes use the instance-level parameters
                    // and creator fields.
                    if (ExportAttributes)
                        SetAttributes(e, Sht.SheetName, ParameterTypes.Instance, ref errorParams, ref errorColumns);

                    row++;
                    saveListCount++;

                    if (saveListCount == SaveQuantity)
                    {
                        saveListCount = 0;
                        Sht.Save();
                    }
                }
                ExtraComponents.Clear();
            }
            #endregion

            #endregion
            Sht.Save();

            if (ExportAttributes)
                AttributeSheet.Save();

            #region Checking for Bad Values
            if (errorColumns.Count > 0 || errorParams.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                if (errorParams.Count > 0)
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                        errorMessage += "\n";
                    errorMessage += "The following parameters were not found: ";
                    foreach (string s in errorParams)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            return null;
            #endregion

        }
        /// <summary>
        /// Writes zones held by the zone manager, one row per zone or one row per zone-space pair
        /// depending on ListOptionZones. Zone values come from ZoneData rather than model
        /// parameters, so only missing columns can be reported.
        /// </summary>
        private Exception ExportZone(xlConnector.xlSheet Sht, WriteModes mode)
        {
            #region Get Sheet/Setup Internal Structures
            if (Sht == null)
                return new Exception("Sheet was not found in Excel file.");

            List<string> errorColumns = new List<string>();

            uint row = 2; //work through the sheet starting at row 2

            if (mode == WriteModes.Append)
                row = Sht.GetLastUsedCell("A") + 1;

            int saveListCount = 0;


            // ZoneManagerVM is built from the document on each export, so the zones written are
            // those it reads at this moment.
            ZoneManagerVM zmvm = new ZoneManagerVM(RevDoc.Document, null);
            foreach (ZoneData zd in zmvm.Zones)
            {
                //ID is not from the Revit model
                switch (SharedData.myXS.SettingVM.SettingMgr.Names.ListOptionZones)
                {
                    // One row per zone; SpaceNames holds the names of all its spaces joined by
                    // commas.
                    case SettingsNames.ListOptions.AsDelimitedList:
                        SetCellValue(Sht, "Name", row, zd.Name, ref errorColumns);
                        SetCellValue(Sht, "CreatedBy", row, zd.CreatedBy, ref errorColumns);
                        // CreatedOn is written as the string ZoneData holds.
                        SetCellValue(Sht, "CreatedOn", row, zd.CreatedOn, ref errorColumns);
                        SetCellValue(Sht, "Category", row, zd.Category, ref errorColumns);
                        SetCellValue(Sht, "SpaceNames", row, GetDelimitedSpaceString(zd), ref errorColumns);

                        //setting Revit Extension columns
                        SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                        SetCellValue(Sht, "ExtObject", row, typeof(ZoneData).ToString(), ref errorColumns);
                        // The identifier is the zone's own ID, the same for every row of one zone.
                        SetCellValue(Sht, "ExtIdentifier", row, zd.ID.ToString(), ref errorColumns);

                        SetCellValue(Sht, "Description", row, zd.Description, ref errorColumns);

                        row++;
                        saveListCount++;
                        break;
                    // One row per space in the zone, so a zone with 3 spaces gives 3 rows sharing
                    // Name and ID, and a zone with no spaces gives none.
                    case SettingsNames.ListOptions.AsUniqueLines:
                        foreach (SpaceData sd in zd.Spaces)
                        {
                            SetCellValue(Sht, "Name", row, zd.Name, ref errorColumns);
                            SetCellValue(Sht, "CreatedBy", row, zd.CreatedBy, ref errorColumns);
                            SetCellValue(Sht, "CreatedOn", row, zd.CreatedOn, ref errorColumns);
                            SetCellValue(Sht, "Category", row, zd.Category, ref errorColumns);
                            // Each row holds the name of one space, read from the model element
                            // with the stored ID.
                            SetCellValue(Sht, "SpaceNames", row, GetExportFromSpaceData(sd), ref errorColumns);

                            //setting Revit Extension columns
                            SetCellValue(Sht, "ExtSystem", row, RevitInfo, ref errorColumns);
                            SetCellValue(Sht, "ExtObject", row, typeof(ZoneData).ToString(), ref errorColumns);
                            SetCellValue(Sht, "ExtIdentifier", row, zd.ID.ToString(), ref errorColumns);

                            SetCellValue(Sht, "Description", row, zd.Description, ref errorColumns);

                            row++;
                            saveListCount++;
                        }
                        break;
                }

                // The save check runs once per zone, after all of that zone's rows, so the count
                // can step past SaveQuantity.
                if (saveListCount >= SaveQuantity)
                {
                    // With 30 zones of 4 spaces each, the count reaches 100 after 25 zones and the
                    // sheet is saved then.
                    saveListCount = 0;
                    Sht.Save();
                }

            }
            Sht.Save();
            #endregion

            #region Checking for Bad Values

            // Only missing columns are tracked here, since zone values do not come from element
            // parameters.
            if (errorColumns.Count > 0)
            {
                string errorMessage = string.Empty;
                if (errorColumns.Count > 0)
                {
                    errorMessage = "The following columns were not found: ";
                    foreach (string s in errorColumns)
                        errorMessage += s + ", ";
                    errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);
                }

                return new Exception(errorMessage);
            }

            return null;

            #endregion

        }
        //Convenience Methods
        private void SetCellValue(xlConnector.xlSheet Sht, string colHeader, uint row, string cellValue, ref List<string> errorColumns)
        {
            //find reference
            string cellRef = Sht.GetCellReferenceFromValue(1, colHeader);
            // The header is looked up in row 1 for every call. When found, an empty value is
            // written as "n/a"; otherwise one leading and one trailing underscore are removed, so
            // "_Pump_" becomes "Pump". Every row after 2 then copies row 2's cell style in that
            // column, so the template's formatting extends to new rows.
            if (!String.IsNullOrEmpty(cellRef))
            {
                if (String.IsNullOrEmpty(cellValue))
                    Sht.SetCellValue(cellRef, row, "n/a", false, false, false);
                else
                {
                    if (cellValue.StartsWith("_"))
                        cellValue = cellValue.Substring(1, cellValue.Length - 1);
                    if (cellValue.EndsWith("_"))
                        cellValue = cellValue.Substring(0, cellValue.Length - 1);

                    Sht.SetCellValue(cellRef, row, cellValue, false, false, false);
                }

                //copy style
                if (row != 2)
                    Sht.CopyCellStyle(cellRef, 2, cellRef, row);
            }
            else
            {
                // A missing header is listed once, however many rows tried to write it, and
                // nothing is written for it.
                if (!errorColumns.Contains(colHeader))
                    errorColumns.Add(colHeader);
            }
        }
        /// <summary>
        /// Looks the parameter up by name on the element and passes it to the Parameter overload; a
        /// missing parameter adds its name to errorParams once and leaves the cell unwritten, so
        /// the cell is not set to "n/a" either.
        /// </summary>
        private void SetCellValueParam(xlConnector.xlSheet Sht, string colHeader, uint row, Element e, string paramName, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool OverrideZero = true, bool OverrideNegative = false)
        {
            Parameter p = e.LookupParameter(paramName);
            if (p != null)
                SetCellValueParam(Sht, colHeader, row, p, ref errorParams, ref errorColumns, defaultOverride, OverrideZero, OverrideNegative);
            else
            {
                if (!errorParams.Contains(paramName))
                    errorParams.Add(paramName);
            }

        }
        /// <summary>
        /// Same as the name-based overload but looks up a built-in parameter; a missing one is
        /// reported by the enum member's name.
        /// </summary>
        private void SetCellValueParam(xlConnector.xlSheet Sht, string colHeader, uint row, Element e, BuiltInParameter bip, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool OverrideZero = true, bool OverrideNegative = false)
        {
            Parameter p = e.get_Parameter(bip);
            if (p != null)
                SetCellValueParam(Sht, colHeader, row, p, ref errorParams, ref errorColumns, defaultOverride, OverrideZero, OverrideNegative);
            else
            {
                if (!errorParams.Contains(bip.ToString()))
                    errorParams.Add(bip.ToString());
            }
        }
        /// <summary>
        /// Converts the parameter to text through SharedData.GetParamValue with the override flags.
        /// A non-empty defaultOverride then replaces an empty result or "0", so a Level category of
        /// "0" becomes "Floor" in ExportFloor.
        /// </summary>
        private void SetCellValueParam(xlConnector.xlSheet Sht, string colHeader, uint row, Parameter p, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool OverrideZero = true, bool OverrideNegative = false)
        {
            string paramValue = SharedData.GetParamValue(p, RevDoc, OverrideZero, OverrideNegative, defaultOverride, ref errorParams);
            if (!String.IsNullOrEmpty(defaultOverride))
            {
                if (String.IsNullOrEmpty(paramValue) || paramValue == "0")
                    paramValue = defaultOverride;
            }

            SetCellValue(Sht, colHeader, row, paramValue, ref errorColumns);
        }
        /// <summary>
        /// Adds one Attribute-sheet row for each exportable parameter, from the settings for this
        /// element's category and pType, that the element has. refSheet names the sheet the
        /// element's row is on, and RowName repeats the Name used there, so each attribute row
        /// points back to its element's row.
        /// </summary>
        private void SetAttributes(Element e, string refSheet, ParameterTypes pType, ref List<string> errorParams, ref List<string> errorColumns)
        {
            // The category's integer id is turned into its enum member by parsing the number as a
            // string, which Enum.Parse accepts for numeric input.
            BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), e.Category.Id.IntegerValue.ToString());

            //get a list of exportable params.
            List<string> exportableParams = SharedData.myXS.SettingVM.SettingMgr.Attributes.GetExportableParams(bic, pType);
            // A null list means the settings define no exportable parameters for this category and
            // type, so no rows are added.
            if (exportableParams != null)
                foreach (string param in exportableParams)
                {
                    // Among the element's ordered parameters the first one whose definition name
                    // matches is used; names the element lacks are skipped without reporting.
                    IList<Parameter> parms = e.GetOrderedParameters();
                    Parameter p = parms.Where(x => x.Definition.Name == param).FirstOrDefault();
                    if (p != null)
                    { 
                        SetCellValue(AttributeSheet, "Name", attCurrentRow, p.Definition.Name, ref errorColumns);
                        // Instance and type elements take CreatedBy and CreatedOn from different
                        // mapped parameters, matching those used for the element's own sheet row.
                        if(pType == ParameterTypes.Instance)
                            SetCellValueParam(AttributeSheet, "CreatedBy", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns);
                        else
                            SetCellValueParam(AttributeSheet, "CreatedBy", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedBy"), ref errorParams, ref errorColumns);

                        if(pType == ParameterTypes.Instance)
                            SetCellValueParam(AttributeSheet, "CreatedOn", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns);
                        else
                            SetCellValueParam(AttributeSheet, "CreatedOn", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedOn"), ref errorParams, ref errorColumns);
                        // Every attribute row gets the fixed category "Approved".
                        SetCellValue(AttributeSheet, "Category", attCurrentRow, "Approved", ref errorColumns);
                        SetCellValue(AttributeSheet, "SheetName", attCurrentRow, refSheet, ref errorColumns);
                        // RowName uses the same name parameter as the element's own sheet:
                        // ProjectInfo for Facility, Level for Floor, Room or Space for Space,
                        // MEPSystem for System, ElementType for Type, and anything else for
                        // Component.
                        if (e is ProjectInfo)
                            SetCellValueParam(AttributeSheet, "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Facility.Name"), ref errorParams, ref errorColumns);
                        else if (e is Level)
                            SetCellValueParam(AttributeSheet, "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Floor.Name"), ref errorParams, ref errorColumns);
                        else if (e is Room || e is Autodesk.Revit.DB.Mechanical.Space)
                            SetCellValueParam(AttributeSheet, "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Space.Name"), ref errorParams, ref errorColumns);
                        else if (e is MEPSystem)
                            SetCellValueParam(AttributeSheet, "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.System.Name"), ref errorParams, ref errorColumns);
                        else if (e is ElementType)
                            SetCellValueParam(AttributeSheet, "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Type.Name"), ref errorParams, ref errorColumns);
                        else
                            SetCellValueParam(AttributeSheet, "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Component.Name"), ref errorParams, ref errorColumns);

                        // The value goes through the Parameter overload with default flags, so an
                        // empty value becomes "n/a" as in any other cell.
                        SetCellValueParam(AttributeSheet, "Value", attCurrentRow, p, ref errorParams, ref errorColumns);
                        SetCellValue(AttributeSheet, "Unit", attCurrentRow, GetUnitString(p), ref errorColumns);
                        SetCellValue(AttributeSheet, "ExtSystem", attCurrentRow, RevitInfo, ref errorColumns);
                        SetCellValue(AttributeSheet, "ExtObject", attCurrentRow, typeof(Parameter).ToString(), ref errorColumns);
                        // The identifier is the parameter's own id, not the element's.
                        SetCellValue(AttributeSheet, "ExtIdentifier", attCurrentRow, p.Id.IntegerValue.ToString(), ref errorColumns);
                        SetCellValue(AttributeSheet, "Description", attCurrentRow, String.Empty, ref errorColumns);
                        SetCellValue(AttributeSheet, "AllowedValues", attCurrentRow, String.Empty, ref errorColumns);
                        // Advanced only after a row is written, so skipped names leave no gaps on
                        // the Attribute sheet.
                        attCurrentRow++;
                    }
                }
        }
        /// <summary>
        /// Returns the element's string parameter when it has a non-empty value; otherwise tries
        /// the four priority sources from the general settings in order and returns the first
        /// non-empty result, or empty if all four are empty.
        /// </summary>
        private string GetExportCategory(Element e, string paramName)
        {
            Parameter p = e.LookupParameter(paramName);
            if (p == null || p.StorageType != StorageType.String || String.IsNullOrEmpty(p.AsString()))
            {
                //try the hierchal cat methods
                //Rather than write the same chunk of logic 4X, lets create a one-off Method to simplify
                string newVal = GetSettingValue(e, SharedData.myXS.SettingVM.SettingMgr.General.FirstPriority);
                if (String.IsNullOrEmpty(newVal))
                    newVal = GetSettingValue(e, SharedData.myXS.SettingVM.SettingMgr.General.SecondPriority);
                if (String.IsNullOrEmpty(newVal))
                    newVal = GetSettingValue(e, SharedData.myXS.SettingVM.SettingMgr.General.ThirdPriority);
                if (String.IsNullOrEmpty(newVal))
                    newVal = GetSettingValue(e, SharedData.myXS.SettingVM.SettingMgr.General.FourthPriority);

                return newVal;
            }
            else
                return p.AsString();

        }
        /// <summary>
        /// Reads one classification source. UNIFORMAT_CODE and KEYNOTE_PARAM are returned as
        /// stored, OmniClass is reformatted, NA returns "n/a", and any other option or missing
        /// parameter gives an empty string.
        /// </summary>
        private string GetSettingValue(Element e, SettingsGeneral.PriorityOptions opt)
        {
            Parameter p = null;

            switch (opt)
            {
                case SettingsGeneral.PriorityOptions.AssemblyCode_Uniformat:
                    p = e.get_Parameter(BuiltInParameter.UNIFORMAT_CODE);
                    break;
                case SettingsGeneral.PriorityOptions.Keynote:
                    p = e.get_Parameter(BuiltInParameter.KEYNOTE_PARAM);
                    break;
                case SettingsGeneral.PriorityOptions.OmniClass:
                    Parameter paramOmniClass = e.get_Parameter(BuiltInParameter.OMNICLASS_CODE);
                    Parameter paramOmniClassVal = e.get_Parameter(BuiltInParameter.OMNICLASS_DESCRIPTION);

                    // Both the code and the description parameters must exist; otherwise the
                    // OmniClass branch returns empty.
                    if (paramOmniClass != null && paramOmniClassVal != null)
                    {
                        try
                        {
                            string omniCode = paramOmniClass.AsString();
                            //COBie requires that the standardCode should be separated by a dash
                            //not sure if the strings here get converted up a level, so sticking to direct C# string manipulation
                            string omniCodeVal = paramOmniClassVal.AsString();

                            if (String.IsNullOrEmpty(omniCode))
                                return String.Empty;

                            string[] omniCodeParts = omniCode.Split('.');
                            string revisedCode = string.Empty;
                            for (int i = 0; i < omniCodeParts.Length; i++)
                            {
                                if (i == 0)
                                    revisedCode += omniCodeParts[i] + "-";
                                else
                                    revisedCode += omniCodeParts[i] + " ";
                            }
                            // Trim removes the space left after the last part.
                            revisedCode = revisedCode.Trim();
                            return revisedCode + " : " + omniCodeVal;
                        }
                        catch { break; }
                    }
                    break;
                case SettingsGeneral.PriorityOptions.NA:
                    return "n/a";
                default:
                    break;
            }

            if (p != null)
                return p.AsString();

            return String.Empty;
        }
        
        /// <summary>
        /// Gives the unit text for the Unit column of an attribute row. For area, volume, length
        /// and currency parameters a Default setting returns Revit's type catalog string for that
        /// unit type; a chosen unit returns its enum name, split at capitals except for area. Any
        /// other unit type gives an empty string, written as "n/a".
        /// </summary>
        private string GetUnitString(Parameter p)
        {
            UnitType ut = p.Definition.UnitType;
            switch (ut)
            {
                case UnitType.UT_Area:
                    SettingsUnits.AreaUnit au = SharedData.myXS.SettingVM.SettingMgr.Units.Area;
                    // Area returns the setting's enum name as is, while the three other cases pass
                    // it through SharedData.ExpandByCapitals.
                    if (au == SettingsUnits.AreaUnit.Default)
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Area);
                    else
                        return SharedData.myXS.SettingVM.SettingMgr.Units.Area.ToString();
                    //no break needed, if/elsed closed/returned all paths.
                case UnitType.UT_Volume:
                    SettingsUnits.VolumeUnit vu = SharedData.myXS.SettingVM.SettingMgr.Units.Volume;
                    if (vu == SettingsUnits.VolumeUnit.Default)
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Volume);
                    else
                    {
                        return SharedData.ExpandByCapitals(SharedData.myXS.SettingVM.SettingMgr.Units.Volume.ToString());
                    }
                    //no break needed, if/elsed closed/returned all paths.
                case UnitType.UT_Length:
                    SettingsUnits.LinearUnit lu = SharedData.myXS.SettingVM.SettingMgr.Units.Linear;
                    if (lu == SettingsUnits.LinearUnit.Default)
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Length);
                    else
                        return SharedData.ExpandByCapitals(SharedData.myXS.SettingVM.SettingMgr.Units.Linear.ToString());
                    //no break needed, if/elsed closed/returned all paths.
                case UnitType.UT_Currency:
                    SettingsUnits.CurrencyUnit cu = SharedData.myXS.SettingVM.SettingMgr.Units.Currency;
                    if (cu == SettingsUnits.CurrencyUnit.Default)
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Currency);
                    else
                        return SharedData.ExpandByCapitals(SharedData.myXS.SettingVM.SettingMgr.Units.Currency.ToString());
                    //no break needed, if/elsed closed/returned all paths.
                default:
                    return string.Empty;
            }

        }
        //Get the space for component.  Check the custom parameter first.
        private string GetSpaceNameWithOverride(FamilyInstance fi)
        {
            // A non-empty value in the mapped component Space parameter wins; only when it is
            // empty, zero or missing is the element's actual space name used.
            string spaceParam = CheckOverrideParameter(SharedData.ParamMap.GetParamName("COBie.Component.Space"), fi, string.Empty);
            if (!string.IsNullOrEmpty(spaceParam))
                return spaceParam;

            //Now just return what the actual space is
            return SharedData.GetSpaceName(fi);
        }
        /// <summary>
        /// Returns the override parameter's value as text when it is set: a non-zero integer, a
        /// non-empty string or a non-zero double. Zero, an empty string, an ElementId parameter or
        /// a missing parameter all return DefaultValue, so a value of 0 cannot be exported through
        /// an override.
        /// </summary>
        private string CheckOverrideParameter(string OverrideParamName, Element e, string DefaultValue)
        {
            Parameter p = e.LookupParameter(OverrideParamName);
            if (p == null)
                return DefaultValue;

            switch (p.StorageType)
            {
                case StorageType.Integer:
                    int val = p.AsInteger();
                    if (val != 0)
                        return val.ToString();
                    break;
                case StorageType.String:
                    if (!String.IsNullOrEmpty(p.AsString()))
                        return p.AsString();
                    break;
                case StorageType.Double:
                    double val2 = p.AsDouble();
                    if (val2 != 0)
                        return val2.ToString();
                    break;
                case StorageType.ElementId:
                default:
                    break;
            }
            return DefaultValue;
        }
        /// <summary>
        /// Tries the override first, then the built-in parameter, whose double is returned in
        /// Revit's internal units without conversion. Other storage types or a missing built-in
        /// parameter return an error text instead of throwing.
        /// </summary>
        private string CheckOverrideParameter(string OverrideParamName, Element e, BuiltInParameter DefaultParameter)
        {
            string val = CheckOverrideParameter(OverrideParamName, e, string.Empty);
            if (!string.IsNullOrEmpty(val))
                return val;

            Parameter p = e.get_Parameter(DefaultParameter);
            if (p != null)
            {
                switch (p.StorageType)
                {
                    case StorageType.Double:
                        return p.AsDouble().ToString();
                    case StorageType.String:
                        return p.AsString();
                    default:
                        return "<Error -  Unsupported parameter type>";
                }
            }
            return "<Error - Both default and override parameter were not found or not valid>";
        }
        /// <summary>
        /// Uses the override only when it is a non-zero double, converted with
        /// SharedData.GetConvertedUnit. With UseNAIfNegative a negative override gives "n/a";
        /// otherwise DefaultValue is returned as text, without unit conversion.
        /// </summary>
        private string CheckOverrideParameterDouble(string OverrideParamName, Element e, double DefaultValue, SharedData.UnitTypes unitType, bool UseNAIfNegative)
        {
            Parameter p = e.LookupParameter(OverrideParamName);
            if (p != null && p.StorageType == StorageType.Double && p.AsDouble() != 0)
            {
                //Some parameter override may contain a negative as a default instead of a 0, we don't want to accidently export that.
                if (UseNAIfNegative)
                    if (p.AsDouble() < 0)
                        return "n/a";

                return SharedData.GetConvertedUnit(unitType, p.AsDouble(), RevDoc.Document).ToString();
            }
            else
                return DefaultValue.ToString();
        }
        /// <summary>
        /// Joins the names of the zone's spaces with commas; for spaces named "101" and "102" this
        /// gives "101,102", and a zone with no spaces gives an empty string, written as "n/a".
        /// </summary>
        public string GetDelimitedSpaceString(ZoneData zd)
        {
            string delimitedList = string.Empty;
            foreach (SpaceData sd in zd.Spaces)
            {
                delimitedList += GetExportFromSpaceData(sd) + ",";
            }

            // Only the final comma is removed, so a space whose name is empty still leaves its own
            // empty slot, as in "101,,102".
            if (delimitedList.EndsWith(","))
                return delimitedList.Substring(0, delimitedList.Length - 1);
            else
                return delimitedList;

        }
        /// <summary>
        /// Looks up the model element from the stored space ID; a deleted element returns an empty
        /// string, which SetCellValue writes as "n/a". The name comes from the same Space.Name
        /// parameter that the Space sheet uses, so Zone and Space rows match.
        /// </summary>
        public string GetExportFromSpaceData(SpaceData sd)
        {
            Element e = RevDoc.Document.GetElement(sd.ID);
            if (e != null)
                return e.LookupParameter(SharedData.ParamMap.GetParamName("COBie.Space.Name")).AsString();
            else
                return String.Empty;
        }
    }
}
