/*
 * Runs as a Revit external command that writes the open model into a COBie Excel workbook. Execute
 * reads options from an export window and loads the parameter map and template settings into
 * SharedData. It then creates or opens the workbook through an xlConnector.FileWrapper, calls one
 * sheet routine per chosen sheet in a fixed order, and reports success or the gathered errors.
 * Sheet routines return an Exception listing missing columns and parameters instead of throwing.
 * SetAttributes and SetCoordinates fill the Attribute and Coordinate sheets through shared row
 * counters. ExportSystem gathers extras that ExportType and ExportComponent later add.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using DORRENO.Revit.COBie.COBieExtension.Export;
using DORRENO.Revit.COBie.COBieExtension.Settings;

namespace DORRENO.Revit.COBie.COBieExtension {
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute, and this class starts none
    /// itself; its output goes to the workbook file.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DomainExporter : IExternalCommand {

        /// <summary>
        /// Version name and build of the running Revit. Execute sets it before any sheet is
        /// written, and it goes into the ExtSystem column of every row on every sheet.
        /// </summary>
        string RevitInfo = string.Empty;
        /// <summary>
        /// Members of exported systems that ShouldElementExport rejects, gathered by ExportSystem
        /// when ComponentsInSystems is on and added by ExportComponent. Each element is stored at
        /// most once, matched by integer element id. ExtraTypes below holds their types under the
        /// same rule and is consumed by ExportType.
        /// </summary>
        List<Element> ExtraComponents = new List<Element>();
        List<Element> ExtraTypes = new List<Element>();

        #region Row Increments
        /// <summary>
        /// Next free rows on the Attribute and Coordinate sheets. Row 1 holds the template headers,
        /// so writing starts at 2, and append mode moves them past the last used row. They are
        /// fields rather than locals because every sheet routine adds attribute and coordinate rows
        /// through the shared helpers, and each helper advances the counter after its own row.
        /// </summary>
        uint attCurrentRow = 2;
        uint coordCurrentRow = 2;

        /// <summary>
        /// Rows written between intermediate saves in the Space, System, Type, Component and Zone
        /// routines. With 250 spaces the Space sheet is saved after rows 100 and 200 and once more
        /// at the end.
        /// </summary>
        static int SaveQuantity = 100;
        #endregion

        #region Write Mode enum
        /// <summary>
        /// Overwrite starts every sheet at row 2; Append starts each sheet one row past its last
        /// used row, read from the workbook.
        /// </summary>
        private enum WriteModes {
            Overwrite = 0,
            Append
        }
        #endregion

        /// <summary>
        /// Tag passed to SharedData.Log.AddLine with most log lines written by this class.
        /// </summary>
        const string modCode = "DE";
        /// <summary>
        /// Active UI document, assigned near the start of Execute. All sheet routines and helpers
        /// read the model through it, so it must be assigned before any of them run.
        /// </summary>
        Autodesk.Revit.UI.UIDocument RevDoc;

        #region Execute command line
        /// <summary>
        /// Returns Cancelled when the user backs out of the options window or the template prompt.
        /// It returns Failed when the parameter map, template, workbook or a sheet routine fails,
        /// and Succeeded only when message is still empty at the end. message serves both as the
        /// text Revit shows on failure and as the error accumulator, so text appended by any sheet
        /// routine makes the result Failed even though the workbook was written and closed.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements) {
            #region Get export options
            // Setting Owner to the Revit main window handle makes the WPF dialog an owned window
            // that stays above Revit instead of opening as an unrelated top-level window.
            Wnd_Export wndExport = new Wnd_Export();
            System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(wndExport);
            wndHelper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            // ShowDialog returns a nullable bool; false, a close without OK, is treated as a cancel.
            if (!(bool)wndExport.ShowDialog()) {
                // User hit the cancel button, we don't need to go any further.
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            #endregion

            #region Variable init
            SharedData.Log.AddLine("Starting Export", modCode);

            // The progress window is shown modeless with Show, so Execute keeps running while it
            // is up. Each return path below closes it before leaving.
            Dlg_Progress wndProgress = new Dlg_Progress();
            System.Windows.Interop.WindowInteropHelper wndProgHelper = new System.Windows.Interop.WindowInteropHelper(wndProgress);
            wndProgHelper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            // The mode only changes where rows start on each sheet; whether the file is made fresh
            // from the template is decided separately by CreateNew.
            WriteModes myMode = WriteModes.Overwrite;
            if(wndExport.myVM.AppendExisting) {
                myMode = WriteModes.Append;
            }
            
            #region Progress Bar Count
            // Each progress update adds incVal to currVal. With TotalSheets of 4, for example, the
            // bar moves in steps of 25.
            double incVal = 100d / wndExport.myVM.TotalSheets;
            double currVal = 0d;
            #endregion

            wndProgress.Show();
            if(myMode == WriteModes.Overwrite) {
                wndProgress.UpdateProgress(0, "Creating export file.");
            } else {
                wndProgress.UpdateProgress(0, "Opening export file.");
            }
            
            // Templates are looked up beside the plug-in assembly, in the folder holding the
            // cmdExport assembly. The USA or UK workbook name is appended to this folder below.
            string templatePath = Path.GetDirectoryName(typeof(cmdExport).Assembly.Location);
            #endregion

            #region Get Parameter map
            SharedData.Log.AddLine("Getting settings and parameter map", modCode);
            RevDoc = commandData.Application.ActiveUIDocument;
            RevitInfo = RevDoc.Application.Application.VersionName + ", Build: " + RevDoc.Application.Application.VersionBuild;
            SharedData.Log.AddLine("Revit Data: " + RevitInfo, modCode);
            if(RevDoc.Document == null) { SharedData.Log.AddLine("Null Document", modCode); }

            // A fresh map is built on every run from the active document and kept in SharedData,
            // where the sheet routines read it through GetParamName and Mappings. Any load error
            // is logged one exception at a time and aborts the export before a file is touched.
            SharedData.ParamMap = new ParameterMap(RevDoc.Document);
            if (SharedData.ParamMap.LoadErrors.Count > 0) {
                foreach(Exception ex in SharedData.ParamMap.LoadErrors) {
                    SharedData.Log.AddLine("Exception loading parameter map:\n" + ex.ToString() + "\n\n", modCode);
                }
                
                message = "Failed to load parameter map, export could not be completed.";
                wndProgress.Close();
                return Autodesk.Revit.UI.Result.Failed;
            }
            #endregion

            #region Get and Check template sheet
            // The cached template settings are reused only when they belong to the same document
            // path and have settings loaded. Otherwise they are rebuilt from the active document,
            // so a run on another project does not pick up the previous project's settings.
            if(SharedData.myXS == null ||
                    SharedData.myXS.DocumentPath != RevDoc.Document.PathName ||
                    SharedData.myXS.SettingVM == null) {
                SharedData.myXS = new COBieXS(RevDoc);
            }

            // Reached when the rebuilt settings still carry no SettingVM; the user picks the
            // template here instead of the stored choice.
            if (SharedData.myXS == null || SharedData.myXS.SettingVM == null) {
                Autodesk.Revit.UI.TaskDialog tdTemplateError = new Autodesk.Revit.UI.TaskDialog("Template Failed");
                tdTemplateError.MainInstruction = "Failed to read template setting";
                tdTemplateError.MainContent = "The template has not been set or could not be read properly from Extensible Storage, please select an option below.";
                tdTemplateError.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink1, "Export using USA Template");
                tdTemplateError.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink2, "Export using UK Template");
                tdTemplateError.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink3, "Cancel Export");
                // The dialog can also be dismissed without choosing a link. templatePath then stays
                // as the bare folder, File.Exists is false for it, and the create-new branch
                // reports that the template was not found.
                switch (tdTemplateError.Show()) {
                    case Autodesk.Revit.UI.TaskDialogResult.CommandLink1:
                        templatePath = Path.Combine(templatePath, "COBie.Extension.Template.USA.xlsx");
                        break;
                    case Autodesk.Revit.UI.TaskDialogResult.CommandLink2:
                        templatePath = Path.Combine(templatePath, "COBie.Extension.Template.UK.xlsx");
                        break;
                    case Autodesk.Revit.UI.TaskDialogResult.CommandLink3:
                        wndProgress.Close();
                        return Autodesk.Revit.UI.Result.Cancelled;
                }
                // The sheets are then filled with the default settings.
                SharedData.myXS.SettingVM = new WizardVM(RevDoc);
            } else {
                // With settings present, the stored USTemplate flag alone picks the workbook: true
                // gives the USA template and false the UK one.
                if (SharedData.myXS.SettingVM.SettingMgr.General.USTemplate) {
                    templatePath = Path.Combine(templatePath, "COBie.Extension.Template.USA.xlsx");
                } else {
                    templatePath = Path.Combine(templatePath, "COBie.Extension.Template.UK.xlsx");
                }
            }

            try {
                // A new export starts from a fresh copy of the template. Without CreateNew the
                // file at FilePath is opened as it stands, and its existing sheets and headers are
                // written into.
                if (wndExport.myVM.CreateNew) {
                    SharedData.Log.AddLine("Create New", modCode);
                    if (File.Exists(templatePath)) { // Check to see if the template exists
                        SharedData.Log.AddLine("Template Exists", modCode);

                        // A failed delete, for example of a file held open elsewhere, closes the
                        // progress window, shows a warning dialog and returns Failed before any
                        // copy is attempted.
                        if (File.Exists(wndExport.myVM.FilePath)) { // Check to see if the excel file already exists
                            SharedData.Log.AddLine("File exists, attempting overwrite", modCode);
                            try { // Attempt to delete the existing excel file
                                File.Delete(wndExport.myVM.FilePath);
                            } catch (Exception ex) { // Exception during file delete process is most likely caused by an open file, or one with permission issues
                                wndProgress.Close();
                                SharedData.Log.AddLine("Failed to overwrite:\n" + ex.ToString(), modCode);
                                Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("Export Failed");
                                td.MainInstruction = "Failed to overwrite existing file.";
                                td.MainContent = "COBie Extension failed to overwrite the existing file.  This could be due to file permissions or because ";
                                td.MainContent += "the file is open in another program.  Please verify that the file is available to read/write by the current ";
                                td.MainContent += "user and attempt export again.";
                                td.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
                                td.TitleAutoPrefix = false;
                                td.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Ok;

                                td.Show();

                                return Autodesk.Revit.UI.Result.Failed;
                            }
                        }

                        SharedData.Log.AddLine("Copying Template to new file: " + templatePath + " / " + wndExport.myVM.FilePath, modCode);
                        // File.Copy without an overwrite argument throws when the target exists,
                        // which the delete above prevents. Any other copy failure reaches the
                        // outer catch and is reported as Failed.
                        File.Copy(templatePath, wndExport.myVM.FilePath);
                    } else { // Template does not exist, cannot create a file to export to
                        SharedData.Log.AddLine("Template does not exist", modCode);
                        wndProgress.Close();
                        message = "Template was not found, no export could be created.";
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                }

                SharedData.Log.AddLine("Getting domain isolator", modCode);
                // Get an object to export all the data to Excel
                DomainIsolator<xlConnector.FileWrapper> isolator = null;
                xlConnector.FileWrapper fw = null;
                SharedData.Log.AddLine("Primary Domain:\r\n" + SharedData.GetDomainLoadedData(AppDomain.CurrentDomain), modCode);
                try {
                    // The wrapper is requested through DomainIsolator. If that yields null or
                    // throws, a wrapper is made in the current domain instead, so the export goes
                    // on either way and only the log shows which was used. isolator stays null
                    // after a constructor failure, which is why every later dispose checks it.
                    isolator = new DomainIsolator<xlConnector.FileWrapper>();
                    fw = isolator.Value;
                    if(fw == null) {
                        SharedData.Log.AddLine("Isolator constructed, but value was null, creating new wrapper");
                        fw = new xlConnector.FileWrapper();
                    } else {
                        SharedData.Log.AddLine("Isolator constructed successfully", modCode);
                    }
                } catch(Exception ex) {
                    SharedData.Log.AddLine("Exception constructing isolator:\n" + ex.ToString(), modCode);
                    fw = new xlConnector.FileWrapper();
                }
                SharedData.Log.AddLine("Initializing isolator", modCode);
                // Initialize reports a failed open through LoadError rather than by throwing. The
                // check below is therefore what stops writing to a file that did not open.
                fw.Initialize(wndExport.myVM.FilePath);
                if (fw.LoadError != null) {
                    SharedData.Log.AddLine("File Wrapper load error: " + fw.LoadError.UIText + " : " + fw.LoadError.eType.ToString(), modCode);
                    if(fw.LoadError.Ex != null) {
                        SharedData.Log.AddLine(fw.LoadError.Ex.ToString());
                    }
                    message = "Failed to open Excel file, new data could not be filled in.";
                    if(isolator != null) { isolator.Dispose(); }
                    wndProgress.Close();
                    return Autodesk.Revit.UI.Result.Failed;
                }
                // Cache the header rows, this speeds up reading and writing of 
                // cells in large datasets by about 25%
                xlConnector.xlError cacheError = fw.CacheAllHeaders();
                // SetCellValue resolves every column with GetCellReferenceFromHeaderCache. The
                // export therefore stops here if caching fails, after closing the wrapper,
                // disposing the isolator and closing the progress window.
                if(cacheError != null) {
                    SharedData.Log.AddLine("File Wrapper load error: " + cacheError.UIText + " : " + cacheError.eType.ToString(), modCode);
                    if(cacheError.Ex != null) {
                        SharedData.Log.AddLine(cacheError.Ex.ToString());
                    }
                    message = "Failed to open Excel file, new data could not be filled in.";
                    fw.Close();
                    if(isolator != null) { isolator.Dispose(); }
                    wndProgress.Close();
                    return Autodesk.Revit.UI.Result.Failed;
                }

                // In append mode the shared Attribute and Coordinate counters are moved past their
                // last used rows once, here. Each sheet routine does the same for its own sheet. A
                // last used Attribute row of 57, for example, makes the next attribute row 58.
                if(myMode == WriteModes.Append) {
                    SharedData.Log.AddLine("Append mode", modCode);
                    attCurrentRow = fw.GetLastUsedCell("Attribute") + 1;
                    coordCurrentRow = fw.GetLastUsedCell("Coordinate") + 1;
                    SharedData.Log.AddLine("Last Used: " + attCurrentRow.ToString() + " / " + coordCurrentRow.ToString(), modCode);
                }

                #region Export each component
                // Sheets are filled in this fixed order. ExportSystem must come before ExportType
                // and ExportComponent, because it gathers the ExtraTypes and ExtraComponents those
                // two add to their rows. A returned Exception is appended to message and the next
                // sheet still runs; only a thrown exception leaves this block early.
                try {
                    // Contacts get no attribute or coordinate flag, because they come from the
                    // stored contact list rather than from model elements.
                    if (wndExport.myVM.ExportContact) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Contacts Worksheet");
                        
                        SharedData.Log.AddLine("Exporting Contacts", modCode);
                        Exception resultExc = ExportContacts(fw, "Contact", myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in contact sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }
                    if (wndExport.myVM.ExportFacility) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Facility Worksheet");
                        
                        SharedData.Log.AddLine("Exporting Facility", modCode);
                        Exception resultExc = ExportFacility(fw, "Facility", wndExport.myVM.ExportAttribute, myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in facility sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }

                    if (wndExport.myVM.ExportFloor) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Floor Worksheet");
                        
                        SharedData.Log.AddLine("Exporting Floor", modCode);
                        Exception resultExc = ExportFloor(fw, "Floor", wndExport.myVM.ExportAttribute, wndExport.myVM.ExportCoordinate, myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in floor sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }
                    if (wndExport.myVM.ExportSpace) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Space Worksheet");
                        
                        SharedData.Log.AddLine("Exporting Space", modCode);
                        Exception resultExc = ExportSpace(fw, "Space", wndExport.myVM.ExportAttribute, wndExport.myVM.ExportCoordinate, myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in space sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }
                    if (wndExport.myVM.ExportZone) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Zone Worksheet");
                        
                        SharedData.Log.AddLine("Exporting Zone", modCode);
                        Exception resultExc = ExportZone(fw, "Zone", myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in zone sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }
                    if (wndExport.myVM.ExportSystem) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling System Worksheet");
                        
                        SharedData.Log.AddLine("Exporting System", modCode);
                        Exception resultExc = ExportSystem(fw, "System", wndExport.myVM.ExportAttribute, myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in system sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }
                    // Type runs after System on purpose, so the types gathered in ExtraTypes
                    // during ExportSystem are already in place.
                    if (wndExport.myVM.ExportType) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Type Worksheet");
                        
                        SharedData.Log.AddLine("Exporting Type", modCode);
                        Exception resultExc = ExportType(fw, "Type", wndExport.myVM.ExportAttribute, myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in type sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }
                    // Component runs after System for the same reason, so ExtraComponents is
                    // already filled.
                    if (wndExport.myVM.ExportComponent) {
                        currVal += incVal;
                        wndProgress.UpdateProgress(currVal, "Filling Component Worksheet");

                        SharedData.Log.AddLine("Exporing Component", modCode);
                        Exception resultExc = ExportComponent(fw, "Component", wndExport.myVM.ExportAttribute, wndExport.myVM.ExportCoordinate, myMode);
                        if (resultExc != null) {
                            // Trap erro and log for user
                            message += "Error in component sheet, export may not have completed properly: " + resultExc.ToString() + "\n\n";
                            SharedData.Log.AddLine(resultExc.ToString(), modCode);
                        }
                    }

                    // Finalizing gets a progress step of its own, after all selected sheets.
                    currVal += incVal;
                    wndProgress.UpdateProgress(currVal, "Finalizing");

                    SharedData.Log.AddLine("Closing file wrapper", modCode);
                    // The catches below close the wrapper too.
                    fw.Close();

                } catch (System.IO.IsolatedStorage.IsolatedStorageException isoex) {
                    // An isolated storage failure gets its own dialog with the exception text in
                    // the expandable details. Setting message makes the result Failed, but this
                    // handler does not return. Control goes on past the block to the isolator
                    // disposal and the progress window close.
                    SharedData.Log.AddLine("Caught Isolated Storage Exception:\n" + isoex.ToString(), modCode);
                    Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog("Error");
                    td.MainInstruction = "Export Encountered an Error";
                    td.MainContent = "Export encountered an isolated storage exception, this is likely due to a large amount of data being exported to the Excel file.  Please expand the details section and report this issue to the program creators.";
                    td.ExpandedContent = isoex.ToString();
                    td.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Ok;
                    td.AllowCancellation = false;
                    td.DefaultButton = Autodesk.Revit.UI.TaskDialogResult.Ok;
                    td.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
                    td.TitleAutoPrefix = false;
                    td.Show();
                    message = "Export encountered an isolated storage exception and did not complete:\n" + isoex.ToString();
                    fw.Close();

                } catch (Exception ex) {
                    // Any other exception ends the export at once. The wrapper is closed, the
                    // isolator disposed and the progress window closed before Failed is returned
                    // with the exception text.
                    SharedData.Log.AddLine("Caught general exception in export block:\n" + ex.ToString(), modCode);
                    fw.Close();
                    if(isolator != null) { isolator.Dispose(); }
                    wndProgress.Close();
                    message = "Failed to export:\n" + ex.ToString();
                    return Autodesk.Revit.UI.Result.Failed;
                }
                #endregion

                // Unload the newly create AppDomain. (between builds, if we put this method in the try block, 
                // it caused a .NET exception, that it was being allowed to run to here.)
                if(isolator != null) {
                    // Reached after the wrapper has been closed, on both the normal path and the
                    // isolated storage path, so the wrapper is not used again once the isolator is
                    // disposed.
                    isolator.Dispose();
                }
                wndProgress.Close();
                // An empty message means every selected sheet routine returned null and nothing
                // threw. Any gathered column or parameter error instead returns Failed with that
                // text, without the open-file prompt.
                if(string.IsNullOrEmpty(message)) {
                    SharedData.Log.AddLine("Export successful", modCode);
                    Autodesk.Revit.UI.TaskDialog td = new TaskDialog("Success");
                    td.MainInstruction = "Successfully Exported COBie file.  Would you like to open the file now?";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Open Exported File");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Don't Open - Return to Revit");
                    if(td.Show() == TaskDialogResult.CommandLink1) {
                        SharedData.Log.AddLine("Opening File", modCode);
                        // Process.Start with a file path opens the file in the program registered
                        // for its extension.
                        Process.Start(wndExport.myVM.FilePath);
                    }
                    return Autodesk.Revit.UI.Result.Succeeded;
                } else {
                    return Autodesk.Revit.UI.Result.Failed;
                }
            } catch (Exception ex) {
                // Catches failures outside the sheet block, such as a failed File.Copy or an error
                // during wrapper initialization, and returns Failed with the exception text.
                SharedData.Log.AddLine("Failed to export, exception caught:\n" + ex.ToString(), modCode);
                wndProgress.Close();
                message = "Failed to export:\n" + ex.ToString();
                return Autodesk.Revit.UI.Result.Failed;
            }
            #endregion
        }
        #endregion

        #region Export sheet routines
        /// <summary>
        /// Writes one row per stored contact from SharedData.myXS.ContactVM. Writing starts at row
        /// 2, or after the last used row when appending. The sheet is saved once after all rows,
        /// and missing columns come back as a single Exception.
        /// </summary>
        private Exception ExportContacts(xlConnector.FileWrapper fw, string Sht, WriteModes mode) {
            if(Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }
            if(SharedData.myXS.ContactVM == null) {
                return new Exception("Contacts could not be read from extensible storage.");
            }
            List<string> errorCols = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            foreach(Contacts.Contact c in SharedData.myXS.ContactVM.Contacts) {
                #region From Document
                // Each contact field carries its own target column, so a field added to Contact is
                // written without a change here. A field whose column is missing from the sheet is
                // reported by its column name.
                foreach(Contacts.ContactField cf in c.AllFields) {
                    SetCellValue(fw, Sht, cf.COBieColumn, currRow, cf.Value, ref errorCols);
                }

                // A contact read from XML without a creator has no Creator field to write.
                if(c.Creator != null) {
                    SetCellValue(fw, Sht, c.Creator.COBieColumn, currRow, c.CreatorEmail, ref errorCols);
                }
                DateTime dtDateVal;
                // A contact without a creation date leaves the CreationTime column unwritten on
                // this row, not even as "n/a", because SetCellValue is never called for it.
                if(c.CreationTime.ValueAsDate != null) {
                    dtDateVal = (DateTime)c.CreationTime.ValueAsDate;
                    SetCellValue(fw, Sht, c.CreationTime.COBieColumn, currRow, dtDateVal.ToString(SharedData.DateTimeFormat), ref errorCols);
                }

                // ExtIdentifier holds the contact's own ID, not a model element id, since contacts
                // are not model elements.
                SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                SetCellValue(fw, Sht, "ExtObject", currRow, "IfcPersonAndOrganization", ref errorCols);
                SetCellValue(fw, Sht, "ExtIdentifier", currRow, c.ID.ToString(), ref errorCols);
                #endregion

                currRow++;
            }
            // Contacts are saved only here, after the loop; this routine has no periodic save.
            fw.SaveSheet(Sht);

            #region Error Checking
            if (errorCols.Count > 0) {
                string message = "The following columns were not found: ";
                foreach (string s in errorCols) {
                    message += s + ", ";
                }

                // Cuts the trailing ", " left by the loop. With missing columns A and B, the text
                // ends "... not found: A, B".
                message = message.Substring(0, message.Length - 2);
                return new Exception(message);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Fills a single row from the document's ProjectInformation element. Each parameter is
        /// looked up by name through the parameter map. A parameter missing from ProjectInformation
        /// is added to errorParams and its cell stays unwritten, while a missing sheet column is
        /// added to errorCols.
        /// </summary>
        private Exception ExportFacility(xlConnector.FileWrapper fw, string Sht, bool ExportAttributes, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }
            
            List<string> errorCols = new List<string>();
            List<string> errorParams = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            ProjectInfo pi = RevDoc.Document.ProjectInformation;
            SetCellValueParam(fw, Sht, "Name", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.Name"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "CreatedBy", currRow, pi, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "CreatedOn", currRow, pi, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "Category", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.Category"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "ProjectName", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.ProjectName"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "SiteName", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.SiteName"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "LinearUnits", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.LinearUnits"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "AreaUnits", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.AreaUnits"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "VolumeUnits", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.VolumeUnits"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "CurrencyUnit", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.CurrencyUnit"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "AreaMeasurement", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.AreaMeasurement"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "Description", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.Description"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "ProjectDescription", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.ProjectDescription"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "SiteDescription", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.SiteDescription"), ref errorParams, ref errorCols, "", true, false);
            SetCellValueParam(fw, Sht, "Phase", currRow, pi, SharedData.ParamMap.GetParamName("COBie.Facility.Phase"), ref errorParams, ref errorCols, "", true, false);

            // From code
            SetCellValue(fw, Sht, "ExternalSystem", currRow, RevitInfo, ref errorCols);
            SetCellValue(fw, Sht, "ExternalProjectObject", currRow, "IfcProject", ref errorCols);
            // The project, site and building identifiers come from
            // ExporterIFCUtils.CreateProjectLevelGUID for the Project, Site and Building levels of
            // the document.
            SetCellValue(fw, Sht, "ExternalProjectIdentifier", currRow, Autodesk.Revit.DB.IFC.ExporterIFCUtils.CreateProjectLevelGUID(RevDoc.Document, Autodesk.Revit.DB.IFC.IFCProjectLevelGUIDType.Project), ref errorCols);
            SetCellValue(fw, Sht, "ExternalSiteObject", currRow, "IfcSite", ref errorCols);
            SetCellValue(fw, Sht, "ExternalSiteIdentifier", currRow, Autodesk.Revit.DB.IFC.ExporterIFCUtils.CreateProjectLevelGUID(RevDoc.Document, Autodesk.Revit.DB.IFC.IFCProjectLevelGUIDType.Site), ref errorCols);
            SetCellValue(fw, Sht, "ExternalFacilityObject", currRow, "IfcBuilding", ref errorCols);
            SetCellValue(fw, Sht, "ExternalFacilityIdentifier", currRow, Autodesk.Revit.DB.IFC.ExporterIFCUtils.CreateProjectLevelGUID(RevDoc.Document, Autodesk.Revit.DB.IFC.IFCProjectLevelGUIDType.Building), ref errorCols);

            fw.SaveSheet(Sht);

            #region Attributes
            // Facility attributes are read as instance parameters of ProjectInformation and
            // written to the Attribute sheet, which is saved here straight after.
            if (ExportAttributes) {
                SetAttributes(fw, pi, Sht, Settings.ParamList.ParameterTypes.Instance, ref errorParams, ref errorCols);
                fw.SaveSheet("Attribute");
            }
            #endregion

            #region Error Checking
            // Builds one message with the missing columns on the first line and the missing
            // parameters on the second. Each list is joined with ", " and its trailing separator
            // cut off. When only parameters are missing, the message is just the parameter line.
            if (errorCols.Count > 0 || errorParams.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }

                if (errorParams.Count > 0) {
                    if (!string.IsNullOrEmpty(message)) {
                        message += "\n";
                    }
                    message += "The following parameters were not found: ";
                    foreach (string s in errorParams) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Writes one row per Level that ShouldElementExport accepts, in collector order. Category
        /// falls back to "Floor" when the mapped parameter comes back empty or "0". Elevation is
        /// the only column here that passes false for OverrideZero. The Floor sheet is saved once,
        /// after the loop, together with the Attribute and Coordinate sheets when those are
        /// exported.
        /// </summary>
        private Exception ExportFloor(xlConnector.FileWrapper fw, string Sht, bool ExportAttributes, bool ExportCoordinates, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }

            List<string> errorCols = new List<string>();
            List<string> errorParams = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            Autodesk.Revit.DB.FilteredElementCollector fec = new Autodesk.Revit.DB.FilteredElementCollector(RevDoc.Document);
            foreach (Level l in fec.OfClass(typeof(Autodesk.Revit.DB.Level))) {
                if (SharedData.ShouldElementExport(l)) { // Check to see if the level should be exported
                    // Name
                    SetCellValueParam(fw, Sht, "Name", currRow, l, SharedData.ParamMap.GetParamName("COBie.Floor.Name"), ref errorParams, ref errorCols, "", true, false);
                    // Created By
                    SetCellValueParam(fw, Sht, "CreatedBy", currRow, l, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
                    // Created On
                    SetCellValueParam(fw, Sht, "CreatedOn", currRow, l, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
                    // Category
                    SetCellValueParam(fw, Sht, "Category", currRow, l, SharedData.ParamMap.GetParamName("COBie.Floor.Category"), ref errorParams, ref errorCols, "Floor", true, false);
                    // External Sys
                    // External Obj
                    // Ext Identifier
                    SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                    // ExtObject holds the Revit class name, "Autodesk.Revit.DB.Level".
                    SetCellValue(fw, Sht, "ExtObject", currRow, typeof(Autodesk.Revit.DB.Level).ToString(), ref errorCols);
                    // UseRevitID picks the numeric element id; otherwise the element's UniqueId
                    // string is written.
                    if(SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID) {
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, l.Id.IntegerValue.ToString(), ref errorCols);
                    } else {
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, l.UniqueId.ToString(), ref errorCols);
                    }
                    // Description
                    SetCellValueParam(fw, Sht, "Description", currRow, l, SharedData.ParamMap.GetParamName("COBie.Floor.Description"), ref errorParams, ref errorCols, "", true, false);
                    // Elevation
                    SetCellValueParam(fw, Sht, "Elevation", currRow, l, SharedData.ParamMap.GetParamName("COBie.Floor.Elevation"), ref errorParams, ref errorCols, "", false, false);

                    // Height
                    SetCellValueParam(fw, Sht, "Height", currRow, l, SharedData.ParamMap.GetParamName("COBie.Floor.Height"), ref errorParams, ref errorCols, "", true, false);
                    // Incrementing before attributes and coordinates are written does not shift
                    // them, because those helpers use their own row counters, not currRow.
                    currRow++;
                    
                    #region Attributes
                    if(ExportAttributes) {
                        SetAttributes(fw, l, Sht, Settings.ParamList.ParameterTypes.Instance, ref errorParams, ref errorCols);
                    }
                    #endregion
                    
                    #region Coordinates
                    if(ExportCoordinates) {
                        SetCoordinates(fw, l, Sht, ref errorParams, ref errorCols);
                    }
                    #endregion
                }
            }
            fw.SaveSheet(Sht);
            
            #region Attributes
            if (ExportAttributes) {
                fw.SaveSheet("Attribute");
            }
            #endregion

            #region Coordinates
            if(ExportCoordinates) {
                fw.SaveSheet("Coordinate");
            }
            #endregion

            #region Error Checking
            // Same two-line message as the facility sheet. The wording also covers values that
            // could not be determined, since errorParams is handed on to GetParamValue through
            // SetCellValueParam and can gain names there.
            if (errorCols.Count > 0 || errorParams.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }

                if(errorParams.Count > 0) {
                    if (!string.IsNullOrEmpty(message)) { 
                        message += "\n";
                    }
                    message += "The following parameters were not found or their value could not be determined: ";
                    foreach (string s in errorParams) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Writes one row per Room or Space among the spatial elements. Other SpatialElement kinds,
        /// such as areas, fail the type check and are passed over. Attributes and coordinates go to
        /// the shared sheets for each element. The Space sheet is saved every SaveQuantity rows and
        /// once more after the loop.
        /// </summary>
        private Exception ExportSpace(xlConnector.FileWrapper fw, string Sht, bool ExportAttributes, bool ExportCoordinates, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }

            List<string> errorCols = new List<string>();
            List<string> errorParams = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            int saveCount = 0;

            Autodesk.Revit.DB.FilteredElementCollector fec = new FilteredElementCollector(RevDoc.Document);
            IEnumerable<Element> spaceElements = fec.OfClass(typeof(Autodesk.Revit.DB.SpatialElement));
            foreach (Element e in spaceElements) { // Loop over all spatial elements
                if (e is Autodesk.Revit.DB.Architecture.Room || e is Autodesk.Revit.DB.Mechanical.Space) {
                    if (SharedData.ShouldElementExport(e)) { // Check to see if the space should be exported
                        // Cast this item as a SpatialElement
                        SpatialElement se = (SpatialElement)e;
                        SharedData.GetExportName(e);
                        // Name
                        SetCellValueParam(fw, Sht, "Name", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.Name"), ref errorParams, ref errorCols, "", true, false);
                        // Created By
                        SetCellValueParam(fw, Sht, "CreatedBy", currRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
                        // Created On
                        SetCellValueParam(fw, Sht, "CreatedOn", currRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
                        // Category
                        SetCellValueParam(fw, Sht, "Category", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.Category"), ref errorParams, ref errorCols, "", true, false);

                        // Floor name - Custom
                        if (e.LevelId.IntegerValue == ElementId.InvalidElementId.IntegerValue) {
                            // An invalid level id marks an element with no level. A fixed text is
                            // written instead of looking up a level element that is not there.
                            SetCellValue(fw, Sht, "FloorName", currRow, "<Unplaced>", ref errorCols);
                        } else {
                            // Parameter lookups on the level add their failures to the same
                            // errorParams list as the space's own parameters.
                            SetCellValue(fw, Sht, "FloorName", currRow, SharedData.GetParamValue(RevDoc.Document.GetElement(e.LevelId), SharedData.ParamMap.GetParamName("COBie.Floor.Name"), RevDoc, false, false, "", ref errorParams), ref errorCols);
                        }
                        // Description
                        SetCellValueParam(fw, Sht, "Description", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.Description"), ref errorParams, ref errorCols, "", true, false);

                        // External Sys
                        // External Obj
                        // Ext Identifier
                        SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                        // ExtObject is the runtime class name, so rooms and spaces on this sheet
                        // show different values.
                        SetCellValue(fw, Sht, "ExtObject", currRow, e.GetType().ToString(), ref errorCols);
                        if(SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID) {
                            SetCellValue(fw, Sht, "ExtIdentifier", currRow, e.Id.IntegerValue.ToString(), ref errorCols);
                        } else {
                            SetCellValue(fw, Sht, "ExtIdentifier", currRow, e.UniqueId.ToString(), ref errorCols);
                        }

                        // Room Tag
                        SetCellValueParam(fw, Sht, "RoomTag", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.RoomTag"), ref errorParams, ref errorCols, "", true, false);
                        // Usable Height
                        SetCellValueParam(fw, Sht, "UsableHeight", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.UsableHeight"), ref errorParams, ref errorCols, "", true, false);
                        // Gross Area
                        SetCellValueParam(fw, Sht, "GrossArea", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.GrossArea"), ref errorParams, ref errorCols, "", true, false);
                        // Net Area
                        SetCellValueParam(fw, Sht, "NetArea", currRow, e, SharedData.ParamMap.GetParamName("COBie.Space.NetArea"), ref errorParams, ref errorCols, "", true, false);

                        #region Attributes
                        if (ExportAttributes) {
                            SetAttributes(fw, e, Sht, Settings.ParamList.ParameterTypes.Instance, ref errorParams, ref errorCols);
                        }
                        #endregion

                        #region Coordinates
                        if(ExportCoordinates) {
                            SetCoordinates(fw, e, Sht, ref errorParams, ref errorCols);
                        }
                        #endregion

                        currRow++;
                        saveCount++;
                        // saveCount counts rows since the last save and resets when it reaches
                        // SaveQuantity, so the sheet is saved after every 100th row as well as at
                        // the end.
                        if(saveCount == SaveQuantity) { saveCount = 0; fw.SaveSheet(Sht); }
                    }
                }
            }
            fw.SaveSheet(Sht);

            #region Attributes
            if (ExportAttributes) {
                fw.SaveSheet("Attribute");
            }
            #endregion

            #region Coordinates
            if(ExportCoordinates) {
                fw.SaveSheet("Coordinate");
            }
            #endregion

            #region Error Checking
            if (errorCols.Count > 0 || errorParams.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }

                if(errorParams.Count > 0) {
                    if (!string.IsNullOrEmpty(message)) { 
                        message += "\n";
                    }
                    message += "The following parameters were not found or their value could not be determined: ";
                    foreach (string s in errorParams) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }
        
        /// <summary>
        /// Writes the System sheet from every MEPSystem that ShouldElementExport accepts, with the
        /// row layout chosen by ListOptionComponents. When ComponentsInSystems is on, it also
        /// records member elements and types that would not otherwise be exported. Members with no
        /// category, or with "placeholder" in their category name, are left out of the component
        /// names in both layouts.
        /// </summary>
        private Exception ExportSystem(xlConnector.FileWrapper fw, string Sht, bool ExportAttributes, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }

            List<string> errorCols = new List<string>();
            List<string> errorParams = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            int saveCount = 0;
            
            Autodesk.Revit.DB.FilteredElementCollector fec = new FilteredElementCollector(RevDoc.Document);
            foreach (MEPSystem ms in fec.OfClass(typeof(Autodesk.Revit.DB.MEPSystem))) {
                if (SharedData.ShouldElementExport(ms)) { // Check to see if the system should be exported
                    // A delimited list gives one row per system with all member names joined;
                    // unique lines give one row per member, repeating the system's data. Members
                    // A, B and C give one row "A,B,C" in the first layout and three rows in the
                    // second. Any other option value writes no row, but the members are still
                    // gathered below.
                    switch (SharedData.myXS.SettingVM.SettingMgr.Names.ListOptionComponents) {
                        case Settings.SettingsNames.ListOptions.AsDelimitedList:
                            // Name
                            SetCellValueParam(fw, Sht, "Name", currRow, ms, SharedData.ParamMap.GetParamName("COBie.System.Name"), ref errorParams, ref errorCols, "", true, false);
                            // Created By
                            SetCellValueParam(fw, Sht, "CreatedBy", currRow, ms, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
                            // Created On
                            SetCellValueParam(fw, Sht, "CreatedOn", currRow, ms, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
                            // Category
                            SetCellValueParam(fw, Sht, "Category", currRow, ms, SharedData.ParamMap.GetParamName("COBie.System.Category"), ref errorParams, ref errorCols, "", true, false);
                            // External Sys
                            // External Obj
                            // Ext Identifier
                            SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                            SetCellValue(fw, Sht, "ExtObject", currRow, ms.GetType().ToString(), ref errorCols);
                            if(SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID) {
                                SetCellValue(fw, Sht, "ExtIdentifier", currRow, ms.Id.IntegerValue.ToString(), ref errorCols);
                            } else {
                                SetCellValue(fw, Sht, "ExtIdentifier", currRow, ms.UniqueId.ToString(), ref errorCols);
                            }
                            // Name List (concatenate all items in the system together)
                            string nameList = string.Empty;
                            // Members without a category, or whose category name contains
                            // "placeholder" in any letter case, are left out of the name list.
                            // A member without the name parameter is reported with the other
                            // missing parameters.
                            foreach (var item in ms.Elements.Cast<Element>().Where(x => x.Category != null && !x.Category.Name.ToLower().Contains("placeholder"))) {
                                nameList += SharedData.GetParamValue(item, SharedData.ParamMap.GetParamName("COBie.Component.Name"), RevDoc, false, false, "", ref errorParams) + ",";
                            }
                            // TrimEnd removes the final comma. A system with no listed members
                            // writes an empty string, which SetCellValue turns into "n/a".
                            SetCellValue(fw, Sht, "ComponentNames", currRow, nameList.TrimEnd(','), ref errorCols);
                            // Description
                            SetCellValueParam(fw, Sht, "Description", currRow, ms, SharedData.ParamMap.GetParamName("COBie.System.Description"), ref errorParams, ref errorCols, "", true, false);

                            #region Attributes
                            if (ExportAttributes) {
                                SetAttributes(fw, ms, Sht, Settings.ParamList.ParameterTypes.Instance, ref errorParams, ref errorCols);
                            }
                            #endregion

                            currRow++;
                            saveCount++;
                            if(saveCount == SaveQuantity) { saveCount = 0; fw.SaveSheet(Sht); }
                            break;
                        case Settings.SettingsNames.ListOptions.AsUniqueLines:
                            // In this layout a system whose members are all filtered out gets no
                            // row. The system's attributes are written again for each member row,
                            // so the Attribute sheet repeats them once per member.
                            foreach (Element elem in ms.Elements.Cast<Element>().Where(x => x.Category != null && !x.Category.Name.ToLower().Contains("placeholder"))) {
                                // Name
                                SetCellValueParam(fw, Sht, "Name", currRow, ms, SharedData.ParamMap.GetParamName("COBie.System.Name"), ref errorParams, ref errorCols, "", true, false);
                                // Created By
                                SetCellValueParam(fw, Sht, "CreatedBy", currRow, ms, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
                                // Created On
                                SetCellValueParam(fw, Sht, "CreatedOn", currRow, ms, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
                                // Category
                                SetCellValueParam(fw, Sht, "Category", currRow, ms, SharedData.ParamMap.GetParamName("COBie.System.Category"), ref errorParams, ref errorCols, "", true, false);
                                // External Sys
                                // External Obj
                                // Ext Identifier
                                SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                                SetCellValue(fw, Sht, "ExtObject", currRow, ms.GetType().ToString(), ref errorCols);
                                if(SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID) {
                                    SetCellValue(fw, Sht, "ExtIdentifier", currRow, ms.Id.IntegerValue.ToString(), ref errorCols);
                                } else {
                                    SetCellValue(fw, Sht, "ExtIdentifier", currRow, ms.UniqueId.ToString(), ref errorCols);
                                }
                                // Name List
                                SetCellValue(fw, Sht, "ComponentNames", currRow, SharedData.GetParamValue(elem, SharedData.ParamMap.GetParamName("COBie.Component.Name"), RevDoc, false, false, "", ref errorParams), ref errorCols);
                                // Description
                                SetCellValueParam(fw, Sht, "Description", currRow, ms, SharedData.ParamMap.GetParamName("COBie.System.Description"), ref errorParams, ref errorCols, "", true, false);

                                #region Attributes
                                if (ExportAttributes) {
                                    SetAttributes(fw, ms, Sht, Settings.ParamList.ParameterTypes.Instance, ref errorParams, ref errorCols);
                                }
                                #endregion

                                currRow++;
                                saveCount++;
                                if(saveCount == SaveQuantity) { saveCount = 0; fw.SaveSheet(Sht); }
                            }
                            break;
                    }
                    #region List all elements in system for Components
                    // Runs for every exported system in either layout. It walks all members,
                    // including the placeholder and uncategorized ones left out of the name lists
                    // above.
                    foreach (Element e in ms.Elements) {
                        // Check if this is an element we export, if not remember it for later export
                        if (SharedData.myXS.SettingVM.SettingMgr.Names.ComponentsInSystems && !SharedData.ShouldElementExport(e)) {
                            // Matching by integer element id means an element shared by several
                            // systems is stored only once; types below are matched the same way.
                            if (ExtraComponents.Where(x => x.Id.IntegerValue == e.Id.IntegerValue).FirstOrDefault() == null) {
                                ExtraComponents.Add(e);
                            }
                        }
                        // A member's type is checked on its own, so an exported member still adds
                        // its type when only the type fails ShouldElementExport. An element with
                        // no type gives a null here and is skipped.
                        Element eTy = RevDoc.Document.GetElement(e.GetTypeId());
                        if(eTy != null) {
                            if (SharedData.myXS.SettingVM.SettingMgr.Names.ComponentsInSystems && !SharedData.ShouldElementExport(eTy)) {
                                if (ExtraTypes.Where(x => x.Id.IntegerValue == eTy.Id.IntegerValue).FirstOrDefault() == null) {
                                    ExtraTypes.Add(eTy);
                                }
                            }
                        }
                    }
                    #endregion
                } // Check to see if the system should export
            } // Loop over all systems
            // Final save for rows written since the last periodic save.
            fw.SaveSheet(Sht);
            
            #region Attributes
            if (ExportAttributes) {
                fw.SaveSheet("Attribute");
            }
            #endregion

            #region Error Checking
            if (errorCols.Count > 0 || errorParams.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }

                if(errorParams.Count > 0) {
                    if (!string.IsNullOrEmpty(message)) { 
                        message += "\n";
                    }
                    message += "The following parameters were not found or their value could not be determined: ";
                    foreach (string s in errorParams) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Writes one row per element type in each category listed on the "COBie.Type.AssetType"
        /// mapping, limited to types ShouldElementExport accepts, plus the types ExportSystem
        /// gathered. Fixed columns are written first, then each other mapping on the "Type" sheet
        /// writes into its own column. Attributes are read as type parameters, and the creator and
        /// date columns use the type-specific mappings.
        /// </summary>
        private Exception ExportType(xlConnector.FileWrapper fw, string Sht, bool ExportAttributes, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }

            List<string> errorCols = new List<string>();
            List<string> errorParams = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            int saveCount = 0;
            
            // List of parameters to skip as they've been handled earlier
            List<string> skipParams = new List<string>();
            // Parameter names written by explicit calls below; the generic mapping loop skips any
            // mapping whose resolved parameter name is in this list.
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Name"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Category"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Manufacturer"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.ModelNumber"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.ReplacementCost"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Area"));
            skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Type.Length"));

            // The parameter map only takes 1 string to lookup a parameter name,
            // we need to have assettype?component/type so this is a work around
            ParameterMapping pm = SharedData.ParamMap.Mappings.Where(x => x.ParameterName == "COBie.Type.AssetType").FirstOrDefault();

            // The AssetType mapping is used only for its list of built-in categories. That list
            // sets the categories collected here and on the Component sheet.
            foreach (BuiltInCategory bic in pm.BICategories) {
                Autodesk.Revit.DB.FilteredElementCollector fec = new Autodesk.Revit.DB.FilteredElementCollector(RevDoc.Document).OfCategory(bic).WhereElementIsElementType();
                // Union appends ExtraTypes to the first category's types. ExtraTypes is cleared at
                // the end of each category pass, so the extras appear once, in the first
                // category's block, and later categories add none.
                foreach (Element e in fec.Where(x => SharedData.ShouldElementExport(x)).Union(ExtraTypes)) {
                    // Name
                    SetCellValueParam(fw, Sht, "Name", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.Name"), ref errorParams, ref errorCols, "", true, false);
                    // Created By
                    SetCellValueParam(fw, Sht, "CreatedBy", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
                    // Created On
                    SetCellValueParam(fw, Sht, "CreatedOn", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
                    // Category
                    SetCellValueParam(fw, Sht, "Category", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.Category"), ref errorParams, ref errorCols, "", true, false);
                    // Description
                    SetCellValueParam(fw, Sht, "Description", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.Description"), ref errorParams, ref errorCols, "", true, false);
                    // Manufacturer
                    SetCellValueParam(fw, Sht, "Manufacturer", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.Manufacturer"), ref errorParams, ref errorCols, "", true, false);
                    // Model Number
                    SetCellValueParam(fw, Sht, "ModelNumber", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.ModelNumber"), ref errorParams, ref errorCols, "", true, false);
                    // External Sys
                    // External Obj
                    // Ext Identifier
                    SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                    SetCellValue(fw, Sht, "ExtObject", currRow, e.GetType().ToString(), ref errorCols);
                    if(SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID) {
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, e.Id.IntegerValue.ToString(), ref errorCols);
                    } else {
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, e.UniqueId.ToString(), ref errorCols);
                    }
                    // Replacement Cost
                    SetCellValueParam(fw, Sht, "ReplacementCost", currRow, e, SharedData.ParamMap.GetParamName("COBie.Type.ReplacementCost"), ref errorParams, ref errorCols, "", true, false);
                    // Transform length to new units
                    SetCellValue(fw, Sht, "Length", currRow, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Type.Length"), RevDoc, true, true, "n/a", ref errorParams), ref errorCols);
                    // Transform area to units
                    SetCellValue(fw, Sht, "Area", currRow, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Type.Area"), RevDoc, true, true, "n/a", ref errorParams), ref errorCols);

                    // Loop over all parameter names in the type sheet type sheet (skip few we handled earlier)
                    foreach (ParameterMapping pMap in SharedData.ParamMap.Mappings.Where(x => x.COBieSheet == "Type" && !skipParams.Contains(SharedData.ParamMap.GetParamName(x.ParameterName)))) {
                        // Each remaining Type-sheet mapping writes its parameter into the column
                        // named by the mapping, so adding a mapping adds a column without a change
                        // here.
                        SetCellValueParam(fw, Sht, pMap.COBieColumn, currRow, e, SharedData.ParamMap.GetParamName(pMap.ParameterName), ref errorParams, ref errorCols, "", true, false);
                    }

                    #region Attributes
                    if (ExportAttributes) {
                        SetAttributes(fw, e, Sht, Settings.ParamList.ParameterTypes.Type, ref errorParams, ref errorCols);
                    }
                    #endregion

                    currRow++;
                    saveCount++;
                    if(saveCount == SaveQuantity) { saveCount = 0; fw.SaveSheet(Sht); }
                }
                // Once done with this run through, clear extra types
                ExtraTypes.Clear();
            }
            // Final save for rows written since the last periodic save.
            fw.SaveSheet(Sht);

            #region Attributes
            if (ExportAttributes) {
                fw.SaveSheet("Attribute");
            }
            #endregion

            #region Error Checking
            if (errorCols.Count > 0 || errorParams.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }

                if(errorParams.Count > 0) {
                    if (!string.IsNullOrEmpty(message)) { 
                        message += "\n";
                    }
                    message += "The following parameters were not found or their value could not be determined: ";
                    foreach (string s in errorParams) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Follows ExportType for element instances. It uses the same categories from the AssetType
        /// mapping and takes instances accepted by ShouldElementExport plus ExportSystem's
        /// ExtraComponents. Fixed columns come first, then each other Component-sheet mapping.
        /// TypeName is read from the element's type rather than from the element, and attributes
        /// and coordinates go to the shared sheets.
        /// </summary>
        private Exception ExportComponent(xlConnector.FileWrapper fw, string Sht, bool ExportAttributes, bool ExportCoordinates, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }

            List<string> errorCols = new List<string>();
            List<string> errorParams = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            int saveCount = 0;

            // The parameter map only takes 1 string to lookup a parameter name,
            // we need to have assettype?component/type so this is a work around
            ParameterMapping pm = SharedData.ParamMap.Mappings.Where(x => x.ParameterName == "COBie.Type.AssetType").FirstOrDefault();

            foreach (BuiltInCategory bic in pm.BICategories) {
                Autodesk.Revit.DB.FilteredElementCollector fec = new Autodesk.Revit.DB.FilteredElementCollector(RevDoc.Document).OfCategory(bic).WhereElementIsNotElementType();
                // As with types, ExtraComponents joins only the first category's pass and is
                // cleared after each pass, so each extra component is written once.
                foreach (Element e in fec.Where(x => SharedData.ShouldElementExport(x)).Union(ExtraComponents)) {
                    // List of parameters to skip as they've been handled earlier
                    List<string> skipParams = new List<string>();
                    // Rebuilt for every element with the same five names. The generic loop below
                    // leaves out any mapping that resolves to one of them.
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Name"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Description"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Space"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Area"));
                    skipParams.Add(SharedData.ParamMap.GetParamName("COBie.Component.Length"));

                    // Name
                    SetCellValueParam(fw, Sht, "Name", currRow, e, SharedData.ParamMap.GetParamName("COBie.Component.Name"), ref errorParams, ref errorCols, "", true, false);
                    // Created By
                    SetCellValueParam(fw, Sht, "CreatedBy", currRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorCols, "", true, false);
                    // Created On
                    SetCellValueParam(fw, Sht, "CreatedOn", currRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorCols, "", true, false);
                    // Type Name
                    SetCellValueParam(fw, Sht, "TypeName", currRow, RevDoc.Document.GetElement(e.GetTypeId()), SharedData.ParamMap.GetParamName("COBie.Type.Name"), ref errorParams, ref errorCols, "", true, false);
                    // Space
                    SetCellValueParam(fw, Sht, "Space", currRow, e, SharedData.ParamMap.GetParamName("COBie.Component.Space"), ref errorParams, ref errorCols, "", true, false);
                    // Description
                    SetCellValueParam(fw, Sht, "Description", currRow, e, SharedData.ParamMap.GetParamName("COBie.Component.Description"), ref errorParams, ref errorCols, "", true, false);
                    // External Sys
                    // External Obj
                    // Ext Identifier
                    SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                    SetCellValue(fw, Sht, "ExtObject", currRow, e.GetType().ToString(), ref errorCols);
                    if(SharedData.myXS.SettingVM.SettingMgr.General.UseRevitID) {
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, e.Id.IntegerValue.ToString(), ref errorCols);
                    } else {
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, e.UniqueId.ToString(), ref errorCols);
                    }

                    // Transform length to new units
                    SetCellValue(fw, Sht, "Length", currRow, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Component.Length"), RevDoc, true, true, "n/a", ref errorParams), ref errorCols);
                    // Transform area to units
                    SetCellValue(fw, Sht, "Area", currRow, SharedData.GetParamValue(e, SharedData.ParamMap.GetParamName("COBie.Component.Area"), RevDoc, true, true, "n/a", ref errorParams), ref errorCols);

                    // Loop over all parameter names in the component sheet (skip few we handled earlier)
                    foreach (ParameterMapping pMap in SharedData.ParamMap.Mappings.Where(x => x.COBieSheet == "Component" && 
                            !skipParams.Contains(SharedData.ParamMap.GetParamName(x.ParameterName)))) {
                        // Each remaining Component-sheet mapping writes into the column named by
                        // the mapping.
                        SetCellValueParam(fw, Sht, pMap.COBieColumn, currRow, e, SharedData.ParamMap.GetParamName(pMap.ParameterName), ref errorParams, ref errorCols, "", true, false);
                    }

                    #region Attributes
                    if (ExportAttributes) {
                        SetAttributes(fw, e, Sht, Settings.ParamList.ParameterTypes.Instance, ref errorParams, ref errorCols);
                    }
                    #endregion

                    #region Coordinates
                    if(ExportCoordinates) {
                        SetCoordinates(fw, e, Sht, ref errorParams, ref errorCols);
                    }
                    #endregion

                    currRow++;
                    saveCount++;
                    if(saveCount == SaveQuantity) { saveCount = 0; fw.SaveSheet(Sht); }
                }
                // Clear extra components once we've exported for this category
                ExtraComponents.Clear();
            }
            // Final save for rows written since the last periodic save.
            fw.SaveSheet(Sht);
            
            #region Attributes
            if (ExportAttributes) {
                fw.SaveSheet("Attribute");
            }
            #endregion

            #region Coordinates
            if(ExportCoordinates) {
                fw.SaveSheet("Coordinate");
            }
            #endregion

            #region Error Checking
            if (errorCols.Count > 0 || errorParams.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }

                if(errorParams.Count > 0) {
                    if (!string.IsNullOrEmpty(message)) { 
                        message += "\n";
                    }
                    message += "The following parameters were not found or their value could not be determined: ";
                    foreach (string s in errorParams) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Zones come from the zone manager, not from model elements. They use the zone setting for
        /// a delimited list or unique lines.
        /// </summary>
        private Exception ExportZone(xlConnector.FileWrapper fw, string Sht, WriteModes mode) {
            if (Sht == null) {
                return new Exception("Sheet was not found in Excel file.");
            }
            List<string> errorCols = new List<string>();

            uint currRow = 2;
            if(mode == WriteModes.Append) {
                currRow = fw.GetLastUsedCell(Sht) + 1;
            }

            // The zone list option is read once for the whole sheet. It is a separate setting from
            // the ListOptionComponents used by ExportSystem.
            Settings.SettingsNames.ListOptions loMethod = SharedData.myXS.SettingVM.SettingMgr.Names.ListOptionZones;

            ZoneManager.ZoneManagerVM zmVM = new ZoneManager.ZoneManagerVM(RevDoc.Document, null);

            int saveCount = 0;
            // Zone rows are built only from zone data and the document's space elements; no model
            // parameters are read, so nothing is added to a parameter list.
            foreach (ZoneManager.ZoneData zd in zmVM.Zones) {
                switch (loMethod) {
                    // Delimited list gives one row per zone with every space name joined by
                    // commas; a zone with spaces 101 and 102 gets "101,102".
                    case Settings.SettingsNames.ListOptions.AsDelimitedList:
                        SetCellValue(fw, Sht, "Name", currRow, zd.Name, ref errorCols);
                        SetCellValue(fw, Sht, "CreatedBy", currRow, zd.CreatedBy, ref errorCols);
                        SetCellValue(fw, Sht, "CreatedOn", currRow, zd.CreatedOn, ref errorCols);
                        SetCellValue(fw, Sht, "Category", currRow, zd.Category, ref errorCols);

                        SetCellValue(fw, Sht, "SpaceNames", currRow, GetDelimitedSpaceString(zd), ref errorCols);

                        SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                        SetCellValue(fw, Sht, "ExtObject", currRow, typeof(ZoneManager.ZoneData).ToString(), ref errorCols);
                        SetCellValue(fw, Sht, "ExtIdentifier", currRow, zd.ID.ToString(), ref errorCols);

                        SetCellValue(fw, Sht, "Description", currRow, zd.Description, ref errorCols);

                        currRow++;
                        saveCount++;
                        break;
                    // Unique lines give one row per space with the zone's data repeated, so a zone
                    // without spaces writes no row.
                    case Settings.SettingsNames.ListOptions.AsUniqueLines:
                        foreach (ZoneManager.SpaceData sd in zd.Spaces) {
                            SetCellValue(fw, Sht, "Name", currRow, zd.Name, ref errorCols);
                            SetCellValue(fw, Sht, "CreatedBy", currRow, zd.CreatedBy, ref errorCols);
                            SetCellValue(fw, Sht, "CreatedOn", currRow, zd.CreatedOn, ref errorCols);
                            SetCellValue(fw, Sht, "Category", currRow, zd.Category, ref errorCols);

                            SetCellValue(fw, Sht, "SpaceNames", currRow, GetExportFromSpaceData(sd), ref errorCols);

                            SetCellValue(fw, Sht, "ExtSystem", currRow, RevitInfo, ref errorCols);
                            SetCellValue(fw, Sht, "ExtObject", currRow, typeof(ZoneManager.ZoneData).ToString(), ref errorCols);
                            SetCellValue(fw, Sht, "ExtIdentifier", currRow, zd.ID.ToString(), ref errorCols);

                            SetCellValue(fw, Sht, "Description", currRow, zd.Description, ref errorCols);

                            currRow++;
                            saveCount++;
                        }
                        break;
                }
                // Uses >= rather than == because a zone in unique-lines mode can add several rows
                // at once, so saveCount can pass SaveQuantity without ever equalling it. For
                // example, 98 rows plus a zone of five spaces gives 103, which still triggers the
                // save.
                if(saveCount >= SaveQuantity) { saveCount = 0; fw.SaveSheet(Sht); }
            }
            fw.SaveSheet(Sht);

            #region Error Checking
            // Zones write only fixed values, so only missing columns are reported.
            if (errorCols.Count > 0) {
                string message = string.Empty;
                if (errorCols.Count > 0) {
                    message = "The following columns were not found: ";
                    foreach (string s in errorCols) {
                        message += s + ", ";
                    }

                    message = message.Substring(0, message.Length - 2);
                }
                return new Exception(message);
            }
            #endregion

            return null;
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Writes one cell by column header name rather than by column letter, so columns are found
        /// wherever the template places them. An empty value becomes "n/a". Otherwise one leading
        /// and one trailing underscore are removed, so "_Level 1_" becomes "Level 1" and "__"
        /// becomes an empty string. A header missing from the cache adds its name once to
        /// errorColumns and writes nothing.
        /// </summary>
        private void SetCellValue(xlConnector.FileWrapper fw, string Sht, string colHeader, uint row, string cellValue, ref List<string> errorColumns) {
            string cellRef = fw.GetCellReferenceFromHeaderCache(Sht, colHeader);
            if (!string.IsNullOrEmpty(cellRef)) {
                if (string.IsNullOrEmpty(cellValue)) {
                    fw.SetCellValue(Sht, cellRef, row, "n/a", false, false, false);
                } else {
                    #region Trim leading and trailing underscores
                    if (cellValue.StartsWith("_")) {
                        cellValue = cellValue.Substring(1, cellValue.Length - 1);
                    }
                    if (cellValue.EndsWith("_")) {
                        cellValue = cellValue.Substring(0, cellValue.Length - 1);
                    }
                    #endregion
                    fw.SetCellValue(Sht, cellRef, row, cellValue, false, false, false);
                }

                // Copy the style from row 2 down
                if (row != 2) {
                    // Every row after 2 copies the style of the same column in row 2, so the
                    // template's first data row sets the formatting for all written rows.
                    fw.CopyCellStyle(Sht, cellRef, 2, cellRef, row);
                }

            } else {
                if (!errorColumns.Contains(colHeader)) {
                    errorColumns.Add(colHeader);
                }
            }
        }

        /// <summary>
        /// Looks the parameter up by name on the element. A missing parameter adds its name once to
        /// errorParams and leaves the cell unwritten, so the cell gets neither a value nor "n/a".
        /// </summary>
        private void SetCellValueParam(xlConnector.FileWrapper fw, string Sht, string colHeader, uint row, Element e, string paramName, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool OverrideZero = true, bool OverrideNegative = false) {
            Parameter p = e.LookupParameter(paramName);
            if (p != null) {
                SetCellValueParam(fw, Sht, colHeader, row, p, ref errorParams, ref errorColumns, defaultOverride, OverrideZero, OverrideNegative);
            } else {
                // Could not find the parameter by its name, log and move on
                if (!errorParams.Contains(paramName)) {
                    errorParams.Add(paramName);
                }
            }
        }

        /// <summary>
        /// Same as the by-name overload but for a built-in parameter; a missing one is recorded
        /// under its enum name.
        /// </summary>
        private void SetCellValueParam(xlConnector.FileWrapper fw, string Sht, string colHeader, uint row, Element e, BuiltInParameter bip, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool OverrideZero = true, bool OverrideNegative = false) {
            Parameter p = e.get_Parameter(bip);
            if (p != null) {
                SetCellValueParam(fw, Sht, colHeader, row, p, ref errorParams, ref errorColumns, defaultOverride, OverrideZero, OverrideNegative);
            } else {
                // Could not find the parameter by its name, log and move on
                if (!errorParams.Contains(bip.ToString())) {
                    errorParams.Add(bip.ToString());
                }
            }
        }

        /// <summary>
        /// Gets the display text from SharedData.GetParamValue, passing OverrideZero,
        /// OverrideNegative and defaultOverride through, then applies defaultOverride itself as
        /// well. With "Floor" as the default, a result of "" or "0" is written as "Floor". With an
        /// empty defaultOverride the result passes through unchanged, and SetCellValue turns an
        /// empty result into "n/a".
        /// </summary>
        private void SetCellValueParam(xlConnector.FileWrapper fw, string Sht, string colHeader, uint row, Parameter p, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool OverrideZero = true, bool OverrideNegative = false) {
            string cellValue = SharedData.GetParamValue(p, RevDoc, OverrideZero, OverrideNegative, defaultOverride, ref errorParams);
            if (!string.IsNullOrEmpty(defaultOverride)) {
                if (string.IsNullOrEmpty(cellValue) || cellValue == "0") {
                    cellValue = defaultOverride;
                }
            }

            SetCellValue(fw, Sht, colHeader, row, cellValue, ref errorColumns);
        }

        /// <summary>
        /// Writes one Attribute-sheet row for each exportable parameter name set up for the
        /// element's category and parameter kind, if the element has that parameter. attCurrentRow
        /// advances once per row. Names the element lacks are skipped without being added to
        /// errorParams. SheetName holds refSheet and RowName the owner's exported name, so each
        /// attribute row points back to its owner's row.
        /// </summary>
        private void SetAttributes(xlConnector.FileWrapper fw, Element e, string refSheet, Settings.ParamList.ParameterTypes pType, ref List<string> errorParams, ref List<string> errorColumns) {
            // Built-in category ids are the integer values of BuiltInCategory members, so parsing
            // the id's text gives the matching enum member. e.Category has to be non-null here.
            BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), e.Category.Id.IntegerValue.ToString());
            // A null list means nothing is set up for this category and kind, and no rows are
            // written.
            List<String> attribList = SharedData.myXS.SettingVM.SettingMgr.Attributes.GetExportableParams(bic, pType);
            if (attribList != null) {
                foreach (String s in attribList) {
                    // The first parameter whose definition name matches is used. If two parameters
                    // share a name, only the one listed first by GetOrderedParameters is exported.
                    IList<Parameter> parlist = e.GetOrderedParameters();
                    Parameter p = parlist.Where(x => x.Definition.Name == s).FirstOrDefault();
                    if (p != null) {
                        SetCellValue(fw, "Attribute", "Name", attCurrentRow, p.Definition.Name, ref errorColumns);
                        // Use parameter list depending on type
                        if (pType == Settings.ParamList.ParameterTypes.Instance) {
                            SetCellValueParam(fw, "Attribute", "CreatedBy", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns, "", true, false);
                        } else {
                            SetCellValueParam(fw, "Attribute", "CreatedBy", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedBy"), ref errorParams, ref errorColumns, "", true, false);
                        }
                        if (pType == Settings.ParamList.ParameterTypes.Instance) {
                            SetCellValueParam(fw, "Attribute", "CreatedOn", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns, "", true, false);
                        } else {
                            SetCellValueParam(fw, "Attribute", "CreatedOn", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Type.CreatedOn"), ref errorParams, ref errorColumns, "", true, false);
                        }
                        // Category is always the fixed text "Approved" for attribute rows.
                        SetCellValue(fw, "Attribute", "Category", attCurrentRow, "Approved", ref errorColumns);
                        SetCellValue(fw, "Attribute", "SheetName", attCurrentRow, refSheet, ref errorColumns);

                        // The checks run in this order, so an element that matches none of the
                        // earlier classes, such as a family instance, falls through to the
                        // component name mapping.
                        if (e is ProjectInfo) {
                            SetCellValueParam(fw, "Attribute", "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Facility.Name"), ref errorParams, ref errorColumns, "", true, false);
                        } else if (e is Level) {
                            SetCellValueParam(fw, "Attribute", "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Floor.Name"), ref errorParams, ref errorColumns, "", true, false);
                        } else if (e is Autodesk.Revit.DB.Architecture.Room || e is Autodesk.Revit.DB.Mechanical.Space) {
                            SetCellValueParam(fw, "Attribute", "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Space.Name"), ref errorParams, ref errorColumns, "", true, false);
                        } else if (e is MEPSystem) {
                            SetCellValueParam(fw, "Attribute", "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.System.Name"), ref errorParams, ref errorColumns, "", true, false);
                        } else if (e is ElementType) {
                            SetCellValueParam(fw, "Attribute", "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Type.Name"), ref errorParams, ref errorColumns, "", true, false);
                        } else {
                            SetCellValueParam(fw, "Attribute", "RowName", attCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.Component.Name"), ref errorParams, ref errorColumns, "", true, false);
                        }

                        // The value goes through the same GetParamValue formatting as the main
                        // sheets. Description and AllowedValues are written empty, which
                        // SetCellValue turns into "n/a".
                        SetCellValueParam(fw, "Attribute", "Value", attCurrentRow, p, ref errorParams, ref errorColumns, "", true, false);
                        SetCellValue(fw, "Attribute", "Unit", attCurrentRow, GetUnitString(p), ref errorColumns);
                        SetCellValue(fw, "Attribute", "ExtSystem", attCurrentRow, RevitInfo, ref errorColumns);
                        SetCellValue(fw, "Attribute", "ExtObject", attCurrentRow, typeof(Parameter).ToString(), ref errorColumns);
                        SetCellValue(fw, "Attribute", "ExtIdentifier", attCurrentRow, p.Id.IntegerValue.ToString(), ref errorColumns);
                        SetCellValue(fw, "Attribute", "Description", attCurrentRow, string.Empty, ref errorColumns);
                        SetCellValue(fw, "Attribute", "AllowedValues", attCurrentRow, string.Empty, ref errorColumns);

                        attCurrentRow++;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the geometry for one element and hands it to ExportPoint as a single point, the
        /// two ends of a curve, or the two corners of a box, one Coordinate row each. The form
        /// depends on the element class and on the FloorsByBoundingBox, RoomsByBoundingBox,
        /// SpacesByBoundingBox and FamilyByBoundingBox settings. When nothing is found a row with
        /// blank coordinates is still written, except for a family element in box mode with no
        /// bounding box, which gets no row.
        /// </summary>
        private void SetCoordinates(xlConnector.FileWrapper fw, Element e, string refSheet, ref List<string> errorParams, ref List<string> errorColumns) {
            SettingsCoords sc = SharedData.myXS.SettingVM.SettingMgr.Coords;

            BoundingBoxXYZ bb = null;
            XYZ pPt = null;
            XYZ pLine2 = null;
            double? rotClock = null;
            string eName = SharedData.GetExportName(e);

            // A level has no extent of its own, so its box is the union of the bounding boxes of
            // all non-type elements on it. Boxes (0,0,0)-(10,5,3) and (-2,1,0)-(4,8,6) give
            // (-2,0,0)-(10,8,6).
            if (e is Level) {
                Level l = (Level)e;
                // Get bounding box of ALL elements on the level
                Autodesk.Revit.DB.FilteredElementCollector fec = new Autodesk.Revit.DB.FilteredElementCollector(RevDoc.Document);
                Autodesk.Revit.DB.ElementLevelFilter lvFilter = new ElementLevelFilter(l.Id);
                double? minX = null;
                double? minY = null;
                double? minZ = null;
                double? maxX = null;
                double? maxY = null;
                double? maxZ = null;
                foreach (Element fi in fec.WhereElementIsNotElementType().WherePasses(lvFilter)) {
                    try {
                        // get_BoundingBox can return null for an element without geometry. Reading
                        // Min then throws, and the catch skips that element.
                        BoundingBoxXYZ bbFI = fi.get_BoundingBox(null);

                        if (minX == null || bbFI.Min.X < (double)minX) {
                            minX = bbFI.Min.X;
                        }
                        if (minY == null || bbFI.Min.Y < (double)minY) {
                            minY = bbFI.Min.Y;
                        }
                        if (minZ == null || bbFI.Min.Z < (double)minZ) {
                            minZ = bbFI.Min.Z;
                        }

                        if (maxX == null || bbFI.Max.X > (double)maxX) {
                            maxX = bbFI.Max.X;
                        }
                        if (maxY == null || bbFI.Max.Y > (double)maxY) {
                            maxY = bbFI.Max.Y;
                        }
                        if (maxZ == null || bbFI.Max.Z > (double)maxZ) {
                            maxZ = bbFI.Max.Z;
                        }
                    }
                    catch {
                        // Can't get the bounding box for this element, skip it
                    }
                }

                BoundingBoxXYZ bbox = new BoundingBoxXYZ();
                bbox.Min = new XYZ(Convert.ToDouble(minX), Convert.ToDouble(minY), Convert.ToDouble(minZ));
                bbox.Max = new XYZ(Convert.ToDouble(maxX), Convert.ToDouble(maxY), Convert.ToDouble(maxZ));
                // Without box mode the floor becomes one point at the box's XY centre, with Z
                // taken from the level's elevation.
                if (sc.FloorsByBoundingBox) {
                    bb = bbox;
                } else {
                    // If using the level elevation we want the 2nd boxed argument to equal the elevation
                    pPt = GetBoundingBoxCenter(bbox, l.Elevation);
                }
            } else if (e is Autodesk.Revit.DB.Architecture.Room) {
                // Handle room/space boxes differenty when they're unplaced, with no area, or we don't want to show the bounding box
                Autodesk.Revit.DB.Architecture.Room r = (Autodesk.Revit.DB.Architecture.Room)e;
                if (sc.RoomsByBoundingBox) {
                    // An unplaced or zero-area room gives two box rows with null points.
                    // ExportPoint writes those as empty coordinates, which SetCellValue turns into
                    // "n/a".
                    if (r.LevelId == ElementId.InvalidElementId || r.Area == 0) {
                        // Revit will automatically default to using (0,0,0) for unplaced elements, however
                        // the standard method of doing room boxes requires some checking for null - so
                        // just call this manually.
                        ExportPoint(fw, e, eName, null, eName + "_LowerLeft", "Box-lowerleft", null, refSheet, ref errorParams, ref errorColumns);
                        ExportPoint(fw, e, eName, null, eName + "_UpperRightLeft", "Box-upperright", null, refSheet, ref errorParams, ref errorColumns);
                    } else {
                        // The closed shell's bounding box gives the lower and upper corners of the
                        // room's volume.
                        bb = r.ClosedShell.GetBoundingBox();
                    }
                } else {
                    // Point mode uses the room's location point; a room without one still gets a
                    // Point row with blank coordinates.
                    LocationPoint lp = e.Location as LocationPoint;
                    if (lp != null) {
                        pPt = lp.Point;
                    } else {
                        ExportPoint(fw, e, eName, null, eName + "_Location", "Point", null, refSheet, ref errorParams, ref errorColumns);
                    }
                }
            } else if (e is Autodesk.Revit.DB.Mechanical.Space) {
                // Handle room/space boxes differenty when they're unplaced, with no area, or we don't want to show the bounding box
                Autodesk.Revit.DB.Mechanical.Space r = (Autodesk.Revit.DB.Mechanical.Space)e;
                // Spaces follow the same rules as rooms, driven by SpacesByBoundingBox instead of
                // RoomsByBoundingBox.
                if (sc.SpacesByBoundingBox) {
                    if (r.LevelId == ElementId.InvalidElementId || r.Area == 0) {
                        // Revit will automatically default to using (0,0,0) for unplaced elements, however
                        // the standard method of doing room boxes requires some checking for null - so
                        // just call this manually.
                        ExportPoint(fw, e, eName, null, eName + "_LowerLeft", "Box-lowerleft", null, refSheet, ref errorParams, ref errorColumns);
                        ExportPoint(fw, e, eName, null, eName + "_UpperRightLeft", "Box-upperright", null, refSheet, ref errorParams, ref errorColumns);
                    } else {
                        bb = r.ClosedShell.GetBoundingBox();
                    }
                } else {
                    LocationPoint lp = e.Location as LocationPoint;
                    if (lp != null) {
                        pPt = lp.Point;
                    } else {
                        ExportPoint(fw, e, eName, null, eName + "_Location", "Point", null, refSheet, ref errorParams, ref errorColumns);
                    }
                }
            } else {
                // Other elements in box mode use their model bounding box. When that is null,
                // nothing below is written for the element.
                if (sc.FamilyByBoundingBox) {
                    bb = e.get_BoundingBox(null);
                } else {
                    // Point-located elements give their point and rotation. Reading Rotation is
                    // wrapped so that a failure leaves rotClock null, which ExportPoint writes as
                    // "0".
                    if (e.Location is Autodesk.Revit.DB.LocationPoint) {
                        LocationPoint lp = (LocationPoint)e.Location;
                        pPt = lp.Point;
                        try {
                            rotClock = lp.Rotation;
                        }
                        catch {
                        }
                    } else if (e.Location is Autodesk.Revit.DB.LocationCurve) {
                        LocationCurve lc = e.Location as LocationCurve;

                        // Curve-located elements give both end points, written below as
                        // Line-end-one and Line-end-two rows with no rotation.
                        pPt = lc.Curve.GetEndPoint(0);
                        pLine2 = lc.Curve.GetEndPoint(1);
                    } else {
                        // Elements with neither a point nor a curve location fall back to their
                        // bounding box. With a box, both pPt and bb are set, so the centre point
                        // and both box corners are written: three rows in all.
                        bb = e.get_BoundingBox(null);
                        if (bb == null) {
                            ExportPoint(fw, e, eName, null, eName + "_Location", "Point", rotClock, refSheet, ref errorParams, ref errorColumns);
                        } else {
                            pPt = GetBoundingBoxCenter(bb);
                        }
                    }
                }
            }

            // A point alone becomes one Point row that carries the rotation; a point with a second
            // end becomes the first line end, without rotation.
            if (pPt != null) {
                if (pLine2 == null) {
                    ExportPoint(fw, e, eName, pPt, eName + "_Location", "Point", rotClock, refSheet, ref errorParams, ref errorColumns);
                } else {
                    ExportPoint(fw, e, eName, pPt, eName + "_EndOne", "Line-end-one", null, refSheet, ref errorParams, ref errorColumns);
                }
            }
            // The line's second end gets a row of its own.
            if (pLine2 != null) {
                ExportPoint(fw, e, eName, pLine2, eName + "_EndTwo", "Line-end-two", null, refSheet, ref errorParams, ref errorColumns);
            }
            // Box corners are written as two rows, lower-left from Min and upper-right from Max.
            if (bb != null) {
                ExportPoint(fw, e, eName, bb.Min, eName + "_LowerLeft", "Box-lowerleft", null, refSheet, ref errorParams, ref errorColumns);
                ExportPoint(fw, e, eName, bb.Max, eName + "_UpperRightLeft", "Box-upperright", null, refSheet, ref errorParams, ref errorColumns);
            }
        }

        /// <summary>
        /// Writes one Coordinate row at coordCurrentRow and then advances the counter. CreatedBy
        /// and CreatedOn fall back to "n/a" when the parameter value is empty or "0". RowName holds
        /// the owner's exported name and SheetName the owner's sheet, which links the point back to
        /// its element's row.
        /// </summary>
        private void ExportPoint(xlConnector.FileWrapper fw, Element e, string elemName, XYZ expPoint, string ptName, string category, double? rotation, string refSheet, ref List<string> errorParams, ref List<string> errorColumns) {
            SetCellValue(fw, "Coordinate", "Name", coordCurrentRow, ptName, ref errorColumns);
            SetCellValueParam(fw, "Coordinate", "CreatedBy", coordCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedBy"), ref errorParams, ref errorColumns, "n/a", true, false);
            SetCellValueParam(fw, "Coordinate", "CreatedOn", coordCurrentRow, e, SharedData.ParamMap.GetParamName("COBie.CreatedOn"), ref errorParams, ref errorColumns, "n/a", true, false);
            SetCellValue(fw, "Coordinate", "Category", coordCurrentRow, category, ref errorColumns);
            SetCellValue(fw, "Coordinate", "SheetName", coordCurrentRow, refSheet, ref errorColumns);
            SetCellValue(fw, "Coordinate", "RowName", coordCurrentRow, elemName, ref errorColumns);

            // A null point writes empty X, Y and Z cells, which SetCellValue turns into "n/a".
            if (expPoint == null) {
                SetCellValue(fw, "Coordinate", "CoordinateXAxis", coordCurrentRow, string.Empty, ref errorColumns);
                SetCellValue(fw, "Coordinate", "CoordinateYAxis", coordCurrentRow, string.Empty, ref errorColumns);
                SetCellValue(fw, "Coordinate", "CoordinateZAxis", coordCurrentRow, string.Empty, ref errorColumns);
            } else {
                // Each coordinate is rounded to five decimals in Revit's internal units before
                // GetConvertedUnit converts it to the linear unit, so 1.234567 becomes 1.23457
                // first.
                SetCellValue(fw, "Coordinate", "CoordinateXAxis", coordCurrentRow, SharedData.GetConvertedUnit(SharedData.UnitTypes.Linear, Math.Round(expPoint.X, 5), RevDoc.Document).ToString(), ref errorColumns);
                SetCellValue(fw, "Coordinate", "CoordinateYAxis", coordCurrentRow, SharedData.GetConvertedUnit(SharedData.UnitTypes.Linear, Math.Round(expPoint.Y, 5), RevDoc.Document).ToString(), ref errorColumns);
                SetCellValue(fw, "Coordinate", "CoordinateZAxis", coordCurrentRow, SharedData.GetConvertedUnit(SharedData.UnitTypes.Linear, Math.Round(expPoint.Z, 5), RevDoc.Document).ToString(), ref errorColumns);
            }

            SetCellValue(fw, "Coordinate", "ExtSystem", coordCurrentRow, RevitInfo, ref errorColumns);
            SetCellValue(fw, "Coordinate", "ExtObject", coordCurrentRow, typeof(XYZ).ToString(), ref errorColumns);
            // ExtObject and ExtIdentifier both hold the XYZ class name, "Autodesk.Revit.DB.XYZ".
            SetCellValue(fw, "Coordinate", "ExtIdentifier", coordCurrentRow, typeof(XYZ).ToString(), ref errorColumns);
            // A null rotation is written as "0". Otherwise the value is rounded to five decimals
            // as Revit reports it, with no unit conversion.
            if (rotation == null) {
                SetCellValue(fw, "Coordinate", "ClockwiseRotation", coordCurrentRow, "0", ref errorColumns);
            } else {
                SetCellValue(fw, "Coordinate", "ClockwiseRotation", coordCurrentRow, Math.Round(Convert.ToDouble(rotation), 5).ToString(), ref errorColumns);
            }

            SetCellValue(fw, "Coordinate", "ElevationalRotation", coordCurrentRow, "0", ref errorColumns); // No way to get elevational rotation in Revit
            SetCellValue(fw, "Coordinate", "YawRotation", coordCurrentRow, "0", ref errorColumns); // No way to get yaw rotation in Revit

            // Advanced once per row, after all cells are written, so every cell of this point
            // lands on the same row.
            coordCurrentRow++;
        }

        /// <summary>
        /// Gives the label for an attribute's Unit column. For area, volume, length and currency
        /// the unit chosen in the settings is used, with Default falling back to Revit's type
        /// catalog string for that unit type. Area writes the enum name as it is, while the other
        /// three pass it through ExpandByCapitals.
        /// </summary>
        private string GetUnitString(Parameter p) {
            switch (p.Definition.UnitType) {
                case UnitType.UT_Area:
                    SettingsUnits.AreaUnit au = SharedData.myXS.SettingVM.SettingMgr.Units.Area;
                    if (au == SettingsUnits.AreaUnit.Default) {
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Area);
                    } else {
                        return SharedData.myXS.SettingVM.SettingMgr.Units.Area.ToString();
                    }
                case UnitType.UT_Volume:
                    SettingsUnits.VolumeUnit vo = SharedData.myXS.SettingVM.SettingMgr.Units.Volume;
                    if (vo == SettingsUnits.VolumeUnit.Default) {
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Volume);
                    } else {
                        return SharedData.ExpandByCapitals(SharedData.myXS.SettingVM.SettingMgr.Units.Volume.ToString());
                    }
                case UnitType.UT_Length:
                    SettingsUnits.LinearUnit lu = SharedData.myXS.SettingVM.SettingMgr.Units.Linear;
                    if (lu == SettingsUnits.LinearUnit.Default) {
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Length);
                    } else {
                        return SharedData.ExpandByCapitals(SharedData.myXS.SettingVM.SettingMgr.Units.Linear.ToString());
                    }
                case UnitType.UT_Currency:
                    SettingsUnits.CurrencyUnit cu = SharedData.myXS.SettingVM.SettingMgr.Units.Currency;
                    if (cu == SettingsUnits.CurrencyUnit.Default) {
                        return UnitUtils.GetTypeCatalogString(UnitType.UT_Currency);
                    } else {
                        return SharedData.ExpandByCapitals(SharedData.myXS.SettingVM.SettingMgr.Units.Currency.ToString());
                    }
                // Any other unit type uses Revit's catalog string. If Revit throws, an empty
                // string is returned, which SetCellValue writes as "n/a".
                default:
                    string unitstring;
                    try {
                        unitstring = UnitUtils.GetTypeCatalogString(p.Definition.UnitType);
                    }
                    catch {
                        unitstring = string.Empty;
                    }
                    return unitstring;
            }
        }

        private string GetSpaceNameWithOverride(FamilyInstance fi) {
            string spaceName = CheckOverrideParameter(SharedData.ParamMap.GetParamName("COBie.Component.Space"), fi, string.Empty);
            if (!string.IsNullOrEmpty(spaceName)) {
                return spaceName;
            }
            return SharedData.GetSpaceName(fi);
        }

        private string CheckOverrideParameter(string OverrideParamName, Element e, string DefaultValue) {
            Parameter p = e.LookupParameter(OverrideParamName);
            if (p != null) {
                switch (p.StorageType) {
                    case StorageType.Integer:
                        int iVal = p.AsInteger();
                        if (iVal != 0) {
                            return iVal.ToString();
                        }
                        break;
                    case StorageType.String:
                        if (!string.IsNullOrEmpty(p.AsString())) {
                            return p.AsString();
                        }
                        break;
                    case StorageType.Double:
                        double dVal = p.AsDouble();
                        if (dVal != 0) {
                            return dVal.ToString();
                        }
                        break;
                }
            }
            return DefaultValue;
        }

        private string CheckOverrideParameter(string OverrideParamName, Element e, BuiltInParameter DefaultParameter) {
            string strValue = CheckOverrideParameter(OverrideParamName, e, string.Empty);
            if (!string.IsNullOrEmpty(strValue)) {
                return strValue;
            }
            Parameter p = e.get_Parameter(DefaultParameter);
            if (p != null) {
                switch (p.StorageType) {
                    case StorageType.Double:
                        return p.AsDouble().ToString();
                    case StorageType.String:
                        return p.AsString();
                    default:
                        return "<Error -  Unsupported parameter type>";
                }
            } else {
                // Can't find the default either
                return "<Error - Both default and override parameter were not found or not valid>";
            }
        }

        private string CheckOverrideParameterDouble(string OverrideParamName, Element e, double DefaultValue, SharedData.UnitTypes unitType, bool UseNAIfNegative) {
            Parameter p = e.LookupParameter(OverrideParamName);
            if (p != null && p.StorageType == StorageType.Double && p.AsDouble() != 0) {
                if (UseNAIfNegative && p.AsDouble() < 0) {
                    return "n/a";
                }
                return SharedData.GetConvertedUnit(unitType, p.AsDouble(), RevDoc.Document).ToString();
            } else {
                return DefaultValue.ToString();
            }
        }

        /// <summary>
        /// Joins the export names of a zone's spaces with commas and cuts the final comma. Spaces
        /// "101" and "102" give "101,102", and a zone with no spaces gives an empty string. A space
        /// no longer in the document adds an empty entry, so "101,,102" can occur.
        /// </summary>
        public string GetDelimitedSpaceString(ZoneManager.ZoneData zd) {
            string output = string.Empty;
            foreach (ZoneManager.SpaceData s in zd.Spaces) {
                output += GetExportFromSpaceData(s) + ",";
            }
            if (output.Length > 0) {
                return output.Substring(0, output.Length - 1);
            }
            return output;
        }

        /// <summary>
        /// Reads the mapped space name parameter from the document element with the stored ID. An
        /// ID with no element gives an empty string.
        /// </summary>
        public string GetExportFromSpaceData(ZoneManager.SpaceData sd) {
            Element e = RevDoc.Document.GetElement(sd.ID);
            if (e != null) {
                // No way to check the name delimiter option as this should be a space/room, the only revit element it can be
                return e.LookupParameter(SharedData.ParamMap.GetParamName("COBie.Space.Name")).AsString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Takes the midpoint of the box on each axis as max minus half the extent: Min X 2 and Max
        /// X 10 give 10 - 4 = 6. A zOverride replaces the computed Z, which the level branch of
        /// SetCoordinates uses to place a floor at its elevation.
        /// </summary>
        public XYZ GetBoundingBoxCenter(BoundingBoxXYZ box, double? zOverride = null) {
            // Calculate the center of the box:
            // 1. Get max and subtract from it the distance between max & min box points (big-small) and divided by 2
            double bbX = box.Max.X - ((box.Max.X - box.Min.X) / 2.0);
            double bbY = box.Max.Y - ((box.Max.Y - box.Min.Y) / 2.0);
            double bbZ = box.Max.Z - ((box.Max.Z - box.Min.Z) / 2.0);
            if (zOverride != null) {
                bbZ = Convert.ToDouble(zOverride);
            }
            return new XYZ(bbX, bbY, bbZ);
        }
        #endregion
    }
}
