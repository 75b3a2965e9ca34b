/*
 * Tests for the settings manager and its sections. DoorProject builds a project whose door type
 * carries one parameter and whose instance carries another, and sets the shared parameter map, and
 * InitializeAttributes reads the door category into separate type and instance lists. The tests
 * check that a checked parameter passes its checked and dirty state up to its list, category and
 * manager and becomes exportable. They also check that priority choices exclude earlier picks and
 * that edits mark the settings unsaved until Clean. Finally, GetXml must write every section, and
 * the stored string must read back unchanged through COBieXS.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Settings;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// A project with a door type carrying "Fire Rating" and its instance carrying "Hardware
        /// Set", with the parameter map the attribute lists are read through.
        /// </summary>
        private static UIDocument DoorProject(string name)
        {
            Document doc = new Document("C:\\Projects\\" + name + ".rvt");
            FamilySymbol type = doc.Add(new FamilySymbol { Name = "Door 900", Category = Category.Get(doc, BuiltInCategory.OST_Doors), FamilyName = "Single Door" });
            type.AddParameter("Fire Rating", StorageType.String, "60 min");
            doc.Add(new FamilyInstance(type) { Name = "Door 900" }).AddParameter("Hardware Set", StorageType.String, "HW-1");
            // The map is created only after both parameters exist on the type and the instance.
            SharedData.ParamMap = new ParameterMap(doc);
            return new UIDocument(doc);
        }

        /// <summary>
        /// Single throws unless there is exactly one door category and one list of the requested
        /// kind, so every lookup also asserts that shape.
        /// </summary>
        private static ParamList List(SettingManager mgr, ParamList.ParameterTypes pType)
        {
            return mgr.Attributes.catData.Single(x => x.Cat == BuiltInCategory.OST_Doors).ParamLists.Single(x => x.ParamType == pType);
        }

        [Fact]
        public void AttributeListsComeFromTheDocumentsCategories()
        {
            SettingManager mgr = new SettingManager();
            mgr.InitializeAttributes(DoorProject("SettingsAttributes"));

            Assert.Equal("Doors", mgr.Attributes.catData.Single(x => x.Cat == BuiltInCategory.OST_Doors).CatName);
            Assert.Contains("Fire Rating", List(mgr, ParamList.ParameterTypes.Type).paramNames);
            // Each parameter must appear only in the list matching the element it was defined on,
            // type or instance.
            Assert.DoesNotContain("Fire Rating", List(mgr, ParamList.ParameterTypes.Instance).paramNames);
            Assert.Contains("Hardware Set", List(mgr, ParamList.ParameterTypes.Instance).paramNames);
            Assert.DoesNotContain("Hardware Set", List(mgr, ParamList.ParameterTypes.Type).paramNames);
            // Loading the attributes must not count as an unsaved change.
            Assert.False(mgr.isDirty);
        }

        [Fact]
        public void CheckingAParameterMarksItsListAndCategoryAndIsExported()
        {
            SettingManager mgr = new SettingManager();
            mgr.InitializeAttributes(DoorProject("SettingsCheck"));
            CategoryParameterData doors = mgr.Attributes.catData.Single(x => x.Cat == BuiltInCategory.OST_Doors);
            ParamList inst = List(mgr, ParamList.ParameterTypes.Instance);
            List<string> notices = new List<string>();
            // Records the property names the category raises, so the test can see the check reach
            // the category.
            doors.PropertyChanged += (s, e) => notices.Add(e.PropertyName);

            inst.Params.Single(x => x.ParamName == "Hardware Set").IsChecked = true;

            // Checking a single parameter makes its list, its category and the manager all report
            // both checked and dirty.
            Assert.True(inst.IsChecked && inst.IsDirty && doors.IsChecked && doors.IsDirty && mgr.isDirty);
            // The sibling list in the same category is not affected.
            Assert.False(List(mgr, ParamList.ParameterTypes.Type).IsChecked);
            Assert.Contains("IsChecked", notices);
            // GetExportableParams returns only checked names.
            Assert.Equal(new[] { "Hardware Set" }, mgr.Attributes.GetExportableParams(BuiltInCategory.OST_Doors, ParamList.ParameterTypes.Instance));
            // It returns an empty result for a loaded list with nothing checked.
            Assert.Empty(mgr.Attributes.GetExportableParams(BuiltInCategory.OST_Doors, ParamList.ParameterTypes.Type));
            // It returns null for a category that was never loaded, since the project has no
            // walls.
            Assert.Null(mgr.Attributes.GetExportableParams(BuiltInCategory.OST_Walls, ParamList.ParameterTypes.Instance));
            mgr.Clean();
            Assert.False(mgr.isDirty);
        }

        [Fact]
        public void PriorityOptionsLeaveOutEarlierChoices()
        {
            SettingsGeneral g = new SettingsGeneral();
            // Before any choice, all three options are offered for first priority.
            Assert.Equal(new[] { "OmniClass", "Assembly Code (UniFormat)", "Keynote" }, g.FirstPriorityOptions);

            // Picking Keynote first moves the third choice to OmniClass, and the second list drops
            // Keynote and gains "n/a".
            g.FirstPriorityText = "Keynote";
            Assert.Equal("OmniClass", g.ThirdPriorityText);
            Assert.Equal(new[] { "OmniClass", "Assembly Code (UniFormat)", "n/a" }, g.SecondPriorityOptions);
            // With Keynote and then OmniClass taken, the third priority falls to Assembly Code,
            // and only Assembly Code and "n/a" remain offered.
            g.SecondPriorityText = "OmniClass";
            Assert.Equal("Assembly Code (UniFormat)", g.ThirdPriorityText);
            Assert.Equal(new[] { "Assembly Code (UniFormat)", "n/a" }, g.ThirdPriorityOptions);
            // The text selections map to enum values, so "Assembly Code (UniFormat)" reads back as
            // AssemblyCode_Uniformat.
            Assert.Equal(SettingsGeneral.PriorityOptions.Keynote, g.FirstPriority);
            Assert.Equal(SettingsGeneral.PriorityOptions.AssemblyCode_Uniformat, g.ThirdPriority);
        }

        [Fact]
        public void TemplateAndAreaStandardChangesMarkSettingsUnsaved()
        {
            SettingManager mgr = new SettingManager();
            Assert.False(mgr.isDirty);
            // Clean runs between changes so that each assertion tests a single change.
            mgr.General.UKTemplate = true;
            Assert.True(mgr.isDirty);
            mgr.Clean();
            mgr.Units.MeasurementStandardDisplay = "Other";
            Assert.True(mgr.isDirty);
            mgr.Clean();
            mgr.Units.MeasurementOverride = "Net internal";
            Assert.True(mgr.isDirty);
        }

        /// <summary>
        /// An imported Spaces choice that differs from the current one leaves the settings unsaved.
        /// SetFromXml names WPF's MessageBox, so its Spaces step is called directly.
        /// </summary>
        [Fact]
        public void ImportedSpacesChoiceMarksSettingsUnsaved()
        {
            SettingManager mgr = new SettingManager();
            // Lighting Fixtures is marked as a room and cleaned, then the Spaces node is taken
            // from a fresh manager that holds the default choice.
            mgr.Spaces.CategorySettings.Single(x => x.Name == "Lighting Fixtures").asRoom = true;
            mgr.Clean();
            XmlNode spaces = new SettingManager().GetXml().SelectSingleNode("/COBieSettings/Spaces");

            // SetSpaces is private and found by name. If its name or binding flags stop matching,
            // GetMethod returns null and Invoke throws NullReferenceException.
            typeof(SettingManager).GetMethod("SetSpaces", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(mgr, new object[] { spaces });

            Assert.True(mgr.isDirty);
            // The imported value replaces the earlier room choice and is written as "Space".
            Assert.Equal("Space", mgr.GetXml().SelectSingleNode("/COBieSettings/Spaces/CategorySetting[@Name='Lighting Fixtures']/@Value").InnerText);
        }

        [Fact]
        public void SettingsXmlHoldsEverySectionAndReadsBackFromStorage()
        {
            UIDocument uidoc = DoorProject("SettingsXml");
            // The storage handle is set on SharedData so that setFieldData below can reach the
            // document.
            SharedData.myXS = new COBieXS(uidoc);
            SettingManager mgr = new SettingManager();
            mgr.InitializeAttributes(uidoc);
            // UKTemplate true is written as USTemplate False, and UseGUID true is written below as
            // UseRevitID False.
            mgr.General.UKTemplate = true;
            mgr.General.FirstPriorityText = "Keynote";
            mgr.General.UseGUID = true;
            mgr.Units.Area = SettingsUnits.AreaUnit.SqMeter;
            mgr.Units.MeasurementStandard = SettingsUnits.MeasurementStandards.Other;
            mgr.Units.MeasurementOverride = "Net internal";
            mgr.Names.SpaceOptionText = "Number";
            mgr.Names.AppendToTypes = true;
            mgr.Names.ListOptionZones = SettingsNames.ListOptions.AsUniqueLines;
            // Walls set to not be a room is written with Value Space and Default Room, while
            // untouched Doors keeps Room.
            mgr.Spaces.CategorySettings.Single(x => x.Name == "Walls").asRoom = false;
            List(mgr, ParamList.ParameterTypes.Type).Params.Single(x => x.ParamName == "Fire Rating").IsChecked = true;
            mgr.Coords.RoomsByBoundingBox = false;
            mgr.Schedules.Doors = true;

            XmlDocument xml = mgr.GetXml();
            // Each entry is an XPath under /COBieSettings and its expected text, split on '|'.
            // Entries for settings never changed, such as Linear Default or FloorsByBoundingBox
            // True, check the default values.
            string[] expected =
            {
                "General/USTemplate|False", "General/FirstPriority|Keynote", "General/ThirdPriority|OmniClass", "General/UseRevitID|False",
                "Units/Area|SqMeter", "Units/Linear|Default", "Units/MeasureStandard|Other", "Units/MeasureOverride|Net internal",
                "Names/Space|Number", "Names/Type/@AppendID|True", "Names/ZoneLists|AsUniqueLines", "Names/ComponentLists|AsDelimitedList",
                "Spaces/CategorySetting[@Name='Walls']/@Value|Space", "Spaces/CategorySetting[@Name='Walls']/@Default|Room",
                "Spaces/CategorySetting[@Name='Doors']/@Value|Room",
                "Attributes/CategoryParameterSetting[@BIC='OST_Doors']/Parameter/@Name|Fire Rating",
                "Attributes/CategoryParameterSetting[@BIC='OST_Doors']/Parameter/@IsInstance|False",
                "Coords/RoomsByBoundingBox|False", "Coords/FloorsByBoundingBox|True", "Schedules/Doors|True", "Schedules/Windows|False",
            };
            foreach (string item in expected)
            {
                string[] pathValue = item.Split('|');
                XmlNode nd = xml.SelectSingleNode("/COBieSettings/" + pathValue[0]);
                // The path is the failure message, so a missing node names itself.
                Assert.True(nd != null, pathValue[0]);
                Assert.Equal(pathValue[1], nd.InnerText);
            }

            // The XML string is stored under the settings name, and a new COBieXS over the same
            // document must return it unchanged.
            Assert.True(SharedData.myXS.XSMgr.setFieldData(SharedData.XSSettingsName, xml.OuterXml, "Store Settings"));
            Assert.Equal(xml.OuterXml, new COBieXS(uidoc).GetWizardXml());
        }
    }
}
