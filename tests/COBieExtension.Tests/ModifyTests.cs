/*
 * Tests for the identify and modify steps. The constructor builds an in-memory project with two
 * door types, both flagged through "COBie.Type", and two instances of the first type, both flagged
 * through "COBie". It also replaces the static parameter map and clears the settings storage
 * handle, so each test starts from the same shared state. The Fields helper builds a view model
 * holding one contact and one field setting, and its WriteFields writes into the document and
 * returns error strings. The tests check how an unchecked type drops out of export, how each
 * overwrite setting treats existing values, and how model values are copied and missing parameters
 * reported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Contacts;
using DORRENO.Revit.COBie.COBieExtension.Modify;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    public class ModifyTests
    {
        /// <summary>
        /// Rebuilt by the constructor for every test, since xUnit creates a new class instance per
        /// test method.
        /// </summary>
        private Document doc;
        private FamilySymbol typeA, typeB;
        private FamilyInstance doorA1, doorA2;

        /// <summary>
        /// A project with two door types flagged as COBie items; Door A has two flagged instances.
        /// </summary>
        public ModifyTests()
        {
            doc = new Document("C:\\Projects\\Modify.rvt");
            // SharedData is static, so without this reset one test's map and storage handle would
            // carry into the next.
            SharedData.ParamMap = new ParameterMap(doc);
            SharedData.myXS = null;
            Category doors = Category.Get(doc, BuiltInCategory.OST_Doors);
            typeA = doc.Add(new FamilySymbol { Name = "Door A", Category = doors, FamilyName = "Single Door" });
            typeB = doc.Add(new FamilySymbol { Name = "Door B", Category = doors, FamilyName = "Single Door" });
            // Types are flagged through "COBie.Type", while instances use the separate "COBie"
            // parameter.
            typeA.AddParameter("COBie.Type", StorageType.Integer, 1);
            typeB.AddParameter("COBie.Type", StorageType.Integer, 1);
            doorA1 = doc.Add(new FamilyInstance(typeA) { Name = "Door A" });
            doorA2 = doc.Add(new FamilyInstance(typeA) { Name = "Door A" });
            doorA1.AddParameter("COBie", StorageType.Integer, 1);
            doorA2.AddParameter("COBie", StorageType.Integer, 1);
        }

        /// <summary>
        /// The contact is read from an XML element holding only an Email node, and that email is
        /// what CreatedBy is expected to receive.
        /// </summary>
        private FieldsVM Fields(string sheet, string field, FieldData.FieldSettings setting)
        {
            XmlDocument x = new XmlDocument();
            x.LoadXml("<Contact><Email>jane@example.com</Email></Contact>");
            FieldsVM vm = new FieldsVM { SelectedContact = new Contact(x.DocumentElement, null) };
            // A single FieldData means WriteFields touches only this sheet and field, with this
            // overwrite setting.
            vm.AllFields.Add(new FieldData(sheet, field) { FieldSetting = setting });
            return vm;
        }

        [Fact]
        public void IdentifyUncheckedTypeIsLeftOutOfExport()
        {
            // IdentifyVM receives the mapped names of the instance flag and the type flag rather
            // than the raw names.
            List<string> names = new List<string> { SharedData.ParamMap.GetParamName("COBie"), SharedData.ParamMap.GetParamName("COBie.Type") };
            IdentifyVM vm = new IdentifyVM(new UIDocument(doc), names);
            // Both types are doors, so exactly one category is expected, and it starts fully
            // checked.
            CategoryData cd = Assert.Single(vm.Categories);
            Assert.True(cd.IsChecked);
            Assert.Equal(2, cd.Types.First(x => x.Name == "Door A").Instances.Count);

            // Unchecking one of the two types leaves the category in the mixed state, where
            // IsChecked is null.
            cd.Types.First(x => x.Name == "Door A").isChecked = false;
            Assert.Null(cd.IsChecked);
            Assert.Empty(vm.WriteFlags(doc));

            // The unchecked type's flag is written back as 0. doorA1 stops exporting although its
            // own "COBie" flag is still 1, because its type no longer exports, while Door B still
            // exports.
            Assert.Equal(0, typeA.LookupParameter("COBie.Type").AsInteger());
            Assert.False(SharedData.ShouldElementExport(typeA));
            Assert.False(SharedData.ShouldElementExport(doorA1));
            Assert.True(SharedData.ShouldElementExport(typeB));
        }

        [Fact]
        public void CreatedByAllOverwritesBlankFillsEmptyNoneLeaves()
        {
            // One door starts with a value and the other with an empty string, so each setting's
            // effect shows on one of them.
            doorA1.AddParameter("COBie.CreatedBy", StorageType.String, "old@example.com");
            doorA2.AddParameter("COBie.CreatedBy", StorageType.String, "");

            // None leaves both the filled value and the empty value untouched.
            Fields("All", "CreatedBy", FieldData.FieldSettings.None).WriteFields(doc);
            Assert.Equal("old@example.com", doorA1.LookupParameter("COBie.CreatedBy").AsString());
            Assert.Equal("", doorA2.LookupParameter("COBie.CreatedBy").AsString());

            // Blank fills only the empty value with the contact's email.
            Fields("All", "CreatedBy", FieldData.FieldSettings.Blank).WriteFields(doc);
            Assert.Equal("old@example.com", doorA1.LookupParameter("COBie.CreatedBy").AsString());
            Assert.Equal("jane@example.com", doorA2.LookupParameter("COBie.CreatedBy").AsString());

            // All replaces the existing value as well.
            Fields("All", "CreatedBy", FieldData.FieldSettings.All).WriteFields(doc);
            Assert.Equal("jane@example.com", doorA1.LookupParameter("COBie.CreatedBy").AsString());
        }

        [Fact]
        public void FieldsCopyModelValuesAndReportMissingParameters()
        {
            // Both types carry a manufacturer, but only Door A has the COBie target parameter, so
            // Door B produces exactly one error.
            typeA.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, StorageType.String, "Acme");
            typeB.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, StorageType.String, "Acme");
            typeA.AddParameter("COBie.Type.Manufacturer", StorageType.String, "");
            Room office = doc.Add(new Room { Name = "Office", Number = "101" });
            doorA1.Room = office;
            doorA2.Room = office;
            doorA1.AddParameter("COBie.Component.Space", StorageType.String, "");
            doorA2.AddParameter("COBie.Component.Space", StorageType.String, "");
            // Clearing doorA2's instance flag takes it out of the components that are written.
            doorA2.LookupParameter("COBie").Set(0);

            List<string> errors = Fields("Type", "Manufacturer", FieldData.FieldSettings.All).WriteFields(doc);
            Assert.Equal("Acme", typeA.LookupParameter("COBie.Type.Manufacturer").AsString());
            // Error format: element name, its integer id in square brackets, then the name of the
            // missing parameter.
            Assert.Equal("Door B [" + typeB.Id.IntegerValue + "]: missing parameter COBie.Type.Manufacturer", Assert.Single(errors));

            // Space is taken from the room assigned to the instance, and its name rather than its
            // number "101" is written.
            Assert.Empty(Fields("Component", "Space", FieldData.FieldSettings.All).WriteFields(doc));
            Assert.Equal("Office", doorA1.LookupParameter("COBie.Component.Space").AsString());
            // A component not identified as a COBie item is left alone.
            Assert.Equal("", doorA2.LookupParameter("COBie.Component.Space").AsString());
        }
    }
}
