// Stand-in for the host's calculation log and feature values (Soneta.Business): the log writes its
// lines to the trace; features are named values, optionally dated. Written from how the add-on uses them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Soneta.Types;

namespace Soneta.Business
{
    public class Log
    {
        private int indent;

        public Log()
        {
        }

        public Log(string name, bool logOnly) => this.Name = name;

        public string Name { get; }

        public void WriteLine(string text) => Trace.WriteLine(new string(' ', 2 * this.indent) + text, this.Name);

        public void WriteLine(string format, params object[] args) => this.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));

        public Indent IncrementIndent()
        {
            this.indent++;
            return new Indent(this);
        }

        public class Indent : IDisposable
        {
            private Log log;

            internal Indent(Log log) => this.log = log;

            public void Dispose()
            {
                if (this.log != null)
                    this.log.indent--;
                this.log = null;
            }
        }
    }

    /// <summary>Named feature values of a record; a dated feature keeps its value from each date on.</summary>
    public class FeatureCollection
    {
        private readonly Dictionary<string, FeatureHistory> values = new Dictionary<string, FeatureHistory>();

        public void Set(string name, object value) => this.Set(name, Date.MinValue, value);

        public void Set(string name, Date from, object value)
        {
            if (!this.values.TryGetValue(name, out var history))
                this.values[name] = history = new FeatureHistory();
            history.Set(from, value);
        }

        public FeatureHistory GetHistory(string name) => this.values.TryGetValue(name, out var history) ? history : new FeatureHistory();

        public bool GetBool(string name) => this.GetHistory(name)[Date.MaxValue] is bool b && b;

        public Time GetTime(string name) => this.GetHistory(name)[Date.MaxValue] is Time t ? t : Time.Zero;
    }

    public class FeatureHistory
    {
        private readonly SortedList<Date, object> values = new SortedList<Date, object>();

        internal void Set(Date from, object value) => this.values[from] = value;

        /// <summary>The value set on the latest date not after the given one ("" when none).</summary>
        public object this[Date date] => this.values.LastOrDefault(v => v.Key <= date).Value ?? "";
    }
}
