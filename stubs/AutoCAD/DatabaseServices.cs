// Stand-in for AutoCAD's .NET API, which can't be had here: a drawing held in memory,
// whose objects are found by handle. Transactions apply changes at once.
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Holds a drawing in memory: Database numbers each added object with the next handle, tables
    /// and dictionaries map names to ids, and a transaction returns the object held inside an id,
    /// so changes apply at once.
    /// </summary>
    public enum OpenMode { ForRead, ForWrite }
    public enum TextHorizontalMode { TextLeft = 0, TextRight = 2 }
    public enum DxfCode { Text = 1 }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() { return Value.ToString("X"); }
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject obj) { Object = obj; }
        internal DBObject Object { get; }
    }

    public class Database
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();

        public Database()
        {
            BlockTableId = Add(new BlockTable());
            ((BlockTable)BlockTableId.Object).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            TextStyleTableId = Add(new TextStyleTable());
            NamedObjectsDictionaryId = Add(new DBDictionary());
        }

        public ObjectId BlockTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            DBObject obj;
            if (!objects.TryGetValue(objHandle.Value, out obj)) throw new ArgumentException("eUnknownHandle");
            return obj.ObjectId;
        }

        internal ObjectId Add(DBObject obj)
        {
            obj.Database = this;
            obj.Handle = new Handle(objects.Count + 1);
            objects.Add(obj.Handle.Value, obj);
            return obj.ObjectId;
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
        public void QueueForGraphicsFlush() { }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            // Open mode is ignored here, unlike AutoCAD, which rejects writes to objects opened
            // ForRead.
            if (id.Object == null || (id.Object.erased && !openErased)) throw new InvalidOperationException("eWasErased");
            return id.Object;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        /// <summary>
        /// Disposing rolls nothing back here, unlike AutoCAD, where an uncommitted transaction
        /// aborts its changes.
        /// </summary>
        public void Dispose() { }
    }

    public class DBObject
    {
        internal Database Database;
        internal bool erased;
        public ObjectId ObjectId { get { return new ObjectId(this); } }
        public Handle Handle { get; internal set; }
        public void UpgradeOpen() { }
        public void Erase() { erased = true; }
    }

    public class Entity : DBObject
    {
        public int ColorIndex { get; set; } = 256;
        public void RecordGraphicsModified(bool setModified) { }
    }

    public class Polyline : Entity
    {
        private readonly List<Point2d> points = new List<Point2d>();
        private readonly List<double> widths = new List<double>();
        public int NumberOfVertices { get { return points.Count; } }
        public Point2d GetPoint2dAt(int index) { return points[index]; }
        public double GetStartWidthAt(int index) { return widths[index]; }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            points.Insert(index, pt);
            // Bulge and end width are dropped here; AutoCAD keeps both.
            widths.Insert(index, startWidth);
        }
    }

    public class DBText : Entity
    {
        public string TextString { get; set; }
        public double Height { get; set; }
        public TextHorizontalMode HorizontalMode { get; set; }
        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public ObjectId TextStyleId { get; set; }
    }

    public class SymbolTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public ObjectId this[string key] { get { return records[key]; } }
        public bool Has(string key) { return records.ContainsKey(key); }
        public ObjectId Add(SymbolTableRecord value) { return records[value.Name] = Database.Add(value); }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class BlockTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public FontDescriptor Font { get; set; }
    }

    // Enumerates the entities appended to the block that are not erased.
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<ObjectId> entities = new List<ObjectId>();

        public ObjectId AppendEntity(Entity entity)
        {
            entities.Add(Database.Add(entity));
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() { return entities.Where(id => !id.Object.erased).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string searchKey) { return entries.ContainsKey(searchKey); }
        public ObjectId GetAt(string entryName) { return entries[entryName]; }
        public void Remove(string key) { entries.Remove(key); }

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            return entries[searchKey] = newValue.Database == null ? Database.Add(newValue) : newValue.ObjectId;
        }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class ResultBuffer
    {
        private readonly TypedValue[] values;
        public ResultBuffer(params TypedValue[] values) { this.values = values.ToArray(); }
        public TypedValue[] AsArray() { return values.ToArray(); }
    }

    public struct TypedValue
    {
        /// <summary>
        /// The type code is dropped here, unlike AutoCAD, which keeps it as TypeCode.
        /// </summary>
        public TypedValue(int typeCode, object value) { Value = value; }
        public object Value { get; }
    }
}
