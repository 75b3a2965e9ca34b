// Stand-in for the Revit API (the host application), not Revit itself: plain in-memory types with
// the members the add-in calls, so it builds and runs without Revit. This file: elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private readonly List<Parameter> _params = new List<Parameter>();
        private Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private string _name = string.Empty;

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public virtual string Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Category, LevelId and Location can be set in this stub; in Revit they are read-only
        /// properties of an element.
        /// </summary>
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public Location Location { get; set; }
        /// <summary>Stand-in only: the box get_BoundingBox returns (null = no geometry).</summary>
        public BoundingBoxXYZ BoundingBox { get; set; }
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Called when the element joins a document; subclasses set their default category.</summary>
        internal virtual void OnAdded() { }
        internal void DefaultCategory(BuiltInCategory bic) { if (Category == null) Category = Category.Get(Document, bic); }

        public ElementId GetTypeId() { return TypeId; }
        /// <summary>
        /// The view argument is ignored here, so every view gets the model box. When Revit is
        /// passed a view, it gives the box of the element as shown in that view.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) { return BoundingBox; }

        /// <summary>Stand-in only: adds a user (project or shared) parameter with its value.</summary>
        public Parameter AddParameter(string name, StorageType storageType, object value, UnitType unitType = UnitType.UT_Undefined)
        {
            if (Document == null) throw new InvalidOperationException("Add the element to a document first.");
            var p = new Parameter(new Definition(name, unitType), storageType, Document.ParamId(name), BuiltInParameter.INVALID);
            return Attach(p, value);
        }

        /// <summary>Stand-in only: adds a built-in parameter with its value.</summary>
        public Parameter AddParameter(BuiltInParameter bip, StorageType storageType, object value, UnitType unitType = UnitType.UT_Undefined)
        {
            var p = new Parameter(new Definition(BuiltInParameterNames.NameOf(bip), unitType), storageType, new ElementId(bip), bip);
            return Attach(p, value);
        }

        private Parameter Attach(Parameter p, object value)
        {
            _params.RemoveAll(x => x.Definition.Name == p.Definition.Name && x.BuiltIn == p.BuiltIn);
            if (value is ElementId || value == null || p.StorageType == StorageType.String) p.Value = value;
            else if (p.StorageType == StorageType.Integer) p.Value = Convert.ToInt32(value);
            else if (p.StorageType == StorageType.Double) p.Value = Convert.ToDouble(value);
            else p.Value = value;
            _params.Add(p);
            return p;
        }

        /// <summary>The first parameter with this name (user or built-in), or null.</summary>
        public Parameter LookupParameter(string name) { return _params.FirstOrDefault(p => p.Definition.Name == name); }
        public Parameter get_Parameter(BuiltInParameter parameterId) { return _params.FirstOrDefault(p => p.BuiltIn == parameterId && p.BuiltIn != BuiltInParameter.INVALID); }
        public IList<Parameter> GetOrderedParameters() { return _params.ToList(); }

        /// <summary>A copy of the stored entity of this schema, or an invalid entity when none.</summary>
        public Entity GetEntity(Schema schema)
        {
            Entity e;
            return schema != null && _entities.TryGetValue(schema.GUID, out e) ? e.Copy() : new Entity();
        }

        /// <summary>
        /// No transaction is needed here to store an entity, unlike Revit, which throws when a
        /// document is changed outside one.
        /// </summary>
        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.");
            _entities[entity.Schema.GUID] = entity.Copy();
        }

        internal void EraseEntities(Guid schema) { _entities.Remove(schema); }

        internal class State
        {
            public string Name;
            public List<Parameter> Params;
            public List<object> Values;
            public Dictionary<Guid, Entity> Entities;
            public object Extra;
        }
        internal State Save()
        {
            return new State { Name = _name, Params = _params.ToList(), Values = _params.Select(p => p.Value).ToList(), Entities = new Dictionary<Guid, Entity>(_entities), Extra = SaveExtra() };
        }
        internal void Load(State s)
        {
            _name = s.Name;
            _params.Clear();
            _params.AddRange(s.Params);
            for (int i = 0; i < s.Params.Count; i++) s.Params[i].Value = s.Values[i];
            _entities = new Dictionary<Guid, Entity>(s.Entities);
            LoadExtra(s.Extra);
        }
        internal virtual object SaveExtra() { return null; }
        internal virtual void LoadExtra(object extra) { }
    }

    public class ProjectInfo : Element
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_ProjectInformation); }
    }

    public class Family : Element { }

    public class ElementType : Element
    {
        public string FamilyName { get; set; }
        /// <summary>A copy of this type under a new name, with copies of its parameters.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (Document.Elements.Any(e => e.GetType() == GetType() && e.Name == name))
                throw new ArgumentException("A type named " + name + " already exists.");
            ElementType copy = MakeCopy();
            copy.Name = name; copy.FamilyName = FamilyName; copy.Category = Category;
            Document.Add(copy);
            foreach (Parameter p in GetOrderedParameters())
            {
                if (p.BuiltIn != BuiltInParameter.INVALID) copy.AddParameter(p.BuiltIn, p.StorageType, p.Value, p.Definition.UnitType);
                else copy.AddParameter(p.Definition.Name, p.StorageType, p.Value, p.Definition.UnitType);
            }
            return copy;
        }
        internal virtual ElementType MakeCopy() { return (ElementType)Activator.CreateInstance(GetType(), true); }
    }

    public class FamilySymbol : ElementType { }

    public class FamilyInstance : Element
    {
        public FamilyInstance(FamilySymbol symbol)
        {
            Symbol = symbol;
            Category = symbol.Category;
            TypeId = symbol.Id ?? ElementId.InvalidElementId;
        }
        internal override void OnAdded() { if (TypeId == ElementId.InvalidElementId && Symbol.Id != null) TypeId = Symbol.Id; }
        public FamilySymbol Symbol { get; private set; }
        public Architecture.Room Room { get; set; }
        public Mechanical.Space Space { get; set; }
    }

    public class Level : Element
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Levels); }
        public double Elevation { get; set; }
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(Curve c) { _curve = c; }
        public Curve GetCurve() { return _curve; }
    }

    public class SpatialElementBoundaryOptions { }

    /// <summary>Geometry of an element; only its bounding box is kept.</summary>
    public class GeometryElement
    {
        private readonly BoundingBoxXYZ _box;
        internal GeometryElement(BoundingBoxXYZ box) { _box = box; }
        public BoundingBoxXYZ GetBoundingBox() { return _box; }
    }

    /// <summary>A room, space or area: name, number, area (square feet) and an optional outline.</summary>
    public class SpatialElement : Element
    {
        private List<IList<BoundarySegment>> _loops = new List<IList<BoundarySegment>>();
        public string Number { get; set; }
        /// <summary>
        /// Area can be set in this stub, while in Revit it is read-only and computed from the
        /// boundary.
        /// </summary>
        public double Area { get; set; }

        /// <summary>Stand-in only: sets the outer boundary loop through the given corners.</summary>
        public void SetBoundary(params XYZ[] corners)
        {
            var loop = new List<BoundarySegment>();
            for (int i = 0; i < corners.Length; i++) loop.Add(new BoundarySegment(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length])));
            _loops = new List<IList<BoundarySegment>> { loop };
        }

        /// <summary>
        /// The options are ignored, and the loops come only from SetBoundary. In Revit the options
        /// choose where the boundary runs, such as at the wall finish or the wall center.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) { return _loops.ToList(); }

        /// <summary>Box of the outline from its level up by the ROOM_HEIGHT parameter, else the set BoundingBox.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (BoundingBox != null || _loops.Count == 0) return BoundingBox;
            Level lvl = Document == null ? null : Document.GetElement(LevelId) as Level;
            double z = lvl == null ? 0 : lvl.Elevation;
            Parameter h = get_Parameter(BuiltInParameter.ROOM_HEIGHT);
            var pts = _loops[0].Select(s => s.GetCurve().GetEndPoint(0)).ToList();
            var b = BoundingBoxXYZ.Around(pts.Select(p => new XYZ(p.X, p.Y, z)).Concat(pts.Select(p => new XYZ(p.X, p.Y, z + (h == null ? 0 : h.AsDouble())))));
            return b;
        }

        public GeometryElement ClosedShell { get { return new GeometryElement(get_BoundingBox(null)); } }
    }

    /// <summary>A system and its members; without a category given it counts as a duct system.</summary>
    public class MEPSystem : Element
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_DuctSystem); }
        public ElementSet Elements { get; private set; } = new ElementSet();
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
    }

    public class Material : Element
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Materials); }
        public Color Color { get; set; }
        /// <summary>
        /// No range check is made here; Revit accepts only 0 to 100 for a material's transparency
        /// and throws otherwise.
        /// </summary>
        public int Transparency { get; set; }

        public static ElementId Create(Document document, string name)
        {
            if (document.Elements.Any(e => e is Material && e.Name == name)) throw new ArgumentException("A material named " + name + " already exists.");
            return document.Add(new Material { Name = name }).Id;
        }
    }

    /// <summary>Layers of a wall, floor or roof type: widths in feet and material ids.</summary>
    public class CompoundStructure
    {
        internal readonly List<double> Widths = new List<double>();
        internal readonly List<ElementId> Materials = new List<ElementId>();
        /// <summary>Stand-in only: a structure with one layer per width.</summary>
        public static CompoundStructure Create(params double[] widths)
        {
            var cs = new CompoundStructure();
            foreach (double w in widths) { cs.Widths.Add(w); cs.Materials.Add(ElementId.InvalidElementId); }
            return cs;
        }
        public int LayerCount { get { return Widths.Count; } }
        public double GetLayerWidth(int layerIdx) { return Widths[layerIdx]; }
        public void SetLayerWidth(int layerIdx, double width) { Widths[layerIdx] = width; }
        public void SetMaterialId(int layerIdx, ElementId materialId) { Materials[layerIdx] = materialId; }
        public void DeleteLayer(int layerIdx) { Widths.RemoveAt(layerIdx); Materials.RemoveAt(layerIdx); }
        internal double GetWidth() { return Widths.Sum(); }
        internal CompoundStructure Copy()
        {
            var cs = new CompoundStructure();
            cs.Widths.AddRange(Widths); cs.Materials.AddRange(Materials);
            return cs;
        }
    }

    /// <summary>A host type: GetCompoundStructure throws when it has none, as for in-place types.</summary>
    public class HostObjAttributes : ElementType
    {
        /// <summary>Stand-in only: the layers the type is built with.</summary>
        public CompoundStructure Structure { get; set; }
        public CompoundStructure GetCompoundStructure()
        {
            if (Structure == null) throw new InvalidOperationException("The type has no compound structure.");
            return Structure.Copy();
        }
        public void SetCompoundStructure(CompoundStructure structure) { Structure = structure.Copy(); }
        public override ElementType Duplicate(string name)
        {
            var copy = (HostObjAttributes)base.Duplicate(name);
            copy.Structure = Structure == null ? null : Structure.Copy();
            return copy;
        }
        internal override object SaveExtra() { return Structure == null ? null : Structure.Copy(); }
        internal override void LoadExtra(object extra) { Structure = extra == null ? null : ((CompoundStructure)extra).Copy(); }
    }

    public class FloorType : HostObjAttributes
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Floors); }
    }

    public class RoofType : HostObjAttributes
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Roofs); }
    }

    public class Floor : Element
    {
        internal Floor(CurveArray profile) { Profile = profile; }
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Floors); }
        internal CurveArray Profile { get; private set; }
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (BoundingBox != null) return BoundingBox;
            Level lvl = Document.GetElement(LevelId) as Level;
            double z = lvl == null ? 0 : lvl.Elevation;
            Parameter t = get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
            var pts = Profile.Select(c => c.GetEndPoint(0)).ToList();
            return BoundingBoxXYZ.Around(pts.Select(p => new XYZ(p.X, p.Y, z)).Concat(pts.Select(p => new XYZ(p.X, p.Y, z - (t == null ? 0 : t.AsDouble())))));
        }
    }

    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Section, Elevation, Schedule }
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public class OverrideGraphicSettings
    {
        public bool Halftone { get; private set; }
        public ViewDetailLevel DetailLevel { get; private set; }
        public int Transparency { get; private set; }
        public OverrideGraphicSettings SetHalftone(bool halftone) { Halftone = halftone; return this; }
        public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel) { DetailLevel = detailLevel; return this; }
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100) throw new ArgumentOutOfRangeException("transparency");
            Transparency = transparency; return this;
        }
    }

    /// <summary>A view: what it hides and the graphic overrides it applies.</summary>
    public class View : Element
    {
        internal readonly HashSet<ElementId> Hidden = new HashSet<ElementId>();
        internal readonly HashSet<ElementId> HiddenCategories = new HashSet<ElementId>();
        internal readonly Dictionary<ElementId, OverrideGraphicSettings> CategoryOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        internal readonly Dictionary<ElementId, OverrideGraphicSettings> ElementOverrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Views); }
        public DisplayStyle DisplayStyle { get; set; }

        internal bool IsHidden(ElementId id)
        {
            Element e = Document.GetElement(id);
            return Hidden.Contains(id) || (e != null && e.Category != null && HiddenCategories.Contains(e.Category.Id));
        }
        public void HideElements(ICollection<ElementId> elementIdSet) { foreach (var id in elementIdSet) Hidden.Add(id); }
        public void UnhideElements(ICollection<ElementId> elementIdSet) { foreach (var id in elementIdSet) Hidden.Remove(id); }
        public void SetVisibility(Category category, bool visible)
        {
            if (visible) HiddenCategories.Remove(category.Id); else HiddenCategories.Add(category.Id);
        }
        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrideGraphicSettings) { CategoryOverrides[categoryId] = overrideGraphicSettings; }
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings) { ElementOverrides[elementId] = overrideGraphicSettings; }
    }

    public class View3D : View
    {
        /// <summary>
        /// Nothing in this stub locks a view, so IsLocked is always false and Unlock has nothing to
        /// undo.
        /// </summary>
        public bool IsLocked { get; private set; }
        public void Unlock() { IsLocked = false; }

        /// <summary>A new isometric 3D view of the given 3D view family type.</summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            var vft = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (vft == null || vft.ViewFamily != ViewFamily.ThreeDimensional) throw new ArgumentException("viewFamilyTypeId is not a 3D view family type.");
            return document.Add(new View3D { Name = "{3D}", TypeId = viewFamilyTypeId });
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_Rooms); }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        internal override void OnAdded() { DefaultCategory(BuiltInCategory.OST_MEPSpaces); }
    }
}
