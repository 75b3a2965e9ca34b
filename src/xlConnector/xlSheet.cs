using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace xlConnector
{
    /// <summary>
    /// One worksheet. Rows are 1-based, columns are letters ("A", "AB"), and values are read and
    /// written as text.
    /// </summary>
    public class xlSheet
    {
        WorksheetPart _part;
        SharedStringTablePart _strings;

        public string SheetName { get; private set; }

        SheetData Data { get { return _part.Worksheet.GetFirstChild<SheetData>(); } }

        public xlSheet(string name, WorksheetPart part, SharedStringTablePart strings)
        {
            SheetName = name;
            _part = part;
            _strings = strings;
        }

        /// <summary>
        /// Row of the last non-empty cell in the column, so 1 when the sheet holds only its
        /// headers, and 0 when the column is empty.
        /// </summary>
        public uint GetLastUsedCell(string column)
        {
            uint last = 0;
            foreach (Row r in Data.Elements<Row>())
            {
                Cell c = FindCell(r, column);
                if (c != null && !string.IsNullOrEmpty(GetText(c)))
                    last = r.RowIndex.Value;
            }
            return last;
        }

        /// <summary>
        /// Column letters of the cell in the row whose text is exactly the given text, or null when
        /// no cell holds it.
        /// </summary>
        public string GetCellReferenceFromValue(uint row, string text)
        {
            Row r = Data.Elements<Row>().FirstOrDefault(x => x.RowIndex.Value == row);
            if (r == null) return null;
            Cell c = r.Elements<Cell>().FirstOrDefault(x => GetText(x) == text);
            return c == null ? null : ColumnOf(c.CellReference.Value);
        }

        /// <summary>
        /// Header text to column letters for every filled cell of row 1.
        /// </summary>
        internal Dictionary<string, string> GetHeaders()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            Row r = Data.Elements<Row>().FirstOrDefault(x => x.RowIndex.Value == 1);
            if (r != null)
                foreach (Cell c in r.Elements<Cell>())
                {
                    string text = GetText(c);
                    if (!string.IsNullOrEmpty(text) && !headers.ContainsKey(text))
                        headers.Add(text, ColumnOf(c.CellReference.Value));
                }
            return headers;
        }

        /// <summary>
        /// Writes the value into the cell, creating the row and cell in order when they are missing
        /// and overwriting what the cell held. Text is written as an inline string; isNumber writes
        /// a number and isFormula a formula instead. saveNow saves the sheet afterwards.
        /// </summary>
        public void SetCellValue(string column, uint row, string value, bool isNumber, bool isFormula, bool saveNow)
        {
            Cell c = GetOrCreateCell(column, row);
            c.RemoveAllChildren();
            if (isFormula)
            {
                c.DataType = null;
                c.CellFormula = new CellFormula(value);
            }
            else if (isNumber)
            {
                c.DataType = CellValues.Number;
                c.CellValue = new CellValue(value);
            }
            else
            {
                c.DataType = CellValues.InlineString;
                c.InlineString = new InlineString(new Text(value ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
            }
            if (saveNow) Save();
        }

        /// <summary>
        /// Gives the destination cell the style of the source cell. Nothing happens when the source
        /// cell does not exist.
        /// </summary>
        public void CopyCellStyle(string srcColumn, uint srcRow, string dstColumn, uint dstRow)
        {
            Row r = Data.Elements<Row>().FirstOrDefault(x => x.RowIndex.Value == srcRow);
            Cell src = r == null ? null : FindCell(r, srcColumn);
            if (src == null) return;
            Cell dst = GetOrCreateCell(dstColumn, dstRow);
            dst.StyleIndex = src.StyleIndex == null ? null : new UInt32Value(src.StyleIndex.Value);
        }

        public void Save()
        {
            _part.Worksheet.Save();
        }

        Cell GetOrCreateCell(string column, uint row)
        {
            SheetData data = Data;
            // Exports write row after row, so the last row is tried before searching the sheet.
            Row r = data.LastChild as Row;
            if (r != null && r.RowIndex.Value > row)
                r = data.Elements<Row>().First(x => x.RowIndex.Value >= row);
            if (r == null || r.RowIndex.Value != row)
            {
                Row newRow = new Row() { RowIndex = row };
                if (r == null || r.RowIndex.Value < row) data.Append(newRow); else data.InsertBefore(newRow, r);
                r = newRow;
            }

            Cell c = FindCell(r, column);
            if (c != null) return c;
            c = new Cell() { CellReference = column + row };
            Cell next = r.Elements<Cell>().FirstOrDefault(x => CompareColumns(ColumnOf(x.CellReference.Value), column) > 0);
            if (next == null) r.Append(c); else r.InsertBefore(c, next);
            return c;
        }

        static Cell FindCell(Row r, string column)
        {
            return r.Elements<Cell>().FirstOrDefault(x => x.CellReference != null && ColumnOf(x.CellReference.Value) == column);
        }

        string GetText(Cell c)
        {
            if (c.DataType != null && c.DataType.Value == CellValues.InlineString)
                return c.InlineString == null ? null : c.InlineString.InnerText;
            if (c.CellValue == null) return null;
            if (c.DataType != null && c.DataType.Value == CellValues.SharedString && _strings != null)
                return _strings.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(c.CellValue.Text)).InnerText;
            return c.CellValue.Text;
        }

        static string ColumnOf(string cellRef)
        {
            return new string(cellRef.TakeWhile(char.IsLetter).ToArray());
        }

        /// <summary>"B" comes before "AA": shorter column names come first.</summary>
        static int CompareColumns(string a, string b)
        {
            return a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
        }
    }
}
