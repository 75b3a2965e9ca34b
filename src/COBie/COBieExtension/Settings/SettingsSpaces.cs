/*
 * Builds the default table of 75 CategoryData entries and reports whether any of them has been
 * edited. The constructor fills CategorySettings in a fixed alphabetical order. Each entry pairs a
 * category name with three RoomOptionTypes values. isDirty then works out the page's dirty state
 * only from the entries' own flags. Nothing here reads or changes an entry after construction, so
 * edits reach this object only through the entries held in the collection.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
   public class SettingsSpaces : SettingsBase
   {
      /// <summary>
      /// ObservableCollection raises collection-changed events when entries are later added or
      /// removed. The auto-property setter swaps the whole collection and raises no property-change
      /// event of its own. isDirty reads whichever collection is current at the moment it is asked.
      /// </summary>
      public ObservableCollection<CategoryData> CategorySettings { get; set; }

      /// <summary>
      /// Each construction creates its own fresh CategoryData objects, so a newly built instance
      /// shares no entry with another instance. Editing an entry in one therefore leaves the
      /// other's isDirty unaffected.
      /// </summary>
      public SettingsSpaces()
      {
         // The collection must exist before the Add calls below. Nothing checks for duplicates, so
         // adding a second line with an existing name would give two entries for that name.
         CategorySettings = new ObservableCollection<CategoryData>();

         // Entries whose three values are not all equal follow one of two shapes. This one is
         // Space, Space, Room. It is shared by Electrical Equipment, Lighting Fixtures, Mechanical
         // Equipment and Sprinklers, five entries in all.
         CategorySettings.Add(new CategoryData("Air Terminals", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         // There are 12 all-Space entries: the cable tray, conduit, duct, flex and pipe
         // categories. They are the only entries with Space in the third position.
         CategorySettings.Add(new CategoryData("Cable Tray Fittings", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Cable Trays", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         // The 49 all-Room entries include Casework, Doors, Walls and the Mass and Structural
         // groups. They are the only entries with Room in the second position. So in this default
         // table, every category that is not all-Room has Space as its middle value.
         CategorySettings.Add(new CategoryData("Casework", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Ceilings", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Columns", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         // This is the second mixed shape, Room, Space, Room, where only the middle value differs.
         // Nine entries use it, from Communication Devices through Telephone Devices, including
         // Data Devices and Plumbing Fixtures.
         CategorySettings.Add(new CategoryData("Communication Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Conduit Fittings", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Conduits", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Curtain Panels", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Curtain Wall Mullions", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Data Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Doors", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Duct Accessories", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Duct Fittings", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Ducts", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Electrical Equipment", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Electrical Fixtures", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Fire Alarm Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Flex Ducts", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Flex Pipes", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Floors", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Furniture", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Furniture Systems", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Generic Models", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Lighting Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Lighting Fixtures", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         // The seven Mass entries stay together because the order is ordinal. "Mass" sorts before
         // "Mass Exterior Wall" because it is a prefix. Likewise "Cable Tray Fittings" precedes
         // "Cable Trays" because a space sorts before "s".
         CategorySettings.Add(new CategoryData("Mass", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mass Exterior Wall", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mass Floor", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mass Glazing", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mass Interior Wall", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mass Roof", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mass Skylight", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Mechanical Equipment", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Nurse Call Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Parking", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Pipe Accessories", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Pipe Fittings", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Pipes", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space));
         CategorySettings.Add(new CategoryData("Planting", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Plumbing Fixtures", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Railing Handrails", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Railing Supports", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Railing Terminations", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Railing Top Rails", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Railings", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Ramps", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Roof Fascias", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Roof Gutters", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Roof Soffits", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Roofs", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Security Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Site", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Site Pads", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Specialty Equipment", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Sprinklers", CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Stair Landings", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Stair Runs", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Stair Supports", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Stairs", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Area Reinforcement", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Columns", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Connections", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Fabric Reinforcement", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Foundations", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Framing", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Path Reinforcement", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Rebar", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Stiffeners", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Structural Trusses", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Telephone Devices", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Space, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Wall Sweeps", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         CategorySettings.Add(new CategoryData("Walls", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
         // Windows closes the list at index 74. A new category inserted anywhere other than its
         // alphabetical slot would leave it out of the order the rest of the table keeps.
         CategorySettings.Add(new CategoryData("Windows", CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room, CategoryData.RoomOptionTypes.Room));
      }

      /// <summary>
      /// Only the getter is overridden, and it consults no flag held by the base class. Dirtiness
      /// comes solely from the entries currently in CategorySettings.
      /// </summary>
      public override bool isDirty
      {
         get
         {
            // The query filters every entry and counts the matches, so it visits the whole
            // collection even after finding a dirty entry. Example: with 75 entries and only Doors
            // changed, the count is 1 and the result is true. With none changed, or an empty
            // collection, the result is false. A null entry throws NullReferenceException inside
            // the lambda, and a null collection makes Where throw ArgumentNullException.
            return CategorySettings.Where(x => x.isDirty).Count() > 0;
         }
      }
   }
}
