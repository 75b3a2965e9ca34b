/*
 * Exercises ZoneManagerVM against the small project NewProject builds. The tests cover the list of
 * rooms and spaces, and saving zones and loading them into a new manager. They also cover the
 * room, space, unassigned and level filters behind TopItems, the rule that a zone and a space are
 * never selected together, and the notices raised on deleting a zone. Each test calls NewProject
 * before building a manager, and NewProject replaces the shared parameter map and storage object
 * for the new document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.ZoneManager;
using Xunit;

namespace DORRENO.Revit.COBie.COBieExtension.Tests
{
    public class ZoneTests
    {
        /// <summary>
        /// NewProject sets these so tests can compare ids with the created elements; xUnit makes a
        /// new class instance per test, so each test sees only its own project.
        /// </summary>
        private Level _level1;
        private Level _level2;
        private Room _office;

        /// <summary>
        /// A project with a room on level 1, a room without outline on level 1 and a space on
        /// level 2, with the storage the zone manager reads (as cmdZones builds it).
        /// </summary>
        private UIDocument NewProject(string name)
        {
            Document doc = new Document("C:\\Projects\\" + name + ".rvt");
            doc.Application.Username = "jdoe";
            _level1 = doc.Add(new Level { Name = "Level 1", Elevation = 0.0 });
            _level2 = doc.Add(new Level { Name = "Level 2", Elevation = 10.0 });
            // Area 120 gives this room an outline; room 102 below has Area 0 and is expected to
            // report no valid outline.
            _office = doc.Add(new Room { Name = "Office 101", Number = "101", LevelId = _level1.Id, Area = 120.0 });
            doc.Add(new Room { Name = "Store", Number = "102", LevelId = _level1.Id, Area = 0.0 });
            doc.Add(new Space { Name = "Plant 201", Number = "201", LevelId = _level2.Id, Area = 40.0 });
            UIDocument uidoc = new UIDocument(doc);
            // Both statics are replaced for each project, so nothing from an earlier test's
            // document carries over.
            SharedData.ParamMap = new ParameterMap(doc);
            SharedData.myXS = new COBieXS(uidoc);
            return uidoc;
        }

        /// <summary>
        /// This takes object because both TopItems and a grouping's Spaces are passed in; every
        /// item is cast to SpaceData, so passing level groups would throw InvalidCastException.
        /// </summary>
        private static string[] Numbers(object items)
        {
            return ((System.Collections.IEnumerable)items).Cast<SpaceData>().Select(x => x.Number).ToArray();
        }

        [Fact]
        public void ManagerListsRoomsAndSpacesOfTheProject()
        {
            UIDocument uidoc = NewProject("ZoneList");
            ZoneManagerVM vm = new ZoneManagerVM(uidoc.Document, null);

            Assert.Equal(3, vm.AllSpaces.Count);
            SpaceData office = vm.AllSpaces.Single(x => x.Number == "101");
            // The room is named Office 101 with number 101, yet its SpaceData name is expected to
            // be Office alone; Plant 201 below gives Plant the same way.
            Assert.Equal("Office", office.Name);
            Assert.Equal(_office.UniqueId, office.ID);
            Assert.True(office.IsRoom);
            Assert.Equal(_level1.Id, office.LevelID);
            Assert.True(office.HasValidOutline);
            Assert.False(vm.AllSpaces.Single(x => x.Number == "102").HasValidOutline);
            SpaceData plant = vm.AllSpaces.Single(x => x.Number == "201");
            Assert.Equal("Plant", plant.Name);
            Assert.True(plant.IsSpace);
            Assert.Equal(_level2.Id, plant.LevelID);
        }

        [Fact]
        public void SavedZonesLoadBackIntoANewManager()
        {
            UIDocument uidoc = NewProject("ZoneSave");
            ZoneManagerVM vm = new ZoneManagerVM(uidoc.Document, null);
            ZoneData zone = new ZoneData("Zone 1");
            zone.Category = "Circulation";
            zone.Description = "Ground and plant";
            zone.CreatedBy = "jdoe@example.com";
            zone.CreatedOn = "2026-12-01T10:00:00";
            zone.Spaces.Add(vm.AllSpaces.Single(x => x.Number == "101"));
            zone.Spaces.Add(vm.AllSpaces.Single(x => x.Number == "201"));
            vm.Zones.Add(zone);
            // Adding a zone to the Zones collection is enough to mark the manager dirty.
            Assert.True(vm.Dirty);

            vm.SaveTempData();
            Assert.False(vm.Dirty);
            // SaveZones returns null once the zones are stored; any other value fails the test.
            Assert.Null(SharedData.myXS.SaveZones(vm));

            // A new storage object and a new manager can only see what the save wrote.
            SharedData.myXS = new COBieXS(uidoc);
            ZoneManagerVM loaded = new ZoneManagerVM(uidoc.Document, null);
            ZoneData back = Assert.Single(loaded.Zones);
            Assert.Equal(zone.ID, back.ID);
            Assert.Equal("Zone 1", back.Name);
            Assert.Equal("Circulation", back.Category);
            Assert.Equal("Ground and plant", back.Description);
            Assert.Equal("jdoe@example.com", back.CreatedBy);
            Assert.Equal("2026-12-01T10:00:00", back.CreatedOn);
            Assert.Equal(new[] { "101", "201" }, Numbers(back.Spaces));
            // The loaded zone's spaces are the same instances as in the new manager's AllSpaces,
            // not separate copies.
            Assert.Same(loaded.AllSpaces.Single(x => x.Number == "201"), back.Spaces[1]);
            Assert.False(loaded.Dirty);
        }

        [Fact]
        public void FiltersGiveRoomsSpacesUnassignedAndLevels()
        {
            UIDocument uidoc = NewProject("ZoneFilter");
            ZoneManagerVM vm = new ZoneManagerVM(uidoc.Document, null);
            // With no filter, all three appear, in this order.
            Assert.Equal(new[] { "101", "102", "201" }, Numbers(vm.TopItems));

            vm.RoomOptionValue = ZoneManagerVM.RoomOption.Rooms;
            Assert.Equal(new[] { "101", "102" }, Numbers(vm.TopItems));
            vm.RoomOptionValue = ZoneManagerVM.RoomOption.Spaces;
            Assert.Equal(new[] { "201" }, Numbers(vm.TopItems));

            vm.RoomOptionValue = ZoneManagerVM.RoomOption.All;
            ZoneData zone = new ZoneData("Zone 1");
            zone.Spaces.Add(vm.AllSpaces.Single(x => x.Number == "101"));
            vm.Zones.Add(zone);
            // Room 101 now belongs to a zone, so the unassigned filter drops it and keeps 102 and
            // 201.
            vm.UnassignedOnly = true;
            Assert.Equal(new[] { "102", "201" }, Numbers(vm.TopItems));

            vm.GroupByLevel = true;
            // With grouping on, TopItems holds LevelGrouping objects instead of spaces, with Level
            // 1 before Level 2.
            LevelGrouping[] groups = vm.TopItems.Cast<LevelGrouping>().ToArray();
            Assert.Equal(new[] { "Level 1", "Level 2" }, groups.Select(x => x.Name).ToArray());
            Assert.Equal(new[] { "102" }, Numbers(groups[0].Spaces));
            Assert.Equal(new[] { "201" }, Numbers(groups[1].Spaces));
        }

        [Fact]
        public void SelectingAZoneOrASpaceLeavesOnlyThatSelected()
        {
            UIDocument uidoc = NewProject("ZoneSelect");
            ZoneManagerVM vm = new ZoneManagerVM(uidoc.Document, null);
            ZoneData zone = new ZoneData("Zone 1");
            vm.Zones.Add(zone);
            SpaceData space = vm.AllSpaces.Single(x => x.Number == "101");

            // Selecting the space after the zone clears the zone's flag and SelectedZone.
            zone.IsSelected = true;
            space.IsSelected = true;
            Assert.False(zone.IsSelected);
            Assert.Null(vm.SelectedZone);
            Assert.Same(space, vm.SelectedSpace);

            zone.IsSelected = true;
            Assert.False(space.IsSelected);
            Assert.Null(vm.SelectedSpace);
            Assert.Same(zone, vm.SelectedZone);
        }

        /// <summary>
        /// Deleting the selected zone leaves no zone selected and refreshes what depends on it.
        /// </summary>
        [Fact]
        public void RemovingTheSelectedZoneClearsTheSelection()
        {
            UIDocument uidoc = NewProject("ZoneDelete");
            ZoneManagerVM vm = new ZoneManagerVM(uidoc.Document, null);
            ZoneData zone = new ZoneData("Zone 1");
            vm.Zones.Add(zone);
            zone.IsSelected = true;
            List<string> notices = new List<string>();
            vm.PropertyChanged += (s, e) => notices.Add(e.PropertyName);

            // The zone is removed straight from the collection, and that alone must clear the
            // selection.
            vm.Zones.Remove(vm.SelectedZone);

            Assert.Null(vm.SelectedZone);
            // xUnit's Subset checks that the second set lies within the first, so all three
            // notices must be raised; others may be raised too.
            Assert.Subset(new HashSet<string>(notices), new HashSet<string> { "TopItems", "SelectedZone", "HasSelectedZone" });
        }

        [Fact]
        public void CurrentUserWithoutContactReferenceIsEmpty()
        {
            UIDocument uidoc = NewProject("ZoneUser");
            ZoneManagerVM vm = new ZoneManagerVM(uidoc.Document, null);

            // The document's application has a user name set, yet with no contact reference
            // CurrentUser is expected to be empty rather than that name.
            Assert.Equal(string.Empty, vm.CurrentUser);
        }
    }
}
