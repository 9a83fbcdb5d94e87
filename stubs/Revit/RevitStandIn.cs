// Stand-in for the Revit host (its .NET API), so the MiteRix Revit add-in builds and runs here:
// only the types and members the add-in calls, with simple in-memory behaviour. A document holds
// its elements; one transaction at a time may change it (changes are not undone on roll back);
// point picks answer with the points a test or example queued on the document, else are cancelled;
// raised external events run on the next idle tick.
using System.Collections;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }
    public class TransactionAttribute(TransactionMode mode) : Attribute { public TransactionMode Mode => mode; }
    public class RegenerationAttribute(RegenerationOption option) : Attribute { public RegenerationOption Option => option; }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException(string message) : Exception(message);
    public class OperationCanceledException(string message) : Exception(message);
}

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
    public enum ElementTypeGroup { TextNoteType }
    public enum HorizontalTextAlignment { Left, Center, Right }
    public enum CategoryType { Model, Annotation }
    public enum BuiltInCategory { OST_Walls = -2000011, OST_Floors = -2000032 }
    public enum ViewType { FloorPlan, CeilingPlan, AreaPlan, EngineeringPlan, Elevation, Section, Detail, DraftingView, DrawingSheet, ThreeD, Schedule }
    public enum SectionType { Header, Body }
    public enum ScheduleFieldType { Instance }

    public record ElementId(long Value) { public override string ToString() => Value.ToString(); }
    public record XYZ(double X, double Y, double Z);
    public class ElementSet { }

    public class Document
    {
        internal readonly List<Element> Elements = new();
        internal long NextId = 1;
        internal bool InTransaction;
        private readonly ElementType _textNoteType;

        /// <summary>A new project: its project information, a text note type and a floor plan as active view.</summary>
        public Document(string pathName)
        {
            PathName = pathName;
            Title = Path.GetFileNameWithoutExtension(pathName);
            ProjectInformation = new ProjectInfo(this);
            _textNoteType = new ElementType(this) { Name = "Text" };
            ActiveView = new View(this, ViewType.FloorPlan) { Name = "Level 1" };
        }

        public string PathName { get; }
        public string Title { get; }
        public bool IsReadOnly { get; set; }
        public ProjectInfo ProjectInformation { get; }
        public View ActiveView { get; set; }
        /// <summary>Stand-in: the points the user will pick, in order.</summary>
        public Queue<XYZ> PickedPoints { get; } = new();

        public Element GetElement(ElementId id) => Elements.FirstOrDefault(e => e.Id == id);
        /// <summary>
        /// Returns only the id it was given, whether or not an element had it; Revit's Delete also
        /// lists the dependent elements it removes along with it.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            Elements.RemoveAll(e => e.Id == id);
            return new List<ElementId> { id };
        }
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) => _textNoteType.Id;

        internal void CheckModifiable()
        {
            if (!InTransaction) throw new Exceptions.InvalidOperationException("Attempt to modify the model outside of a transaction.");
        }
    }

    public class Transaction(Document document, string name = null) : IDisposable
    {
        private TransactionStatus _status;
        public string Name { get; private set; } = name;

        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            if (document.IsReadOnly || document.InTransaction)
                throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted: the document is read-only or another transaction is open.");
            document.InTransaction = true;
            return _status = TransactionStatus.Started;
        }
        public TransactionStatus Commit() => End(TransactionStatus.Committed);
        public TransactionStatus RollBack() => End(TransactionStatus.RolledBack);
        public TransactionStatus GetStatus() => _status;
        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }

        private TransactionStatus End(TransactionStatus status)
        {
            if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            document.InTransaction = false;
            return _status = status;
        }
    }

    public class SubTransaction(Document document) : IDisposable
    {
        public TransactionStatus Start()
        {
            if (!document.InTransaction) throw new Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            return TransactionStatus.Started;
        }
        /// <summary>
        /// Returns Committed without checking that Start ran; Revit throws when a sub-transaction
        /// that was not started is committed.
        /// </summary>
        public TransactionStatus Commit() => TransactionStatus.Committed;
        public void Dispose() { }
    }

    public class Element
    {
        private readonly Dictionary<Guid, Entity> _entities = new();

        public Element(Document document)
        {
            Document = document;
            Id = new ElementId(document.NextId++);
            document.Elements.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string Name { get; set; }
        public Category Category { get; set; }
        public ElementId OwnerViewId { get; set; }
        public List<Parameter> Parameters { get; } = new();
        public IList<Parameter> GetParameters(string name) => Parameters.Where(p => p.Definition.Name == name).ToList();

        /// <summary>As in Revit, an element without data of the schema gives an empty entity.</summary>
        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var entity) ? entity : new Entity();
        public void SetEntity(Entity entity) { Document.CheckModifiable(); _entities[entity.SchemaGUID] = entity; }
        public void DeleteEntity(Schema schema) { Document.CheckModifiable(); _entities.Remove(schema.GUID); }
    }

    public class ElementType(Document document) : Element(document);

    public class ProjectInfo(Document document) : Element(document)
    {
        public string Address { get; set; }
    }

    public class View(Document document, ViewType viewType) : Element(document)
    {
        public ViewType ViewType => viewType;
    }

    public class Parameter(string name)
    {
        private string _value;
        public ElementId Id { get; } = new(-1);
        public Definition Definition { get; } = new(name);
        /// <summary>
        /// Stores any string and returns true, even outside a transaction; Revit throws when the
        /// model is changed with no open transaction, and refuses values for read-only parameters
        /// or of another storage type.
        /// </summary>
        public bool Set(string value) { _value = value; return true; }
        public string AsString() => _value;
        /// <summary>
        /// Gives the raw stored string; Revit formats the value with the document's units.
        /// </summary>
        public string AsValueString() => _value;
    }

    public class Definition(string name) { public string Name => name; }

    public class Category
    {
        public ElementId Id { get; init; }
        public string Name { get; init; }
        public CategoryType CategoryType { get; init; }
        public bool HasMaterialQuantities { get; init; }

        public static Category GetCategory(Document document, BuiltInCategory category) =>
            new() { Id = new ElementId((long)category), Name = category.ToString(), CategoryType = CategoryType.Model, HasMaterialQuantities = true };
    }

    public class TextNoteOptions(ElementId typeId)
    {
        public ElementId TypeId => typeId;
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public double Rotation { get; set; }
    }

    public class TextElement(Document document) : Element(document)
    {
        public string Text { get; set; }
        public XYZ Coord { get; set; }
        /// <summary>
        /// Fixed limits whatever the document and type; in Revit these limits depend on the text
        /// note type.
        /// </summary>
        public static double GetMinimumAllowedWidth(Document document, ElementId typeId) => 0.01;
        public static double GetMaximumAllowedWidth(Document document, ElementId typeId) => 10;
    }

    public class TextNote(Document document) : TextElement(document)
    {
        /// <summary>
        /// The width and the options (type, alignment, rotation) are ignored here, and no width
        /// range is checked; Revit applies them and throws when the width lies outside the allowed
        /// range.
        /// </summary>
        public static TextNote Create(Document document, ElementId viewId, XYZ position, double width, string text, TextNoteOptions options)
        {
            document.CheckModifiable();
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("The text of a text note must not be empty.", nameof(text));
            return new TextNote(document) { OwnerViewId = viewId, Coord = position, Text = text };
        }
    }

    public class ElementClassFilter(Type type)
    {
        internal bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;
        public FilteredElementCollector(Document document) { _elements = document.Elements.ToList(); }
        /// <summary>The elements owned by the view, e.g. a schedule's key rows.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) { _elements = document.Elements.Where(e => e.OwnerViewId == viewId).ToList(); }
        /// <summary>
        /// Without a call to this or another filter, the collector here lists every element; Revit
        /// throws when a collector with no filter applied is iterated.
        /// </summary>
        public FilteredElementCollector WherePasses(ElementClassFilter filter) { _elements = _elements.Where(filter.Passes); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _elements = _elements.Where(e => e is not ElementType); return this; }
        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A key schedule: its body has the column headings (unless hidden), a blank row, then one row per key element.</summary>
    public class ViewSchedule : View
    {
        private ViewSchedule(Document document, ElementId categoryId) : base(document, ViewType.Schedule)
        {
            Definition = new ScheduleDefinition { IsKeySchedule = true, CategoryId = categoryId };
        }

        public ScheduleDefinition Definition { get; }
        public TableData GetTableData() => new(this);

        public static ViewSchedule CreateKeySchedule(Document document, ElementId categoryId)
        {
            document.CheckModifiable();
            return new ViewSchedule(document, categoryId);
        }
    }

    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> _fields = new();
        public bool IsKeySchedule { get; init; }
        public bool ShowHeaders { get; set; } = true;
        public ElementId CategoryId { get; init; }
        public void ClearFields() => _fields.Clear();
        /// <summary>
        /// Two fixed fields whatever the schedule's category; Revit offers the fields that the
        /// category can schedule.
        /// </summary>
        public IList<SchedulableField> GetSchedulableFields() => new List<SchedulableField> { new("Key Name"), new("Comments") };
        public ScheduleField AddField(SchedulableField field)
        {
            var added = new ScheduleField { ColumnHeading = field.Name };
            _fields.Add(added);
            return added;
        }
        public ScheduleField GetField(int index) => _fields[index];
    }

    public record SchedulableField(string Name);

    public class ScheduleField
    {
        public string ColumnHeading { get; set; }
        public double GridColumnWidth { get; set; }
        public ElementId ParameterId { get; } = new(-1);
        public ScheduleFieldType FieldType => ScheduleFieldType.Instance;
    }

    public class TableData(ViewSchedule schedule)
    {
        /// <summary>
        /// The section type is ignored, so the header gives the body's rows; in Revit the header
        /// section has its own rows.
        /// </summary>
        public TableSectionData GetSectionData(SectionType sectionType) => new(schedule);
    }

    public class TableSectionData(ViewSchedule schedule)
    {
        private int HeadingRows => (schedule.Definition.ShowHeaders ? 1 : 0) + 1;
        private List<Element> KeyRows => new FilteredElementCollector(schedule.Document, schedule.Id).ToList();

        public int FirstRowNumber => 0;
        public int NumberOfRows => HeadingRows + KeyRows.Count;

        public void InsertRow(int index)
        {
            schedule.Document.CheckModifiable();
            var row = new Element(schedule.Document) { OwnerViewId = schedule.Id, Name = "" };
            row.Parameters.Add(new Parameter("Key Name"));
            row.Parameters.Add(new Parameter("Comments"));
        }

        public void RemoveRow(int index)
        {
            schedule.Document.CheckModifiable();
            schedule.Document.Elements.Remove(KeyRows[index - HeadingRows]);
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpeningEventArgs(string pathName) : EventArgs { public string PathName => pathName; }
    public class DocumentOpenedEventArgs(Document document) : EventArgs { public Document Document => document; }
    public class DocumentClosingEventArgs(Document document) : EventArgs { public Document Document => document; }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class SchemaBuilder(Guid guid)
    {
        private readonly List<Field> _fields = new();
        private string _name;
        /// <summary>
        /// Access levels, documentation and vendor id are dropped, so reading and writing are never
        /// restricted; Revit stores them with the schema and enforces the access levels.
        /// </summary>
        public void SetReadAccessLevel(AccessLevel level) { }
        public void SetWriteAccessLevel(AccessLevel level) { }
        public void SetSchemaName(string name) => _name = name;
        public void SetDocumentation(string documentation) { }
        public void SetVendorId(string vendorId) { }
        public void AddSimpleField(string name, Type valueType) => _fields.Add(new Field(name, valueType));
        /// <summary>As in Revit, a schema is built once per session; building it again throws.</summary>
        public Schema Finish() => Schema.Registered.TryAdd(guid, new(guid, _name, _fields)) ? Schema.Registered[guid]
            : throw new Exceptions.InvalidOperationException("A schema with this GUID already exists.");
    }

    public class Schema(Guid guid, string name, List<Field> fields)
    {
        internal static readonly Dictionary<Guid, Schema> Registered = new();
        public static Schema Lookup(Guid guid) => Registered.GetValueOrDefault(guid);
        public Guid GUID => guid;
        public string SchemaName => name;
        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
    }

    public record Field(string FieldName, Type ValueType);

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new();
        /// <summary>An empty entity, as Revit gives for an element without data of a schema.</summary>
        public Entity() { }
        public Entity(Schema schema) { SchemaGUID = schema.GUID; }
        public Guid SchemaGUID { get; }
        public T Get<T>(Field field) => _values.TryGetValue(field.FieldName, out var value) ? (T)value : default;
        public void Set<T>(Field field, T value) => _values[field.FieldName] = value;
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public string VersionName => "Revit 2026 (stand-in)";
        public string VersionNumber => "2026";
        public string VersionBuild => "stand-in";
        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        internal void Open(Document document)
        {
            DocumentOpening?.Invoke(this, new DocumentOpeningEventArgs(document.PathName));
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }

        internal void Close(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
    public class ViewActivatedEventArgs(Document document) : EventArgs { public Document Document => document; }
    public class ApplicationClosingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }
    public enum DockPosition { Left, Right, Top, Bottom }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IControllableDropHandler
    {
        bool CanExecute(UIDocument document, object data, ElementId dropViewId);
        void Execute(UIDocument document, object data);
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; init; }
    }

    /// <summary>Raised events wait for the host's next idle tick, where their handlers run.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> Raised = new();
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);
        /// <summary>
        /// Returns nothing; Revit's Raise returns an ExternalEventRequest saying whether the
        /// request was accepted, is pending or was denied.
        /// </summary>
        public void Raise() { if (!Raised.Contains(this)) Raised.Add(this); }

        internal static void RunRaised(UIApplication application)
        {
            var raised = Raised.ToList();
            Raised.Clear();
            raised.ForEach(e => e._handler.Execute(application));
        }
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new();

        public ControlledApplication ControlledApplication { get; } = new();
        /// <summary>Stand-in: the session's UI application, as event senders and commands get it.</summary>
        public UIApplication UIApplication { get; } = new();
        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName)) throw new ArgumentException("The tab already exists.", nameof(tabName));
            _tabs[tabName] = new();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            // Panel names are not checked for duplicates; Revit rejects a panel name already used
            // on the tab.
            _tabs[tabName].Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => _tabs[tabName];

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            var data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            UIApplication.Panes[id] = new DockablePane { Shown = data.VisibleByDefault };
        }

        /// <summary>Stand-in: the user opens a model, which becomes the active document and view.</summary>
        public void OpenDocument(Document document)
        {
            ControlledApplication.Open(document);
            UIApplication.ActiveUIDocument = new UIDocument(document);
            ViewActivated?.Invoke(UIApplication, new ViewActivatedEventArgs(document));
        }

        /// <summary>Stand-in: one idle tick, then the external events raised so far run.</summary>
        public void Idle()
        {
            Idling?.Invoke(UIApplication, new IdlingEventArgs());
            ExternalEvent.RunRaised(UIApplication);
        }

        /// <summary>Stand-in: Revit closes; each open document is closed first.</summary>
        public void Close()
        {
            if (UIApplication.ActiveUIDocument != null) ControlledApplication.Close(UIApplication.ActiveUIDocument.Document);
            ApplicationClosing?.Invoke(UIApplication, new ApplicationClosingEventArgs());
        }
    }

    public class UIApplication
    {
        internal readonly Dictionary<DockablePaneId, DockablePane> Panes = new();
        public UIDocument ActiveUIDocument { get; set; }
        public DockablePane GetDockablePane(DockablePaneId id) => Panes.GetValueOrDefault(id);
    }

    public class UIDocument(Document document)
    {
        public Document Document => document;
        public View ActiveView => document.ActiveView;
        public Selection Selection { get; } = new(document);
    }

    public class Selection(Document document)
    {
        /// <summary>Answers with the next queued point; with none queued the user cancels, as with Esc.</summary>
        public XYZ PickPoint(string statusPrompt) =>
            document.PickedPoints.Count > 0 ? document.PickedPoints.Dequeue() : throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
    }

    public record DockablePaneId(Guid Guid);

    public class DockablePane
    {
        internal bool Shown;
        public bool IsShown() => Shown;
        public void Show() => Shown = true;
        public void Hide() => Shown = false;
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public class DockablePaneProviderData
    {
        /// <summary>The pane's WPF content; kept as an object, since the stand-in shows nothing.</summary>
        public object FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
        public bool VisibleByDefault { get; set; }
    }

    public class PushButtonData(string name, string text, string assemblyName, string className)
    {
        public string Name => name;
        public string Text => text;
        public string AssemblyName => assemblyName;
        public string ClassName => className;
        public string ToolTip { get; set; }
    }

    public class RibbonItem
    {
        public string Name { get; init; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        public string AssemblyName { get; init; }
        public string ClassName { get; init; }

        /// <summary>Stand-in for a click: like Revit, creates the button's command class and runs it.</summary>
        public Result Press(UIApplication application)
        {
            var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(AssemblyName).GetType(ClassName, true));
            string message = null;
            var result = command.Execute(new ExternalCommandData { Application = application }, ref message, new ElementSet());
            if (result == Result.Failed) TaskDialog.Show("Error", message);
            return result;
        }
    }

    public class RibbonPanel(string name)
    {
        private readonly List<RibbonItem> _items = new();
        public string Name => name;
        public IList<RibbonItem> GetItems() => _items;

        public RibbonItem AddItem(PushButtonData data)
        {
            var button = new PushButton { Name = data.Name, ItemText = data.Text, ToolTip = data.ToolTip, AssemblyName = data.AssemblyName, ClassName = data.ClassName };
            _items.Add(button);
            return button;
        }
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Writes to the console and returns at once; Revit shows a modal dialog and returns a
        /// TaskDialogResult for the button the user chose.
        /// </summary>
        public static void Show(string title, string mainInstruction) => Console.WriteLine($"[{title}] {mainInstruction}");
    }
}
