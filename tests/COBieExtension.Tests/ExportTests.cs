using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.UI;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    /// <summary>
    /// Execute opens WPF windows first, so these tests call the sheet writers the way Execute does,
    /// in its order, on a copy of the real template.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Mode turns these numbers into each command's private WriteModes enum by value, so they
        /// are that enum's underlying values, not names.
        /// </summary>
        private const int Overwrite = 0, Append = 1;

        /// <summary>
        /// Project information, two levels, two rooms, a door type with two flagged doors and one
        /// unflagged, a duct system of the two flagged doors, a stored zone and three stored contacts,
        /// one of them self-created. Each element has the parameters the map names; the door type
        /// has a "Fire Rating" attribute chosen for export.
        /// </summary>
        private static UIDocument NewProject(string name)
        {
            Document doc = new Document("C:\\Projects\\" + name + ".rvt");
            doc.Application.Username = "jdoe";
            SharedData.ParamMap = new ParameterMap(doc);
            // Fill gives each listed field the value "name field"; for example, the facility's
            // Category becomes "Demo HQ Category" and the type's AssetType becomes "Door 900
            // AssetType".
            Fill(doc.ProjectInformation, "Facility", "Demo HQ", "Category", "ProjectName", "SiteName", "LinearUnits", "AreaUnits",
                "VolumeUnits", "CurrencyUnit", "AreaMeasurement", "Description", "ProjectDescription", "SiteDescription", "Phase");
            Level l1 = Fill(doc.Add(new Level { Name = "Level 1", Elevation = 0.0 }), "Floor", "L1", "Category", "Description", "Elevation", "Height");
            Level l2 = Fill(doc.Add(new Level { Name = "Level 2", Elevation = 10.0 }), "Floor", "L2", "Category", "Description", "Elevation", "Height");
            Room office = Fill(doc.Add(new Room { Name = "Office", Number = "101", LevelId = l1.Id, Area = 100.0 }), "Space", "101 Office", "Category", "Description", "RoomTag", "UsableHeight", "GrossArea", "NetArea");
            // The office is a 10 by 10 square at height 0, and the plant is a 4 by 10 rectangle at
            // height 10 on the second level.
            office.SetBoundary(new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0), new XYZ(0, 10, 0));
            Room plant = Fill(doc.Add(new Room { Name = "Plant", Number = "201", LevelId = l2.Id, Area = 40.0 }), "Space", "201 Plant", "Category", "Description", "RoomTag", "UsableHeight", "GrossArea", "NetArea");
            plant.SetBoundary(new XYZ(0, 0, 10), new XYZ(4, 0, 10), new XYZ(4, 10, 10), new XYZ(0, 10, 10));

            // CreatedBy and CreatedOn appear among the fields here because Fill gives them only to
            // instances, not to element types.
            FamilySymbol type = Fill(doc.Add(new FamilySymbol { Name = "Door 900", Category = Category.Get(doc, BuiltInCategory.OST_Doors), FamilyName = "Single Door" }),
                "Type", "Door 900", "CreatedBy", "CreatedOn", "Category", "Description", "AssetType", "Manufacturer", "ModelNumber", "ReplacementCost", "Length", "Area");
            // This parameter has no COBie name. It reaches the Attribute sheet only because it is
            // checked further down.
            type.AddParameter("Fire Rating", StorageType.String, "60 min");
            MEPSystem sys = Fill(doc.Add(new MEPSystem { Name = "SA-1" }), "System", "SA-1", "Category", "Description");
            for (int i = 1; i <= 3; i++)
            {
                FamilyInstance door = Fill(doc.Add(new FamilyInstance(type) { Name = "Door 900", LevelId = l1.Id, Room = office }), "Component", "D" + i, "Description", "Length", "Area");
                door.AddParameter(SharedData.ParamMap.GetParamName("COBie.Component.Space"), StorageType.String, "101 Office");
                // Door i spans x from i to i+1, y from 0 to 0.5 and z from 0 to 7. D2's upper
                // corner is therefore (3, 0.5, 7), which the Coordinate test checks.
                door.BoundingBox = new BoundingBoxXYZ { Min = new XYZ(i, 0, 0), Max = new XYZ(i + 1, 0.5, 7) };
                // D3 is given its COBie flag a second time, now 0, and stays out of the system.
                // The assertions expect it to be missing from Component and from ComponentNames.
                if (i == 3) door.AddParameter(SharedData.ParamMap.GetParamName("COBie"), StorageType.Integer, 0);
                else sys.Elements.Insert(door);
            }

            UIDocument uidoc = new UIDocument(doc);
            COBieXS xs = SharedData.myXS = new COBieXS(uidoc);
            ContactDialogVM contacts = new ContactDialogVM();
            // The first argument is the creator, so the first two contacts carry the user's email
            // as creator. The third uses selfCreating, and the Contact sheet is expected to show
            // that contact's own email as its creator.
            contacts.Contacts.Add(new Contact("jdoe@example.com", "jdoe@example.com", "Design Co", "555-0100", new DateTime(2026, 12, 1), "Jane", "Doe"));
            contacts.Contacts.Add(new Contact("jdoe@example.com", "ops@example.com", "Ops Co", "555-0101", new DateTime(2026, 12, 1), "Olly", "Ops"));
            contacts.Contacts.Add(new Contact(ContactDialogVM.selfCreating, "self@example.com", "Self Co", "555-0102", new DateTime(2026, 12, 1)));
            xs.XSMgr.setFieldData(SharedData.XSContactsName, contacts.GetXml().OuterXml, "Store contacts");
            ZoneManagerVM zones = new ZoneManagerVM(doc, null);
            ZoneData zone = new ZoneData("Zone A") { Category = "Occupancy", Description = "All rooms", CreatedBy = "jdoe@example.com", CreatedOn = "2026-12-01T10:00:00" };
            foreach (SpaceData sd in zones.AllSpaces) zone.Spaces.Add(sd);
            zones.Zones.Add(zone);
            // SaveTempData runs before SaveZones, which returns null when it succeeds.
            zones.SaveTempData();
            Assert.Null(xs.SaveZones(zones));

            // The exporters read the stored data back, as in a later session. Nothing is stored
            // for the settings, so they are the defaults; WizardVM.Initialize would reach them
            // through SetFromXml, which names WPF's MessageBox.
            SharedData.myXS = new COBieXS(uidoc);
            SettingManager settings = new SettingManager();
            settings.InitializeAttributes(uidoc);
            SharedData.myXS.SettingVM = new WizardVM { SettingMgr = settings };
            // Only Fire Rating is checked, under the door category's type parameters, so the
            // Attribute sheet should get exactly one row.
            settings.Attributes.catData.Single(c => c.Cat == BuiltInCategory.OST_Doors).ParamLists
                .Single(l => l.ParamType == ParamList.ParameterTypes.Type).Params.Single(p => p.ParamName == "Fire Rating").IsChecked = true;
            // With unique lines, each zone is written once per space. Zone A with two spaces gives
            // two rows.
            settings.Names.ListOptionZones = SettingsNames.ListOptions.AsUniqueLines;
            return uidoc;
        }

        /// <summary>
        /// Gives the element its COBie flag, CreatedBy, CreatedOn, Name (= name) and the other
        /// fields of its sheet ("name field").
        /// </summary>
        private static T Fill<T>(T e, string sheet, string name, params string[] fields) where T : Element
        {
            // Element types get the "COBie.Type" flag, while instances get "COBie". Only instances
            // get CreatedBy and CreatedOn.
            bool isType = e is ElementType;
            e.AddParameter(SharedData.ParamMap.GetParamName(isType ? "COBie.Type" : "COBie"), StorageType.Integer, 1);
            if (!isType)
            {
                e.AddParameter(SharedData.ParamMap.GetParamName("COBie.CreatedBy"), StorageType.String, "jdoe@example.com");
                e.AddParameter(SharedData.ParamMap.GetParamName("COBie.CreatedOn"), StorageType.String, "2026-12-01T10:00:00");
            }
            // Every key goes through the parameter map, so the element carries whatever names the
            // map gives for this project.
            e.AddParameter(SharedData.ParamMap.GetParamName("COBie." + sheet + ".Name"), StorageType.String, name);
            foreach (string f in fields)
                e.AddParameter(SharedData.ParamMap.GetParamName("COBie." + sheet + "." + f), StorageType.String, name + " " + f);
            return e;
        }

        private static string NewWorkbook(string name)
        {
            // The temp path is fixed for each name, and Copy overwrites it. Each run therefore
            // starts from an unchanged template copy.
            string path = Path.Combine(Path.GetTempPath(), "ExportTests." + name + ".xlsx");
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ParameterMap).Assembly.Location), "COBie.Extension.Template.USA.xlsx"), path, true);
            return path;
        }

        private static object Mode(Type command, int mode)
        {
            // If the nested enum is not found, GetNestedType gives null and Enum.ToObject throws.
            return Enum.ToObject(command.GetNestedType("WriteModes", BindingFlags.NonPublic), mode);
        }

        private static void Set(object command, string field, object value)
        {
            command.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
        }

        private static Exception Run(object command, string method, params object[] args)
        {
            // The writers return their error instead of throwing. Anything they do throw arrives
            // wrapped in a TargetInvocationException.
            return (Exception)command.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, args);
        }

        /// <summary>
        /// DomainExporter.Execute's part after the workbook is chosen, with every sheet, attribute
        /// and coordinate selected. Returns each sheet's error, in Execute's order.
        /// </summary>
        private static Exception[] ExportWithDomainExporter(UIDocument uidoc, string path, int mode)
        {
            DomainExporter de = new DomainExporter();
            Set(de, "RevDoc", uidoc);
            Set(de, "RevitInfo", "Revit stand-in");
            xlConnector.FileWrapper fw = new xlConnector.FileWrapper();
            fw.Initialize(path);
            Assert.Null(fw.LoadError);
            // Both steps return null on success, so a failure here stops the test before any sheet
            // is written.
            Assert.Null(fw.CacheAllHeaders());
            if (mode == Append)
            {
                // In Append mode the Attribute and Coordinate writers continue one row below the
                // last used cell of their sheets. Overwrite leaves the counters at their defaults.
                Set(de, "attCurrentRow", fw.GetLastUsedCell("Attribute") + 1);
                Set(de, "coordCurrentRow", fw.GetLastUsedCell("Coordinate") + 1);
            }
            object m = Mode(typeof(DomainExporter), mode);
            // The positions in this array are fixed: 0 is Contact, 1 Facility, 2 Floor, 3 Space, 4
            // Zone, 5 System, 6 Type and 7 Component. Other tests index errors by these positions.
            Exception[] errors = {
                Run(de, "ExportContacts", fw, "Contact", m),
                Run(de, "ExportFacility", fw, "Facility", true, m),
                Run(de, "ExportFloor", fw, "Floor", true, true, m),
                Run(de, "ExportSpace", fw, "Space", true, true, m),
                Run(de, "ExportZone", fw, "Zone", m),
                Run(de, "ExportSystem", fw, "System", true, m),
                Run(de, "ExportType", fw, "Type", true, m),
                Run(de, "ExportComponent", fw, "Component", true, true, m) };
            // The wrapper is closed before ReadBook opens the same path.
            fw.Close();
            return errors;
        }

        /// <summary>
        /// The same for cmdExport, which has no Coordinate sheet.
        /// </summary>
        private static Exception[] ExportWithCmdExport(UIDocument uidoc, string path)
        {
            cmdExport cmd = new cmdExport();
            Set(cmd, "RevDoc", uidoc);
            Set(cmd, "RevitInfo", "Revit stand-in");
            xlConnector.xlFile file = new xlConnector.xlFile(path, true);
            Assert.Null(file.LoadError);
            // The lookup returns null for a sheet name the workbook lacks.
            Func<string, xlConnector.xlSheet> sheet = n => file.Sheets.Where(x => x.SheetName == n).FirstOrDefault();
            // cmdExport gets its Attribute sheet through this field, not as a writer argument.
            Set(cmd, "AttributeSheet", sheet("Attribute"));
            object m = Mode(typeof(cmdExport), Overwrite);
            Exception[] errors = {
                Run(cmd, "ExportContacts", sheet("Contact"), m),
                Run(cmd, "ExportFacility", sheet("Facility"), true, m),
                Run(cmd, "ExportFloor", sheet("Floor"), true, m),
                Run(cmd, "ExportSpace", sheet("Space"), true, m),
                Run(cmd, "ExportZone", sheet("Zone"), m),
                Run(cmd, "ExportSystem", sheet("System"), true, m),
                Run(cmd, "ExportType", sheet("Type"), true, m),
                Run(cmd, "ExportComponent", sheet("Component"), true, m) };
            file.Close();
            return errors;
        }

        /// <summary>
        /// Rows 2 and down of each sheet, each as header text to cell text.
        /// </summary>
        private static Dictionary<string, List<Dictionary<string, string>>> ReadBook(string path)
        {
            Dictionary<string, List<Dictionary<string, string>>> book = new Dictionary<string, List<Dictionary<string, string>>>();
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
            {
                foreach (Sheet s in doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>())
                {
                    List<Row> rows = ((WorksheetPart)doc.WorkbookPart.GetPartById(s.Id)).Worksheet.Descendants<Row>().ToList();
                    // The column is the letter part of the cell reference, for example "AB12"
                    // gives "AB".
                    Func<Cell, string> col = c => new string(c.CellReference.Value.TakeWhile(char.IsLetter).ToArray());
                    Dictionary<string, string> headers = rows[0].Elements<Cell>().ToDictionary(col, c => c.InnerText);
                    // Each data row maps the header above each of its cells to that cell's text. A
                    // cell under a column with no header throws KeyNotFoundException. A row
                    // without a cell in some column simply lacks that key, and Column would then
                    // throw.
                    book[s.Name] = rows.Skip(1).Select(r => r.Elements<Cell>().ToDictionary(c => headers[col(c)], c => c.InnerText)).ToList();
                }
            }
            return book;
        }

        private static void AssertNoErrors(Exception[] errors)
        {
            // The errors are compared with an array of nulls of the same length, so a failure
            // shows every message in its position.
            Assert.Equal(new string[errors.Length], errors.Select(e => e == null ? null : e.Message));
        }

        /// <summary>
        /// SetCellValue drops one underscore from each end of a value.
        /// </summary>
        private static string AsWritten(string value)
        {
            // Only one underscore is removed from each end. For example, "_a_b_" becomes "a_b",
            // and "__x" becomes "_x".
            if (value.StartsWith("_")) value = value.Substring(1);
            return value.EndsWith("_") ? value.Substring(0, value.Length - 1) : value;
        }

        private static string[] Column(List<Dictionary<string, string>> rows, string header)
        {
            return rows.Select(r => r[header]).ToArray();
        }

        /// <summary>
        /// What both commands write alike: names, floors, spaces, types, members, zones, attributes.
        /// </summary>
        private static void AssertModelSheets(Dictionary<string, List<Dictionary<string, string>>> book, Document doc)
        {
            Assert.Equal(new[] { "jdoe@example.com", "ops@example.com", "self@example.com" }, Column(book["Contact"], "Email"));
            // The self-created contact is its own creator.
            Assert.Equal(new[] { "jdoe@example.com", "jdoe@example.com", "self@example.com" }, Column(book["Contact"], "CreatedBy"));
            Assert.Equal("Ops Co", book["Contact"][1]["Company"]);
            Dictionary<string, string> facility = book["Facility"].Single();
            Assert.Equal("Demo HQ", facility["Name"]);
            // The identifiers are recomputed here with the stub's GUID function; for one document
            // and type it gives the same value on every call.
            Assert.Equal(AsWritten(ExporterIFCUtils.CreateProjectLevelGUID(doc, IFCProjectLevelGUIDType.Project)), facility["ExternalProjectIdentifier"]);
            Assert.Equal(AsWritten(ExporterIFCUtils.CreateProjectLevelGUID(doc, IFCProjectLevelGUIDType.Building)), facility["ExternalFacilityIdentifier"]);
            Assert.Equal(new[] { "L1", "L2" }, Column(book["Floor"], "Name"));
            Assert.Equal(new[] { "101 Office", "201 Plant" }, Column(book["Space"], "Name"));
            Assert.Equal(new[] { "L1", "L2" }, Column(book["Space"], "FloorName"));
            // Zones are listed as unique lines: one row per space.
            Assert.Equal(new[] { "Zone A", "Zone A" }, Column(book["Zone"], "Name"));
            Assert.Equal(new[] { "101 Office", "201 Plant" }, Column(book["Zone"], "SpaceNames"));
            // D1 and D2 are the system's only members, joined with a comma and no space.
            Assert.Equal("D1,D2", book["System"].Single()["ComponentNames"]);
            Dictionary<string, string> type = book["Type"].Single();
            Assert.Equal("Door 900", type["Name"]);
            Assert.Equal("Door 900 AssetType", type["AssetType"]);
            // D3's COBie flag is off.
            Assert.Equal(new[] { "D1", "D2" }, Column(book["Component"], "Name"));
            Assert.Equal(new[] { "Door 900", "Door 900" }, Column(book["Component"], "TypeName"));
            Assert.Equal(new[] { "101 Office", "101 Office" }, Column(book["Component"], "Space"));
            Dictionary<string, string> attribute = book["Attribute"].Single();
            Assert.Equal("Fire Rating", attribute["Name"]);
            Assert.Equal("Type", attribute["SheetName"]);
            Assert.Equal("Door 900", attribute["RowName"]);
            Assert.Equal("60 min", attribute["Value"]);
        }

        [Fact]
        public void DomainExporterFillsEverySheetFromTheModel()
        {
            UIDocument uidoc = NewProject("ExportDomain");
            string path = NewWorkbook("Domain");

            AssertNoErrors(ExportWithDomainExporter(uidoc, path, Overwrite));

            Dictionary<string, List<Dictionary<string, string>>> book = ReadBook(path);
            AssertModelSheets(book, uidoc.Document);
            List<Dictionary<string, string>> coords = book["Coordinate"];
            // Each floor, space and component gets two rows, in that sheet order, with suffixes
            // LowerLeft and UpperRightLeft: 6 items times 2 gives 12 rows.
            Assert.Equal(new[] { "L1_LowerLeft", "L1_UpperRightLeft", "L2_LowerLeft", "L2_UpperRightLeft", "101 Office_LowerLeft", "101 Office_UpperRightLeft",
                "201 Plant_LowerLeft", "201 Plant_UpperRightLeft", "D1_LowerLeft", "D1_UpperRightLeft", "D2_LowerLeft", "D2_UpperRightLeft" }, Column(coords, "Name"));
            Dictionary<string, string> d2Top = coords.Single(r => r["Name"] == "D2_UpperRightLeft");
            Assert.Equal(new[] { "Component", "D2", "3", "0.5", "7" },
                new[] { d2Top["SheetName"], d2Top["RowName"], d2Top["CoordinateXAxis"], d2Top["CoordinateYAxis"], d2Top["CoordinateZAxis"] });
            // Level 1's box spans everything on it: the office and its doors.
            Dictionary<string, string> l1Top = coords.Single(r => r["Name"] == "L1_UpperRightLeft");
            // x and y reach 10 from the office boundary, and z reaches 7 from the door tops. The
            // second level's plant is not counted.
            Assert.Equal(new[] { "10", "10", "7" }, new[] { l1Top["CoordinateXAxis"], l1Top["CoordinateYAxis"], l1Top["CoordinateZAxis"] });
        }

        [Fact]
        public void CmdExportFillsEverySheetFromTheModel()
        {
            UIDocument uidoc = NewProject("ExportCmd");
            string path = NewWorkbook("Cmd");

            AssertNoErrors(ExportWithCmdExport(uidoc, path));

            Dictionary<string, List<Dictionary<string, string>>> book = ReadBook(path);
            AssertModelSheets(book, uidoc.Document);
            // Only the header row remains, because cmdExport writes no coordinates.
            Assert.Empty(book["Coordinate"]);
        }

        [Fact]
        public void AppendContinuesAfterTheLastUsedRow()
        {
            UIDocument uidoc = NewProject("ExportAppend");
            string path = NewWorkbook("Append");
            // The first export fills the sheets from the template. The second appends the same
            // data below it.
            ExportWithDomainExporter(uidoc, path, Overwrite);

            AssertNoErrors(ExportWithDomainExporter(uidoc, path, Append));

            Dictionary<string, List<Dictionary<string, string>>> book = ReadBook(path);
            Assert.Equal(new[] { "L1", "L2", "L1", "L2" }, Column(book["Floor"], "Name"));
            Assert.Equal(new[] { "D1", "D2", "D1", "D2" }, Column(book["Component"], "Name"));
            // One attribute row per export gives two rows.
            Assert.Equal(new[] { "Door 900", "Door 900" }, Column(book["Attribute"], "RowName"));
            // Twelve coordinate rows per export, written twice, gives 24.
            Assert.Equal(24, book["Coordinate"].Count);
        }

        /// <summary>
        /// A duct in the system has no component name: both commands report the parameter and
        /// still list the named members.
        /// </summary>
        [Fact]
        public void ASystemMemberWithoutAComponentNameIsReported()
        {
            UIDocument uidoc = NewProject("ExportDuct");
            Document doc = uidoc.Document;
            // The duct is added to the system without any COBie parameters, so it has no component
            // name.
            new FilteredElementCollector(doc).OfClass(typeof(MEPSystem)).Cast<MEPSystem>().Single().Elements
                .Insert(doc.Add(new Element { Name = "Duct 1", Category = Category.Get(doc, BuiltInCategory.OST_DuctCurves) }));
            string path = NewWorkbook("Duct");
            string missing = ": " + SharedData.ParamMap.GetParamName("COBie.Component.Name");

            // Position 5 is ExportSystem. Its error names the missing parameter, yet the row is
            // still written with the named members.
            Assert.EndsWith(missing, ExportWithDomainExporter(uidoc, path, Overwrite)[5].Message);
            Assert.Equal("D1,D2", ReadBook(path)["System"].Single()["ComponentNames"]);
            // cmdExport writes to its own fresh copy, so the first run's output does not affect
            // it.
            Assert.EndsWith(missing, ExportWithCmdExport(uidoc, NewWorkbook("DuctCmd"))[5].Message);
        }

        [Fact]
        public void AColumnMissingFromTheWorkbookIsReported()
        {
            UIDocument uidoc = NewProject("ExportMissingColumn");
            string path = NewWorkbook("MissingColumn");
            // The sheet is opened for editing, and the header cell for FloorName is removed.
            // Disposing the document saves that change before the export.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, true))
            {
                Sheet space = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single(s => s.Name == "Space");
                ((WorksheetPart)doc.WorkbookPart.GetPartById(space.Id)).Worksheet.Descendants<Cell>().Single(c => c.InnerText == "FloorName").Remove();
            }

            // Position 3 is ExportSpace. The other columns of the sheet are still filled, as the
            // Name check below shows.
            Exception spaceError = ExportWithDomainExporter(uidoc, path, Overwrite)[3];

            Assert.Equal("The following columns were not found: FloorName", spaceError.Message);
            Assert.Equal(new[] { "101 Office", "201 Plant" }, Column(ReadBook(path)["Space"], "Name"));
        }
    }
}
