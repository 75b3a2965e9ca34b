using System;
using System.Collections.Generic;
using System.Linq;

namespace xlConnector
{
    /// <summary>
    /// Workbook access by sheet name, made to live in another AppDomain: it derives from
    /// MarshalByRefObject, has a public parameterless constructor and passes only strings, numbers
    /// and xlError across.
    /// </summary>
    public class FileWrapper : MarshalByRefObject
    {
        xlFile _file;
        Dictionary<string, Dictionary<string, string>> _headers = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Null when the workbook opened.</summary>
        public xlError LoadError { get; private set; }

        public FileWrapper() { }

        public void Initialize(string path)
        {
            _file = new xlFile(path, true);
            LoadError = _file.LoadError;
        }

        /// <summary>
        /// Reads row 1 of every sheet once, so header lookups need not search the sheet.
        /// </summary>
        public xlError CacheAllHeaders()
        {
            try
            {
                _headers.Clear();
                foreach (xlSheet s in _file.Sheets)
                    _headers[s.SheetName] = s.GetHeaders();
                return null;
            }
            catch (Exception ex)
            {
                return new xlError(xlError.ErrorTypes.HeaderCache, "Failed to read the header rows.", ex);
            }
        }

        /// <summary>
        /// Column letters of the header, or null for an unknown sheet or header.
        /// </summary>
        public string GetCellReferenceFromHeaderCache(string sheet, string header)
        {
            Dictionary<string, string> cols;
            string col;
            if (header != null && _headers.TryGetValue(sheet, out cols) && cols.TryGetValue(header, out col))
                return col;
            return null;
        }

        public void SetCellValue(string sheet, string column, uint row, string value, bool isNumber, bool isFormula, bool saveNow)
        {
            GetSheet(sheet).SetCellValue(column, row, value, isNumber, isFormula, saveNow);
        }

        public void CopyCellStyle(string sheet, string srcColumn, uint srcRow, string dstColumn, uint dstRow)
        {
            GetSheet(sheet).CopyCellStyle(srcColumn, srcRow, dstColumn, dstRow);
        }

        /// <summary>
        /// Row of the last used cell in column A of the sheet.
        /// </summary>
        public uint GetLastUsedCell(string sheet)
        {
            return GetSheet(sheet).GetLastUsedCell("A");
        }

        public void SaveSheet(string sheet)
        {
            GetSheet(sheet).Save();
        }

        public void Close()
        {
            if (_file != null) _file.Close();
        }

        xlSheet GetSheet(string sheet)
        {
            return _file.Sheets.First(x => x.SheetName == sheet);
        }
    }
}
