// Stand-in for the Revit API (the host application), not Revit itself: plain in-memory types with
// the members the add-in calls, so it builds and runs without Revit. This file: ids, geometry,
// categories, parameters, units.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory bic) : this((int)bic) { }
        public ElementId(BuiltInParameter bip) : this((int)bip) { }
        public int IntegerValue { get; private set; }
        public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue; }
        public override bool Equals(object obj) { return Equals(obj as ElementId); }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> pts)
        {
            var l = pts.ToList();
            if (l.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(l.Min(p => p.X), l.Min(p => p.Y), l.Min(p => p.Z)),
                Max = new XYZ(l.Max(p => p.X), l.Max(p => p.Y), l.Max(p => p.Z))
            };
        }
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ _a, _b;
        private Line(XYZ a, XYZ b) { _a = a; _b = b; }
        public static Line CreateBound(XYZ a, XYZ b) { return new Line(a, b); }
        public override XYZ GetEndPoint(int index)
        {
            if (index == 0) return _a;
            if (index == 1) return _b;
            throw new ArgumentOutOfRangeException("index");
        }
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> _items = new List<Curve>();
        public void Append(Curve c) { _items.Add(c); }
        internal int Count { get { return _items.Count; } }
        public IEnumerator<Curve> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        private double? _rotation = 0;
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; set; }
        /// <summary>Radians; a point that cannot rotate (set NoRotation) throws, as some hosts' do.</summary>
        public double Rotation
        {
            get { if (_rotation == null) throw new InvalidOperationException("This point does not support rotation."); return _rotation.Value; }
            set { _rotation = value; }
        }
        public bool NoRotation { get { return _rotation == null; } set { if (value) _rotation = null; else if (_rotation == null) _rotation = 0; } }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
    }

    public class Category
    {
        internal Category(BuiltInCategory bic)
        {
            Id = new ElementId(bic);
            Name = CategoryNames.NameOf(bic);
            AllowsBoundParameters = bic != BuiltInCategory.OST_Views && bic != BuiltInCategory.OST_Materials;
        }
        public ElementId Id { get; private set; }
        public string Name { get; set; }
        public bool AllowsBoundParameters { get; set; }

        /// <summary>One Category object per built-in category per document.</summary>
        public static Category Get(Document doc, BuiltInCategory bic)
        {
            Category c;
            if (!doc.Categories.TryGetValue(bic, out c))
            {
                c = new Category(bic);
                doc.Categories[bic] = c;
            }
            return c;
        }
    }

    /// <summary>The categories selected when a command's availability is asked (none here).</summary>
    public class CategorySet { }

    public class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> _items = new List<Element>();
        public bool Insert(Element e) { if (_items.Contains(e)) return false; _items.Add(e); return true; }
        public IEnumerator<Element> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum UnitType { UT_Undefined = -2, UT_Custom = -1, UT_Length = 0, UT_Area, UT_Volume, UT_Angle, UT_Number, UT_Currency }

    public static class UnitUtils
    {
        /// <summary>Catalog name of a unit type, e.g. UT_Area gives "AREA"; undefined kinds throw.</summary>
        public static string GetTypeCatalogString(UnitType unitType)
        {
            if (unitType == UnitType.UT_Undefined || unitType == UnitType.UT_Custom || !Enum.IsDefined(typeof(UnitType), unitType))
                throw new ArgumentException("Unit type " + unitType + " has no catalog string.");
            return unitType.ToString().Substring(3).ToUpperInvariant();
        }
    }

    public class Definition
    {
        internal Definition(string name, UnitType unitType) { Name = name; UnitType = unitType; }
        public string Name { get; private set; }
        public UnitType UnitType { get; private set; }
    }

    /// <summary>
    /// A value of one element. User parameters share an Id per name within a document; built-in
    /// ones have the BuiltInParameter value as Id.
    /// </summary>
    public class Parameter
    {
        internal object Value;
        internal Parameter(Definition def, StorageType st, ElementId id, BuiltInParameter bip)
        {
            Definition = def; StorageType = st; Id = id; BuiltIn = bip;
        }
        public Definition Definition { get; private set; }
        public StorageType StorageType { get; private set; }
        public ElementId Id { get; private set; }
        internal BuiltInParameter BuiltIn { get; private set; }
        public bool IsReadOnly { get; set; }
        public bool HasValue { get { return Value != null; } }

        public string AsString() { return StorageType == StorageType.String ? (string)Value : null; }
        public int AsInteger() { return StorageType == StorageType.Integer && Value != null ? (int)Value : 0; }
        public double AsDouble() { return StorageType == StorageType.Double && Value != null ? (double)Value : 0.0; }
        public ElementId AsElementId() { return StorageType == StorageType.ElementId ? (Value as ElementId ?? ElementId.InvalidElementId) : ElementId.InvalidElementId; }

        private bool SetValue(StorageType st, object v)
        {
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            if (st != StorageType) return false;
            Value = v;
            return true;
        }
        public bool Set(string value) { return SetValue(StorageType.String, value); }
        public bool Set(int value) { return SetValue(StorageType.Integer, value); }
        public bool Set(double value) { return SetValue(StorageType.Double, value); }
        public bool Set(ElementId value) { return SetValue(StorageType.ElementId, value); }
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_DESCRIPTION = -1010000, ALL_MODEL_MANUFACTURER, ALL_MODEL_MODEL, ALL_MODEL_COST, KEYNOTE_PARAM,
        OMNICLASS_CODE, OMNICLASS_DESCRIPTION, UNIFORMAT_CODE, ROOM_HEIGHT, FLOOR_ATTR_THICKNESS_PARAM
    }

    internal static class BuiltInParameterNames
    {
        private static readonly Dictionary<BuiltInParameter, string> Names = new Dictionary<BuiltInParameter, string>
        {
            { BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description" }, { BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer" },
            { BuiltInParameter.ALL_MODEL_MODEL, "Model" }, { BuiltInParameter.ALL_MODEL_COST, "Cost" },
            { BuiltInParameter.KEYNOTE_PARAM, "Keynote" }, { BuiltInParameter.OMNICLASS_CODE, "OmniClass Number" },
            { BuiltInParameter.OMNICLASS_DESCRIPTION, "OmniClass Title" }, { BuiltInParameter.UNIFORMAT_CODE, "Assembly Code" },
            { BuiltInParameter.ROOM_HEIGHT, "Unbounded Height" }, { BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, "Thickness" },
        };
        public static string NameOf(BuiltInParameter bip) { string n; return Names.TryGetValue(bip, out n) ? n : bip.ToString(); }
    }

    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_DuctTerminal = -2000100, OST_CableTrayFitting, OST_CableTray, OST_Casework, OST_Ceilings, OST_Columns,
        OST_CommunicationDevices, OST_ConduitFitting, OST_Conduit, OST_CurtainWallPanels, OST_CurtainWallMullions,
        OST_DataDevices, OST_Doors, OST_DuctAccessory, OST_DuctFitting, OST_DuctCurves, OST_ElectricalEquipment,
        OST_ElectricalFixtures, OST_FireAlarmDevices, OST_FlexDuctCurves, OST_FlexPipeCurves, OST_Floors,
        OST_Furniture, OST_FurnitureSystems, OST_GenericModel, OST_LightingDevices, OST_LightingFixtures, OST_Mass,
        OST_MassExteriorWall, OST_MassFloor, OST_MassGlazing, OST_MassInteriorWall, OST_MassRoof, OST_MassSkylights,
        OST_MechanicalEquipment, OST_NurseCallDevices, OST_Parking, OST_PipeAccessory, OST_PipeFitting, OST_PipeCurves,
        OST_Planting, OST_PlumbingFixtures, OST_RailingHandRail, OST_RailingSupport, OST_RailingTermination,
        OST_RailingTopRail, OST_StairsRailing, OST_Ramps, OST_Fascia, OST_Gutter, OST_RoofSoffit, OST_Roofs,
        OST_SecurityDevices, OST_Site, OST_BuildingPad, OST_SpecialityEquipment, OST_Sprinklers, OST_StairsLandings,
        OST_StairsRuns, OST_StairsStringerCarriage, OST_Stairs, OST_AreaRein, OST_StructuralColumns,
        OST_StructConnections, OST_FabricReinforcement, OST_StructuralFoundation, OST_StructuralFraming, OST_PathRein,
        OST_Rebar, OST_StructuralStiffener, OST_StructuralTruss, OST_TelephoneDevices, OST_Cornices, OST_Walls,
        OST_Windows,
        OST_Rooms = -2000300, OST_MEPSpaces, OST_Areas, OST_Levels, OST_ProjectInformation, OST_DuctSystem,
        OST_PipingSystem, OST_ElectricalCircuit, OST_SwitchSystem, OST_Views, OST_Materials
    }

    internal static class CategoryNames
    {
        private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>();
        static CategoryNames()
        {
            // Display names in enum order (the settings pages list categories by these names).
            string list = "Air Terminals;Cable Tray Fittings;Cable Trays;Casework;Ceilings;Columns;Communication Devices;" +
                "Conduit Fittings;Conduits;Curtain Panels;Curtain Wall Mullions;Data Devices;Doors;Duct Accessories;" +
                "Duct Fittings;Ducts;Electrical Equipment;Electrical Fixtures;Fire Alarm Devices;Flex Ducts;Flex Pipes;" +
                "Floors;Furniture;Furniture Systems;Generic Models;Lighting Devices;Lighting Fixtures;Mass;" +
                "Mass Exterior Wall;Mass Floor;Mass Glazing;Mass Interior Wall;Mass Roof;Mass Skylight;" +
                "Mechanical Equipment;Nurse Call Devices;Parking;Pipe Accessories;Pipe Fittings;Pipes;Planting;" +
                "Plumbing Fixtures;Railing Handrails;Railing Supports;Railing Terminations;Railing Top Rails;Railings;" +
                "Ramps;Roof Fascias;Roof Gutters;Roof Soffits;Roofs;Security Devices;Site;Site Pads;" +
                "Specialty Equipment;Sprinklers;Stair Landings;Stair Runs;Stair Supports;Stairs;" +
                "Structural Area Reinforcement;Structural Columns;Structural Connections;" +
                "Structural Fabric Reinforcement;Structural Foundations;Structural Framing;" +
                "Structural Path Reinforcement;Structural Rebar;Structural Stiffeners;Structural Trusses;" +
                "Telephone Devices;Wall Sweeps;Walls;Windows|Rooms;Spaces;Areas;Levels;Project Information;" +
                "Duct Systems;Piping Systems;Electrical Circuits;Switch System;Views;Materials";
            string[] blocks = list.Split('|');
            int[] starts = { (int)BuiltInCategory.OST_DuctTerminal, (int)BuiltInCategory.OST_Rooms };
            for (int b = 0; b < blocks.Length; b++)
            {
                string[] names = blocks[b].Split(';');
                for (int i = 0; i < names.Length; i++) Names[(BuiltInCategory)(starts[b] + i)] = names[i];
            }
        }
        public static string NameOf(BuiltInCategory bic) { string n; return Names.TryGetValue(bic, out n) ? n : bic.ToString(); }
    }
}
