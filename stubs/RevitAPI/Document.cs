// Stand-in for the Revit API (the host application), not Revit itself: plain in-memory types with
// the members the add-in calls, so it builds and runs without Revit. This file: the document and
// its element store, transactions, failure handling and the element collector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public string Username { get; set; }
        public string VersionName { get; set; }
        public string VersionBuild { get; set; }
        /// <summary>
        /// Both version strings are fixed here, whereas Revit reports the version and build that is
        /// running.
        /// </summary>
        public Application() { Username = Environment.UserName; VersionName = "Revit API stand-in 2020"; VersionBuild = "0.0.0.0"; }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A model held in memory: elements by ElementId and UniqueId. Tests and the example build it
    /// with Add; the add-in reads it and changes it inside transactions.
    /// </summary>
    public class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();
        private readonly Dictionary<string, Element> _byUid = new Dictionary<string, Element>();
        private readonly Dictionary<string, ElementId> _paramIds = new Dictionary<string, ElementId>();
        private int _nextId = 100000;
        private bool _isFamily;
        internal readonly Dictionary<BuiltInCategory, Category> Categories = new Dictionary<BuiltInCategory, Category>();
        internal readonly List<ElementId> Selection = new List<ElementId>();
        internal Transaction OpenTransaction;
        internal readonly Guid DocGuid = Guid.NewGuid();
        internal static readonly List<WeakReference> Open = new List<WeakReference>();

        /// <summary>
        /// Revit has no public Document constructor; there a document comes from the application
        /// creating or opening a file. Here any path, even null, gives a model holding only project
        /// information, a 3D view type and a floor type.
        /// </summary>
        public Document(string pathName)
        {
            PathName = pathName ?? string.Empty;
            Application = new ApplicationServices.Application();
            Create = new Creation.ItemFactory(this);
            ProjectInformation = Add(new ProjectInfo());
            // What every new model holds besides: a 3D view type and a one-layer floor type.
            Add(new ViewFamilyType { Name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
            Add(new FloorType { Name = "Generic - 12\"", FamilyName = "Floor", Structure = CompoundStructure.Create(1.0) });
            lock (Open) Open.Add(new WeakReference(this));
        }

        public string PathName { get; set; }
        /// <summary>File name without folder or extension (paths may use either slash).</summary>
        internal string Title { get { return System.IO.Path.GetFileNameWithoutExtension(PathName.Substring(PathName.LastIndexOfAny(new[] { '\\', '/' }) + 1)); } }
        public ApplicationServices.Application Application { get; private set; }
        public Creation.ItemFactory Create { get; private set; }
        public ProjectInfo ProjectInformation { get; private set; }
        public Family OwnerFamily { get; private set; }

        /// <summary>A family document owns a Family element, named after the file.</summary>
        public bool IsFamilyDocument
        {
            get { return _isFamily; }
            set
            {
                _isFamily = value;
                if (value && OwnerFamily == null) OwnerFamily = Add(new Family { Name = Title });
            }
        }

        /// <summary>Puts an element into the document: gives it an Id, a UniqueId and default category.</summary>
        public T Add<T>(T element) where T : Element
        {
            // Add, and every other change in this stub, works with no transaction open. Revit
            // throws when a document is modified outside a transaction, so a missing Start goes
            // unnoticed here.
            if (element.Document != null) throw new InvalidOperationException("The element already belongs to a document.");
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
            element.OnAdded();
            _elements.Add(element);
            _byId[element.Id.IntegerValue] = element;
            _byUid[element.UniqueId] = element;
            return element;
        }

        public Element GetElement(ElementId id)
        {
            Element e;
            return id != null && _byId.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        public Element GetElement(string uniqueId)
        {
            Element e;
            return uniqueId != null && _byUid.TryGetValue(uniqueId, out e) ? e : null;
        }

        internal IEnumerable<Element> Elements { get { return _elements; } }

        /// <summary>One parameter id per user parameter name in the document.</summary>
        internal ElementId ParamId(string name)
        {
            ElementId id;
            if (!_paramIds.TryGetValue(name, out id))
            {
                id = new ElementId(_nextId++);
                _paramIds[name] = id;
            }
            return id;
        }

        internal Snapshot TakeSnapshot() { return new Snapshot(this); }

        /// <summary>The document state a transaction restores when it is rolled back.</summary>
        internal class Snapshot
        {
            private readonly Document _doc;
            private readonly List<Element> _elements;
            private readonly Dictionary<Element, Element.State> _states = new Dictionary<Element, Element.State>();
            public Snapshot(Document doc)
            {
                _doc = doc;
                _elements = doc._elements.ToList();
                foreach (Element e in _elements) _states[e] = e.Save();
            }
            public void Restore()
            {
                _doc._elements.Clear(); _doc._byId.Clear(); _doc._byUid.Clear();
                foreach (Element e in _elements)
                {
                    _doc._elements.Add(e);
                    _doc._byId[e.Id.IntegerValue] = e;
                    _doc._byUid[e.UniqueId] = e;
                    e.Load(_states[e]);
                }
            }
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

    /// <summary>
    /// One open transaction per document. RollBack (or disposing an uncommitted transaction) undoes
    /// element additions and deletions and parameter and storage changes made since Start.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        private Document.Snapshot _snapshot;
        private FailureHandlingOptions _failureOptions = new FailureHandlingOptions();

        public Transaction(Document document, string name) { _doc = document; Name = name; }
        public Transaction(Document document) : this(document, string.Empty) { }
        public string Name { get; set; }
        private TransactionStatus Status;

        /// <summary>
        /// Start accepts the empty name that the one-argument constructor sets, while Revit throws
        /// when a transaction is started without a name.
        /// </summary>
        public TransactionStatus Start()
        {
            if (Status == TransactionStatus.Started) throw new InvalidOperationException("The transaction has already been started.");
            if (_doc.OpenTransaction != null) throw new InvalidOperationException("Another transaction is already open in the document.");
            _snapshot = _doc.TakeSnapshot();
            _doc.OpenTransaction = this;
            Status = TransactionStatus.Started;
            return Status;
        }

        public TransactionStatus Commit()
        {
            if (Status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            var pre = _failureOptions.Preprocessor;
            if (pre != null)
            {
                FailureProcessingResult r = pre.PreprocessFailures(new FailuresAccessor(_doc));
                if (r == FailureProcessingResult.ProceedWithRollBack) return RollBack();
            }
            _doc.OpenTransaction = null;
            _snapshot = null;
            Status = TransactionStatus.Committed;
            return Status;
        }

        public TransactionStatus RollBack()
        {
            if (Status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            _snapshot.Restore();
            _doc.OpenTransaction = null;
            _snapshot = null;
            Status = TransactionStatus.RolledBack;
            return Status;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() { return _failureOptions.Copy(); }
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { _failureOptions = options.Copy(); }

        public void Dispose() { if (Status == TransactionStatus.Started) RollBack(); }
    }

    /// <summary>Groups transactions; RollBack undoes everything committed inside the group.</summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document _doc;
        private Document.Snapshot _snapshot;
        public TransactionGroup(Document document, string name) { _doc = document; Name = name; }
        public TransactionGroup(Document document) : this(document, string.Empty) { }
        public string Name { get; set; }
        private TransactionStatus Status;

        public TransactionStatus Start()
        {
            if (Status == TransactionStatus.Started) throw new InvalidOperationException("The group has already been started.");
            if (_doc.OpenTransaction != null) throw new InvalidOperationException("A transaction is open in the document.");
            _snapshot = _doc.TakeSnapshot();
            Status = TransactionStatus.Started;
            return Status;
        }

        private TransactionStatus End(TransactionStatus s)
        {
            if (Status != TransactionStatus.Started) throw new InvalidOperationException("The group has not been started.");
            if (_doc.OpenTransaction != null) throw new InvalidOperationException("A transaction inside the group is still open.");
            if (s == TransactionStatus.RolledBack) _snapshot.Restore();
            _snapshot = null;
            Status = s;
            return s;
        }
        public TransactionStatus Commit() { return End(TransactionStatus.Committed); }
        public TransactionStatus RollBack() { return End(TransactionStatus.RolledBack); }
        public void Dispose()
        {
            if (Status != TransactionStatus.Started) return;
            if (_doc.OpenTransaction != null) _doc.OpenTransaction.Dispose();
            RollBack();
        }
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
        internal FailureHandlingOptions Copy() { return new FailureHandlingOptions { Preprocessor = Preprocessor }; }
    }

    /// <summary>The warnings raised in a transaction (the stand-in raises none of its own).</summary>
    public class FailuresAccessor
    {
        internal readonly List<string> Warnings = new List<string>();
        /// <summary>
        /// The document argument is ignored, and nothing here adds warnings, so DeleteAllWarnings
        /// only clears an empty list. In Revit the accessor holds the failures the transaction
        /// raised.
        /// </summary>
        internal FailuresAccessor(Document doc) { }
        public void DeleteAllWarnings() { Warnings.Clear(); }
    }

    public abstract class ElementFilter
    {
        internal abstract bool PassesFilter(Element element);
    }

    public class ElementLevelFilter : ElementFilter
    {
        private readonly ElementId _level;
        public ElementLevelFilter(ElementId levelId) { _level = levelId; }
        internal override bool PassesFilter(Element element) { return element.LevelId == _level; }
    }

    /// <summary>
    /// Filters the elements of a document (or of those visible in one view). Each call narrows this
    /// same collector and returns it.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _doc;
        private readonly ElementId _viewId;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { _doc = document; }
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _doc = document;
            _viewId = viewId;
            View v = document.GetElement(viewId) as View;
            if (v == null) throw new ArgumentException("viewId is not a view.");
            // A view shows the model elements it does not hide (no types, views, levels, materials,
            // systems or the project information).
            _filters.Add(e => !(e is ElementType || e is View || e is ProjectInfo || e is Level || e is Material || e is Family || e is MEPSystem)
                && e.Category != null && !v.IsHidden(e.Id));
        }

        private FilteredElementCollector Where(Func<Element, bool> f) { _filters.Add(f); return this; }
        public FilteredElementCollector OfClass(Type type) { return Where(e => type.IsInstanceOfType(e)); }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { return OfCategoryId(new ElementId(category)); }
        public FilteredElementCollector OfCategoryId(ElementId categoryId) { return Where(e => e.Category != null && e.Category.Id == categoryId); }
        public FilteredElementCollector WhereElementIsElementType() { return Where(e => e is ElementType); }
        public FilteredElementCollector WhereElementIsNotElementType() { return Where(e => !(e is ElementType)); }
        public FilteredElementCollector WherePasses(ElementFilter filter) { return Where(filter.PassesFilter); }
        public IList<Element> ToElements() { return this.ToList(); }

        public IEnumerator<Element> GetEnumerator()
        {
            // With no filter added, this yields every element of the document, whereas Revit
            // throws when a collector with no filter applied is iterated.
            return _doc.Elements.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class ItemFactory
    {
        private readonly Document _doc;
        internal ItemFactory(Document doc) { _doc = doc; }

        /// <summary>A floor of the given type on the level, outlined by the curves.</summary>
        public Floor NewFloor(CurveArray profile, FloorType floorType, Level level, bool structural)
        {
            if (profile == null || profile.Count == 0) throw new ArgumentException("The profile is empty.");
            if (floorType == null || level == null) throw new ArgumentNullException(floorType == null ? "floorType" : "level");
            // The structural argument is ignored, so the floor is the same either way; in Revit,
            // true makes a structural floor.
            var f = _doc.Add(new Floor(profile) { Name = floorType.Name, LevelId = level.Id, TypeId = floorType.Id });
            var cs = floorType.GetCompoundStructure();
            f.AddParameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, StorageType.Double, cs == null ? 0.0 : cs.GetWidth(), UnitType.UT_Length);
            return f;
        }
    }
}
