// Stand-in for the AutoCAD host (its .NET API), so the MiteRix AutoCAD plug-in builds and runs here:
// only the types and members the plug-in calls, with simple in-memory behaviour. A drawing's
// database holds the objects added to it; prompts answer with the points a test or example queued.
using System.Collections;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags { Modal = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) => GlobalName = globalName;
        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new();
        /// <summary>
        /// Fixed at 26.0 here, whereas AutoCAD reports the version of the product that is running.
        /// </summary>
        public static Version Version { get; } = new(26, 0);
        public static event EventHandler Idle;

        /// <summary>No system variables are kept here.</summary>
        public static object GetSystemVariable(string name) => null;

        /// <summary>One idle tick, as AutoCAD raises while it waits for input.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) => Document = document;
        public Document Document { get; }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }
        public event EventHandler<DocumentCollectionEventArgs> DocumentCreated, DocumentActivated, DocumentToBeDestroyed;

        /// <summary>Opens a new empty drawing and makes it the active one.</summary>
        public Document Add(string name)
        {
            // The argument becomes the drawing's name here; in AutoCAD it names the template file
            // the new drawing is based on.
            var document = new Document(name);
            DocumentCreated?.Invoke(this, new(document));
            MdiActiveDocument = document;
            DocumentActivated?.Invoke(this, new(document));
            return document;
        }

        /// <summary>Closes a drawing without saving it.</summary>
        public void Close(Document document)
        {
            DocumentToBeDestroyed?.Invoke(this, new(document));
            if (MdiActiveDocument == document)
                MdiActiveDocument = null;
        }
    }

    public class Document
    {
        public Document(string name) => Name = name;
        public string Name { get; }
        public Database Database { get; } = new();
        public Editor Editor { get; } = new();

        /// <summary>
        /// Runs the named command (an optional leading '.', ended by a space) at once, as AutoCAD does
        /// when its command line is free; commands are the [CommandMethod]s of the loaded plug-ins.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // Trim drops an ending space or newline, so a string without one runs here too, and
            // the three flags are ignored; AutoCAD feeds the string to its command line as typed,
            // where a command starts only once a space or Enter ends it.
            var name = command.Trim().TrimStart('.');
            var standIn = typeof(Document).Assembly.GetName().Name;
            var method = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == standIn))
                .SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods())
                .FirstOrDefault(m => string.Equals(m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName, name, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                Editor.WriteMessage($"\nUnknown command \"{name}\".\n");
                return;
            }
            method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel }

    public class PromptPointResult
    {
        public PromptStatus Status { get; init; }
        public Point3d Value { get; init; }
    }

    public class PromptCornerOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) => Message = message;
        public string Message { get; }
        public bool AllowNone { get; set; }
        public bool UseDashedLine { get; set; }
    }

    public class EditorUserInteraction { }

    public class Editor
    {
        /// <summary>The points the user will pick, in order; with none left a prompt is cancelled.</summary>
        public Queue<Point3d> PickedPoints { get; } = new();

        /// <summary>What the command line has shown.</summary>
        public List<string> Messages { get; } = new();

        public void WriteMessage(string message) => Messages.Add(message);
        public PromptPointResult GetPoint(string message) => Pick(message);
        public PromptPointResult GetCorner(PromptCornerOptions options) => Pick(options.Message);

        private PromptPointResult Pick(string message)
        {
            WriteMessage(message);
            return PickedPoints.TryDequeue(out var point)
                ? new() { Status = PromptStatus.OK, Value = point }
                : new() { Status = PromptStatus.Cancel };
        }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public readonly record struct Point3d(double X, double Y, double Z);
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum DxfCode { Text = 1 }
    public enum AttachmentPoint { TopLeft = 1 }
    public enum CellAlignment { MiddleLeft = 4 }

    /// <summary>An object's id; here it simply holds the object.</summary>
    public readonly struct ObjectId
    {
        internal ObjectId(DBObject target) => Target = target;
        internal DBObject Target { get; }
        public static ObjectId Null => default;
        public bool IsNull => Target == null;
        public bool IsValid => Target != null;
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId => new(this);
        public bool IsErased { get; private set; }
        public void Erase() => IsErased = true;
        public void Dispose() { }
    }

    public class DBDictionary : DBObject, IEnumerable
    {
        private readonly Dictionary<string, DBObject> _entries = new(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string key) => _entries.TryGetValue(key, out var value) && !value.IsErased;
        public ObjectId GetAt(string key) => _entries[key].ObjectId;
        public ObjectId SetAt(string key, DBObject value) => (_entries[key] = value).ObjectId;
        public IEnumerator GetEnumerator() => _entries.Where(e => !e.Value.IsErased)
            .Select(e => new DBDictionaryEntry(e.Key, e.Value.ObjectId)).GetEnumerator();
    }

    public readonly record struct DBDictionaryEntry(string Key, ObjectId Value);

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class ResultBuffer : IDisposable
    {
        private readonly TypedValue[] _values;
        public ResultBuffer(params TypedValue[] values) => _values = values;
        public IEnumerator<TypedValue> GetEnumerator() => ((IEnumerable<TypedValue>)_values).GetEnumerator();
        public void Dispose() { }
    }

    public readonly struct TypedValue
    {
        public TypedValue(int typeCode, object value) => (TypeCode, Value) = ((short)typeCode, value);
        public short TypeCode { get; }
        public object Value { get; }
    }

    /// <summary>A new drawing: its named-object, layout ("Model" only) and table style ("Standard") dictionaries.</summary>
    public class Database
    {
        internal readonly DBDictionary Layouts = new(), TableStyles = new();
        internal readonly LayoutManager LayoutManager;

        public Database()
        {
            Layouts.SetAt("Model", new Layout { BlockTableRecordId = new BlockTableRecord().ObjectId });
            Tablestyle = TableStyles.SetAt("Standard", new DBObject());
            LayoutManager = new LayoutManager(this) { CurrentLayout = "Model" };
        }

        public TransactionManager TransactionManager { get; } = new();
        public ObjectId NamedObjectsDictionaryId { get; } = new DBDictionary().ObjectId;
        public ObjectId LayoutDictionaryId => Layouts.ObjectId;
        public ObjectId TableStyleDictionaryId => TableStyles.ObjectId;
        public ObjectId Tablestyle { get; }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new();
    }

    /// <summary>Changes go straight into the drawing's objects; Commit only ends the transaction.</summary>
    public class Transaction : IDisposable
    {
        /// <summary>
        /// The open mode is ignored, so an object opened ForRead can be changed here; AutoCAD
        /// raises an error when an object not opened for write is modified.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Target ?? throw new ArgumentNullException(nameof(id));
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        /// <summary>
        /// Disposing without Commit keeps every change here, whereas AutoCAD aborts an uncommitted
        /// transaction and rolls its changes back.
        /// </summary>
        public void Dispose() { }
    }

    public class Entity : DBObject
    {
        /// <summary>
        /// Sets nothing here; AutoCAD gives the entity the drawing's current defaults, such as its
        /// layer and color.
        /// </summary>
        public void SetDatabaseDefaults(Database database) { }
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> _entities = new();
        public ObjectId AppendEntity(Entity entity)
        {
            _entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }
        public IEnumerator<ObjectId> GetEnumerator() => _entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Layout : DBObject
    {
        public ObjectId BlockTableRecordId { get; init; }
    }

    public class LayoutManager
    {
        private readonly Database _database;
        internal LayoutManager(Database database) => _database = database;

        /// <summary>The layouts of the active drawing.</summary>
        public static LayoutManager Current => ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database.LayoutManager;
        public string CurrentLayout { get; set; }
        public ObjectId GetLayoutId(string name) => _database.Layouts.Contains(name) ? _database.Layouts.GetAt(name) : ObjectId.Null;
        public ObjectId CreateLayout(string name) => _database.Layouts.SetAt(name, new Layout { BlockTableRecordId = new BlockTableRecord().ObjectId });
    }

    public class MText : Entity
    {
        public AttachmentPoint Attachment { get; set; }
        public Point3d Location { get; set; }
        public double TextHeight { get; set; }
        public double Width { get; set; }
        public string Contents { get; set; }
    }

    public class Table : Entity
    {
        public ObjectId TableStyle { get; set; }
        public Point3d Position { get; set; }
        public List<Column> Columns { get; } = new();
        public List<Row> Rows { get; } = new();
        public Cell[,] Cells { get; private set; }
        public List<CellRange> MergedCells { get; } = new();

        public void SetSize(int rows, int columns)
        {
            Rows.Clear();
            Rows.AddRange(Enumerable.Range(0, rows).Select(_ => new Row()));
            Columns.Clear();
            Columns.AddRange(Enumerable.Range(0, columns).Select(_ => new Column()));
            Cells = new Cell[rows, columns];
            for (var r = 0; r < rows; r++)
                for (var c = 0; c < columns; c++)
                    Cells[r, c] = new Cell();
        }

        public void MergeCells(CellRange range) => MergedCells.Add(range);
    }

    public class Column { public double Width { get; set; } }
    public class Row { public double Height { get; set; } }

    public class Cell
    {
        public string TextString { get; set; }
        public double TextHeight { get; set; }
        public CellAlignment Alignment { get; set; }
    }

    public readonly record struct CellRange(int TopRow, int LeftColumn, int BottomRow, int RightColumn)
    {
        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) =>
            new(topRow, leftColumn, bottomRow, rightColumn);
    }
}

