// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): the drawing database, its objects,
// handles, symbol tables and transactions. Objects live in their database; GetObject returns the object itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        private readonly DBObject _object;

        internal ObjectId(DBObject dbObject) { _object = dbObject; }

        public static ObjectId Null => default;
        public bool IsNull => _object == null;
        public Handle Handle => _object?.Handle ?? default;
        public RXClass ObjectClass => _object == null ? null : RXObject.GetClass(_object.GetType());

        /// <summary>
        /// Returns the object whatever the mode, with no transaction needed. In AutoCAD,
        /// ObjectId.GetObject opens the object through the top transaction and fails when none is
        /// open.
        /// </summary>
        public DBObject GetObject(OpenMode mode)
        {
            if (_object == null) throw new Runtime.Exception("eNullObjectId");
            return _object;
        }

        public static bool operator ==(ObjectId a, ObjectId b) => ReferenceEquals(a._object, b._object);
        public static bool operator !=(ObjectId a, ObjectId b) => !(a == b);
        public override bool Equals(object obj) => obj is ObjectId id && id == this;
        public override int GetHashCode() => _object?.GetHashCode() ?? 0;
        public override string ToString() => $"({Handle})";
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public class DBObjectCollection : Collection<DBObject>
    {
    }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject dbObject) { DBObject = dbObject; }
        public DBObject DBObject { get; }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public abstract class DBObject : RXObject, IDisposable
    {
        public Database Database { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public bool IsErased { get; private set; }
        public bool IsNewObject { get; internal set; }
        /// <summary>
        /// Always true in this stub. In AutoCAD it is true only while the object is open for write.
        /// </summary>
        public bool IsWriteEnabled => true;

        /// <summary>
        /// Empty here: open modes are not tracked, so there is nothing to upgrade. In AutoCAD,
        /// UpgradeOpen reopens an object that is open for read so that it is open for write.
        /// </summary>
        public void UpgradeOpen() { }

        /// <summary>
        /// Only marks the object, with no check of how it was opened. AutoCAD requires the object
        /// to be open for write and fails otherwise.
        /// </summary>
        public void Erase()
        {
            if (Database == null) throw new Runtime.Exception("eNotInDatabase");
            IsErased = true;
        }

        /// <summary>A copy outside the database.</summary>
        public virtual object Clone()
        {
            var copy = (DBObject)MemberwiseClone();
            copy.Database = null;
            copy.Handle = default;
            copy.OwnerId = ObjectId.Null;
            copy.IsErased = false;
            copy.IsNewObject = false;
            return copy;
        }

        internal virtual void RemoveOwned(DBObject owned) { }

        public void Dispose() { }
    }

    public class Database
    {
        private readonly List<DBObject> _objects = new List<DBObject>();
        private long _nextHandle = 1;
        internal readonly List<Transaction> OpenTransactions = new List<Transaction>();

        public Database()
        {
            TransactionManager = new TransactionManager(this);
            var blockTable = new BlockTable();
            var layerTable = new LayerTable();
            var linetypeTable = new LinetypeTable();
            Add(blockTable);
            Add(layerTable);
            Add(linetypeTable);
            BlockTableId = blockTable.ObjectId;
            LayerTableId = layerTable.ObjectId;
            ObjectId continuous = linetypeTable.Add(new LinetypeTableRecord { Name = "Continuous" });
            layerTable.Add(new LayerTableRecord { Name = "0", LinetypeObjectId = continuous });
            CurrentSpaceId = blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId CurrentSpaceId { get; }
        public TransactionManager TransactionManager { get; }

        /// <summary>Raised at once when an entity of this database is moved or turned.</summary>
        public event ObjectEventHandler ObjectModified;

        internal void OnModified(DBObject dbObject) => ObjectModified?.Invoke(this, new ObjectEventArgs(dbObject));

        internal void Add(DBObject dbObject)
        {
            dbObject.Database = this;
            dbObject.Handle = new Handle(_nextHandle++);
            dbObject.IsNewObject = true;
            _objects.Add(dbObject);
            OpenTransactions.LastOrDefault()?.Added.Add(dbObject);
        }

        internal void Remove(DBObject dbObject)
        {
            if (!dbObject.OwnerId.IsNull) dbObject.OwnerId.GetObject(OpenMode.ForWrite).RemoveOwned(dbObject);
            _objects.Remove(dbObject);
            dbObject.Database = null;
        }

        /// <summary>The live object with this handle (hex), as typed by the user; null when none.</summary>
        internal DBObject Find(string handle) =>
            _objects.FirstOrDefault(o => !o.IsErased && string.Equals(o.Handle.ToString(), handle, StringComparison.OrdinalIgnoreCase));
    }

    public class TransactionManager
    {
        private readonly Database _database;
        internal TransactionManager(Database database) { _database = database; }

        public Transaction StartTransaction()
        {
            var transaction = new Transaction(this, _database);
            _database.OpenTransactions.Add(transaction);
            return transaction;
        }

        /// <summary>
        /// Empty, since the stub draws nothing. AutoCAD queues the changed graphics for redraw.
        /// </summary>
        public void QueueForGraphicsFlush() { }
    }

    public class Transaction : IDisposable
    {
        private readonly Database _database;
        private bool _ended;
        internal readonly List<DBObject> Added = new List<DBObject>();

        internal Transaction(TransactionManager manager, Database database) { TransactionManager = manager; _database = database; }

        public TransactionManager TransactionManager { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => id.GetObject(mode);

        /// <summary>
        /// Only checks that the object is already in the database. In AutoCAD this call hands the
        /// new object to the transaction, which then commits or aborts it with the rest.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject dbObject, bool add)
        {
            if (add && dbObject.Database == null) throw new Runtime.Exception("eNotInDatabase");
        }

        /// <summary>Keeps what was done; inside an outer transaction, the outer one answers for it from now on.</summary>
        public void Commit()
        {
            End();
            Transaction outer = _database.OpenTransactions.LastOrDefault();
            if (outer != null) outer.Added.AddRange(Added);
            else Added.ForEach(o => o.IsNewObject = false);
        }

        /// <summary>Removes the objects that this transaction added.</summary>
        public void Abort()
        {
            End();
            // Undoes only additions. Objects that this transaction changed or erased keep those
            // changes, unlike AutoCAD, where aborting undoes every change made inside the
            // transaction.
            for (int i = Added.Count - 1; i >= 0; i--)
                if (Added[i].Database != null) _database.Remove(Added[i]);
        }

        private void End()
        {
            if (_ended) throw new Runtime.Exception("eInvalidInput: the transaction has ended.");
            _ended = true;
            _database.OpenTransactions.Remove(this);
        }

        public void Dispose()
        {
            if (!_ended) Abort();
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable
    {
        private readonly List<SymbolTableRecord> _records = new List<SymbolTableRecord>();

        public bool Has(string name) => Find(name) != null;

        public ObjectId this[string name] =>
            Find(name)?.ObjectId ?? throw new Runtime.Exception($"eKeyNotFound: {name}");

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Database == null) throw new Runtime.Exception("eNotInDatabase");
            if (Has(record.Name)) throw new Runtime.Exception($"eDuplicateRecordName: {record.Name}");
            Database.Add(record);
            record.OwnerId = ObjectId;
            _records.Add(record);
            return record.ObjectId;
        }

        private SymbolTableRecord Find(string name) =>
            _records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        internal override void RemoveOwned(DBObject owned) => _records.Remove(owned as SymbolTableRecord);

        public IEnumerator GetEnumerator() => _records.Where(r => !r.IsErased).Select(r => r.ObjectId).GetEnumerator();
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LinetypeTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        public ObjectId LinetypeObjectId { get; set; }
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";

        internal readonly List<Entity> Entities = new List<Entity>();
        private readonly DrawOrderTable _drawOrder;

        public BlockTableRecord() { _drawOrder = new DrawOrderTable(this); }

        public Point3d Origin { get; set; }

        /// <summary>Model space and the paper spaces are the records of layouts.</summary>
        public bool IsLayout => Name == ModelSpace || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);

        /// <summary>Not a database object here: the record's own order of its entities.</summary>
        public ObjectId DrawOrderTableId => new ObjectId(_drawOrder);

        public ObjectId AppendEntity(Entity entity)
        {
            if (Database == null) throw new Runtime.Exception("eNotInDatabase");
            Database.Add(entity);
            entity.OwnerId = ObjectId;
            Entities.Add(entity);
            return entity.ObjectId;
        }

        /// <summary>The references to this record in its database's block records.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            // Both flags are ignored, and only references placed directly in a block record are
            // found. In AutoCAD, with directOnly false, references that reach this record through
            // other blocks are returned as well.
            var ids = new ObjectIdCollection();
            var blockTable = (BlockTable)Database.BlockTableId.GetObject(OpenMode.ForRead);
            foreach (ObjectId recordId in blockTable)
                foreach (Entity entity in ((BlockTableRecord)recordId.GetObject(OpenMode.ForRead)).LiveEntities)
                    if (entity is BlockReference reference && reference.BlockTableRecord == ObjectId)
                        ids.Add(reference.ObjectId);
            return ids;
        }

        internal IEnumerable<Entity> LiveEntities => Entities.Where(e => !e.IsErased).ToList();

        internal override void RemoveOwned(DBObject owned) => Entities.Remove(owned as Entity);

        /// <summary>The ids of the live entities, in draw order; erased ones are skipped.</summary>
        public IEnumerator GetEnumerator() => LiveEntities.Select(e => e.ObjectId).GetEnumerator();

        public override object Clone() => throw new NotSupportedException("A block table record is not cloned here.");
    }

    public class DrawOrderTable : DBObject
    {
        private readonly BlockTableRecord _record;
        internal DrawOrderTable(BlockTableRecord record) { _record = record; }

        /// <summary>Moves the entities to the front of the record's order, drawn first (under the others).</summary>
        public void MoveToBottom(ObjectIdCollection ids)
        {
            List<Entity> moved = ids.Select(id => (Entity)id.GetObject(OpenMode.ForRead)).ToList();
            _record.Entities.RemoveAll(moved.Contains);
            _record.Entities.InsertRange(0, moved);
        }
    }

    public class AttributeCollection : IEnumerable
    {
        private readonly Entity _owner;
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        internal AttributeCollection(Entity owner) { _owner = owner; }

        /// <summary>Adds the attribute to the reference, in the reference's database.</summary>
        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (_owner.Database == null) throw new Runtime.Exception("eNotInDatabase");
            _owner.Database.Add(attribute);
            attribute.OwnerId = _owner.ObjectId;
            _ids.Add(attribute.ObjectId);
            return attribute.ObjectId;
        }

        public IEnumerator GetEnumerator() => _ids.GetEnumerator();
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }

        /// <summary>The extents of the points; null when there are none.</summary>
        internal static Extents3d? Of(IEnumerable<Point3d> points)
        {
            List<Point3d> list = points.ToList();
            if (list.Count == 0) return null;
            return new Extents3d(
                new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)));
        }

        internal static Extents3d? Union(IEnumerable<Extents3d?> extents) =>
            Of(extents.Where(e => e.HasValue).SelectMany(e => new[] { e.Value.MinPoint, e.Value.MaxPoint }));

        public override string ToString() => $"{MinPoint} - {MaxPoint}";
    }

    public struct Transparency
    {
        public Transparency(byte alpha) { Alpha = alpha; }
        public byte Alpha { get; }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    /// <summary>Named by the project's usings only.</summary>
    public class SpatialFilter : DBObject
    {
    }
}
