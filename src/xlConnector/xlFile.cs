using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace xlConnector
{
    /// <summary>
    /// An existing workbook opened for reading and writing, with one xlSheet per worksheet.
    /// </summary>
    public class xlFile
    {
        SpreadsheetDocument _doc;
        bool _editable;

        /// <summary>Null when the workbook opened.</summary>
        public xlError LoadError { get; private set; }
        public List<xlSheet> Sheets { get; private set; }

        public xlFile(string path, bool isEditable)
        {
            Sheets = new List<xlSheet>();
            _editable = isEditable;
            if (!File.Exists(path))
            {
                LoadError = new xlError(xlError.ErrorTypes.FileNotFound, "File was not found: " + path);
                return;
            }
            try
            {
                _doc = SpreadsheetDocument.Open(path, isEditable);
                WorkbookPart wbp = _doc.WorkbookPart;
                SharedStringTablePart sst = wbp.SharedStringTablePart;
                foreach (Sheet s in wbp.Workbook.Sheets.Elements<Sheet>())
                {
                    // Chart sheets have no cells and are left out.
                    WorksheetPart wsp = wbp.GetPartById(s.Id) as WorksheetPart;
                    if (wsp != null)
                        Sheets.Add(new xlSheet(s.Name, wsp, sst));
                }
            }
            catch (Exception ex)
            {
                LoadError = new xlError(xlError.ErrorTypes.FileOpen, "Failed to open workbook: " + path, ex);
                if (_doc != null) _doc.Dispose();
                _doc = null;
            }
        }

        /// <summary>
        /// Saves every sheet (when opened for editing) and releases the file.
        /// </summary>
        public void Close()
        {
            if (_doc == null) return;
            if (_editable)
                foreach (xlSheet s in Sheets)
                    s.Save();
            _doc.Dispose();
            _doc = null;
        }
    }
}