namespace Autodesk.AutoCAD.Customization
{
    /// <summary>A customization (CUIx) file; none is read here, so no tab is found through it.</summary>
    public class CustomizationSection
    {
        public CustomizationSection(string fileName) { }
        public MenuGroup MenuGroup { get; } = new();
    }

    public class MenuGroup { public RibbonRoot RibbonRoot { get; } = new(); }
    public class RibbonRoot { public RibbonTabSource FindTabWithAlias(string alias) => null; }

    public class RibbonTabSource
    {
        public string ElementID { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles { ShowPropertiesMenu = 2, ShowCloseButton = 8 }

    [Flags]
    public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000 }

    public class PaletteSet
    {
        public PaletteSet(string name, Guid toolId) { }
        public PaletteSetStyles Style { get; set; }
        public System.Drawing.Size MinimumSize { get; set; }
        public DockSides DockEnabled { get; set; }
        public DockSides Dock { get; set; }
        /// <summary>
        /// Only stores the flag here; in AutoCAD setting it shows or hides the palette set window.
        /// </summary>
        public bool Visible { get; set; }
        public List<object> Palettes { get; } = new();
        public void AddVisual(string name, System.Windows.Media.Visual control) => Palettes.Add(control);
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>AutoCAD's ribbon, with its Add-ins tab.</summary>
        public static RibbonControl Ribbon { get; set; } = new() { Tabs = { new RibbonTab { Title = "Add-ins", Id = "ID_TabAddins" } } };
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new();
        public RibbonTab FindTab(string id) => Tabs.Find(t => t.Id == id);
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public string AutomationName { get; set; }
        public bool IsVisible { get; set; } = true;
        public List<RibbonPanel> Panels { get; } = new();
    }

    public class RibbonPanel { public RibbonPanelSource Source { get; set; } }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonButton> Items { get; } = new();
    }

    public enum RibbonItemSize { Standard, Large }

    public class RibbonButton
    {
        // Kept boxed, so the type also loads where the WPF assemblies are missing.
        private object _orientation;
        public string Text { get; set; }
        public object ToolTip { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
        public System.Windows.Controls.Orientation Orientation { get => (System.Windows.Controls.Orientation)_orientation; set => _orientation = value; }
        public System.Windows.Input.ICommand CommandHandler { get; set; }
        public bool ShowText { get; set; }
        public RibbonItemSize Size { get; set; }
        public bool IsEnabled { get; set; } = true;
    }
}
