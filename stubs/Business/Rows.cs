// Stand-in for the host's rows, records, tables and keys (Soneta.Business): rows live in
// in-memory tables of the session and are found through keys. Written from how the add-on uses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Soneta.Business
{
    public interface IRow
    {
        int ID { get; }
    }

    public interface IHistory
    {
        IRow Parent { get; }
    }

    public interface IRecordInvoker<TRow, TResult>
    {
        TResult InvokeAction(Delegate action, Action<Record, Delegate> invoker);
    }

    public enum RowState
    {
        Detached,
        Added,
        Unchanged,
        Modified,
        Deleted
    }

    public enum AccessRights
    {
        Denied,
        ReadOnly,
        Granted
    }

    public delegate void RowDelegate<TRow>(TRow row);

    public delegate void RowDelegate<TRow, TValue>(TRow row, ref TValue value);

    public delegate void RowAccessRightsDelegate<TRow>(TRow row, ref AccessRights rights);

    public delegate void RowReadOnlyDelegate<TRow>(TRow row, ref bool readOnly);

    public class RowCreator
    {
    }

    public abstract class Record
    {
        public abstract Record Clone();

        public abstract void Load(RecordReader creator);
    }

    public abstract class GuidedRecord : Record
    {
        public Guid Guid;
    }

    /// <summary>Reads a record's fields in order from stored values.</summary>
    public class RecordReader
    {
        private readonly Queue<object> values;

        public RecordReader(params object[] values) => this.values = new Queue<object>(values);

        public Guid Read_guid() => (Guid)this.values.Dequeue();

        public IRow Read_Row(string tableName) => (IRow)this.values.Dequeue();
    }

    public abstract class Row : IRow, ISessionable
    {
        private Record record;

        public int ID { get; private set; }

        public RowState State { get; private set; } = RowState.Detached;

        public Table Table { get; private set; }

        public Session Session => this.Table?.Session;

        public Module Module => this.Table?.Module;

        internal Record Record
        {
            get
            {
                this.GetRecord();
                return this.record;
            }
        }

        protected abstract void AssignRecord(Record rec);

        protected abstract Row PrimaryRow { get; }

        protected abstract TableInfo TableInfo { get; }

        protected void GetRecord()
        {
            if (this.record == null)
            {
                this.record = this.TableInfo.NewRecord();
                this.AssignRecord(this.record);
            }
        }

        protected void GetEdit(bool create, bool flag)
        {
            this.GetRecord();
            if (this.State == RowState.Unchanged)
            {
                this.OnEditing();
                this.State = RowState.Modified;
            }
        }

        protected IRow GetRowReference(ref IRow reference) => reference;

        public bool IsReadOnly() => this.CalcReadOnly();

        protected bool AllowsEditImportantFields(string field) => !this.IsReadOnly();

        protected void ResyncSet(KeyInfo key)
        {
            // Keys read the rows live, so there is nothing to resynchronise.
        }

        protected AccessRights CalcObjectRight() => AccessRights.Granted;

        protected AccessRights CalcParentsObjectRight() => AccessRights.Granted;

        public virtual AccessRights GetObjectRight() => this.CalcObjectRight();

        protected virtual AccessRights GetParentsObjectRight() => this.CalcParentsObjectRight();

        protected virtual bool CalcReadOnly() => false;

        protected virtual void OnAdded()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnEditing()
        {
        }

        protected virtual void OnDeleting()
        {
        }

        protected virtual void OnDeleted()
        {
        }

        protected virtual void OnRepacked()
        {
        }

        internal void Attach(Table table, int id)
        {
            this.GetRecord();
            if (this.record is GuidedRecord guided && guided.Guid == Guid.Empty)
                guided.Guid = Guid.NewGuid();
            this.Table = table;
            this.ID = id;
            this.State = RowState.Added;
            this.OnAdded();
        }

        internal void Detach()
        {
            this.OnDeleting();
            this.State = RowState.Detached;
            this.OnDeleted();
        }

        internal void Accept()
        {
            if (this.State == RowState.Added || this.State == RowState.Modified)
                this.State = RowState.Unchanged;
        }
    }

    public abstract class GuidedRow : Row
    {
        protected GuidedRow(bool create)
        {
        }

        public Guid Guid => ((GuidedRecord)this.Record).Guid;
    }

    public class TableInfo
    {
        private readonly Func<Table> tableCreator;
        private readonly Func<Record> recordCreator;

        protected TableInfo(string name, Func<Table> tableCreator, Func<Record> recordCreator)
        {
            this.Name = name;
            this.tableCreator = tableCreator;
            this.recordCreator = recordCreator;
        }

        public string Name { get; }

        public bool IsConfig { get; set; }

        internal Table NewTable() => this.tableCreator();

        internal Record NewRecord() => this.recordCreator();

        public class Create<TTable, TRow, TRecord> : TableInfo
            where TTable : Table, new()
            where TRow : Row
            where TRecord : Record, new()
        {
            public Create(string name) : base(name, () => new TTable(), () => new TRecord())
            {
            }
        }
    }

    public class TableCollection
    {
        private readonly Session session;
        private readonly Dictionary<TableInfo, Table> tables = new Dictionary<TableInfo, Table>();

        internal TableCollection(Session session) => this.session = session;

        public Table this[TableInfo info]
        {
            get
            {
                if (!this.tables.TryGetValue(info, out var table))
                {
                    this.tables[info] = table = info.NewTable();
                    table.Init(this.session, info);
                }
                return table;
            }
        }

        internal void AcceptChanges()
        {
            foreach (var table in this.tables.Values)
                foreach (var row in table.Rows)
                    row.Accept();
        }
    }

    public abstract class Table
    {
        private readonly List<Row> rows = new List<Row>();
        private TableInfo info;
        private int nextId = 1;

        protected Table()
        {
        }

        public Session Session { get; private set; }

        /// <summary>The module that declares this table's information.</summary>
        public Module Module => this.Session.Modules.All.FirstOrDefault(m => m.GetType()
            .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Any(f => f.GetValue(null) == this.info));

        internal IEnumerable<Row> Rows => this.rows;

        internal void Init(Session session, TableInfo info)
        {
            this.Session = session;
            this.info = info;
        }

        /// <summary>Adds a new row to the table, as the host does when a user adds one.</summary>
        public void AddRow(Row row)
        {
            this.rows.Add(row);
            row.Attach(this, this.nextId++);
        }

        internal void Remove(Row row)
        {
            this.rows.Remove(row);
            row.Detach();
        }

        protected abstract Row CreateRow(RowCreator creator);

        protected virtual void PrepareNames(StringBuilder names, string divider)
        {
        }

        public IQueryable<T> AsQuery<T>() => this.rows.OfType<T>().AsQueryable();

        public Row this[int id] => this.rows.FirstOrDefault(r => r.ID == id);

        public Row[] this[int[] ids] => ids.Select(id => this[id]).ToArray();

        public Row this[Guid guid] => this.rows.FirstOrDefault(r => r is GuidedRow g && g.Guid == guid);
    }

    public abstract class GuidedTable : Table
    {
    }

    public class KeyInfo
    {
        internal readonly TableInfo TableInfo;
        internal readonly Func<Table, Key> Creator;

        public KeyInfo(TableInfo table, Func<Table, Key> creator)
        {
            this.TableInfo = table;
            this.Creator = creator;
        }

        public string Name { get; set; }

        public string RelationTo { get; set; }

        public bool PrimaryKey { get; set; }

        public string[] KeyFields { get; set; }
    }

    public class KeyCollection
    {
        private readonly Session session;
        private readonly Dictionary<KeyInfo, Key> keys = new Dictionary<KeyInfo, Key>();

        internal KeyCollection(Session session) => this.session = session;

        public Key this[KeyInfo info]
        {
            get
            {
                if (!this.keys.TryGetValue(info, out var key))
                    this.keys[info] = key = info.Creator(this.session.Tables[info.TableInfo]);
                return key;
            }
        }
    }

    public abstract class Key
    {
        protected Key(Table table) => this.Table = table;

        internal Table Table { get; }

        internal abstract object[] Data(Row row);
    }

    public abstract class Key<T> : Key
    {
        protected Key(Table table) : base(table)
        {
        }

        protected abstract object[] GetData(Row row, Record rec);

        internal override object[] Data(Row row) => this.GetData(row, row.Record);
    }

    /// <summary>A list of rows (or host objects) selected by a key value or a condition.</summary>
    public class SubTable : IEnumerable
    {
        private readonly Func<IEnumerable> source;
        private readonly Func<object, Soneta.Types.FromTo, bool> wOkresie;

        internal SubTable(Func<IEnumerable> source, Func<object, Soneta.Types.FromTo, bool> wOkresie = null)
        {
            this.source = source;
            this.wOkresie = wOkresie;
        }

        /// <summary>The source's items that the source's key puts in the period.</summary>
        public SubTable(SubTable source, Soneta.Types.FromTo okres)
            : this(() => source.Items().Cast<object>().Where(o => source.wOkresie == null || source.wOkresie(o, okres)).ToList(), source.wOkresie)
        {
        }

        internal IEnumerable Items() => this.source();

        public object GetNext() => this.Items().Cast<object>().FirstOrDefault();

        public View CreateView() => new View(this.Items().Cast<object>());

        public IEnumerator GetEnumerator() => this.Items().GetEnumerator();
    }

    public class SubTable<T> : SubTable, IEnumerable<T>
    {
        public SubTable(Key<T> key, object value)
            : base(() => key.Table.Rows.OfType<T>()
                .Where(r => Equals(key.Data(r as Row)[0], value))
                .OrderBy(r => (r as Row).ID).ToList())
        {
        }

        internal SubTable(Func<IEnumerable<T>> source, Func<object, Soneta.Types.FromTo, bool> wOkresie = null)
            : base(source, wOkresie)
        {
        }

        public new IEnumerator<T> GetEnumerator() => this.Items().Cast<T>().GetEnumerator();
    }

    /// <summary>The rows a list shows.</summary>
    public class View : IEnumerable
    {
        private readonly List<object> rows;

        internal View(IEnumerable<object> rows) => this.rows = rows.ToList();

        public int Count => this.rows.Count;

        public IEnumerator GetEnumerator() => this.rows.GetEnumerator();
    }
}
