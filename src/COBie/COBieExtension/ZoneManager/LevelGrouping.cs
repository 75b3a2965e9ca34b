namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    using System.Collections.ObjectModel;
    using Autodesk.Revit.DB;

    /// <summary>
    /// The spaces of one level, listed under the level's name when the zone manager groups by level.
    /// </summary>
    public class LevelGrouping
    {
        public ElementId LevelID { get; private set; }

        public string Name { get; private set; }

        public ObservableCollection<SpaceData> Spaces { get; private set; }

        public LevelGrouping(ElementId levelId, string name)
        {
            this.LevelID = levelId;
            this.Name = name;
            this.Spaces = new ObservableCollection<SpaceData>();
        }
    }
}
