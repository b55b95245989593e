// Stand-in for the host's verifiers, exceptions and attributes (Soneta.Business): verifiers are
// checked when the session saves. Written from how the add-on uses them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Soneta.Business
{
    public interface IVerifier
    {
        IRow Row { get; }

        string Description { get; }

        bool Check();
    }

    public abstract class Verifier : IVerifier
    {
        protected Verifier(IRow row) => this.Row = row;

        public IRow Row { get; }

        public abstract string Description { get; }

        protected abstract bool IsValid();

        public bool Check() => this.IsValid();
    }

    public abstract class RequiredVerifier : Verifier
    {
        private readonly string column;

        protected RequiredVerifier(IRow row, string column) : base(row) => this.column = column;

        public override string Description => $"Pole '{this.column}' jest wymagane.";
    }

    /// <summary>Marks a change of a key column; the stand-in has no rule that refuses it.</summary>
    public class ImportantColumnVerifier<T> : Verifier where T : IRow
    {
        private readonly string column;

        public ImportantColumnVerifier(T row, string column) : base(row) => this.column = column;

        public override string Description => $"Zmiana pola '{this.column}'.";

        protected override bool IsValid() => true;
    }

    public class VerifierCollection
    {
        private readonly List<IVerifier> verifiers = new List<IVerifier>();

        public void Add(IVerifier verifier) => this.verifiers.Add(verifier);

        internal IEnumerable<IVerifier> Failed() => this.verifiers.Where(v => !v.Check()).ToList();

        internal void Clear() => this.verifiers.Clear();
    }

    public class BusException : Exception
    {
        public BusException(string message) : base(message)
        {
        }
    }

    public class RowException : BusException
    {
        public RowException(IRow row, string message) : base(message) => this.Row = row;

        public IRow Row { get; }
    }

    public class RequiredException : RowException
    {
        public RequiredException(IRow row, string field) : base(row, $"Pole '{field}' jest wymagane.")
        {
        }
    }

    public class ColReadOnlyException : RowException
    {
        public ColReadOnlyException(IRow row, string field) : base(row, $"Pole '{field}' jest tylko do odczytu.")
        {
        }
    }

    public class UnexpectedValueException : RowException
    {
        public UnexpectedValueException(IRow row, string field) : base(row, $"Nieoczekiwana wartość pola '{field}'.")
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ContextAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ParentTableAttribute : Attribute
    {
        public ParentTableAttribute(string table) => this.Table = table;

        public string Table { get; }
    }

    /// <summary>A condition on a row's field value.</summary>
    public abstract class RowCondition
    {
        internal abstract bool Spełnia(object row);

        public static RowCondition operator |(RowCondition a, RowCondition b) => new Lub(a, b);

        private class Lub : RowCondition
        {
            private readonly RowCondition a, b;

            public Lub(RowCondition a, RowCondition b)
            {
                this.a = a;
                this.b = b;
            }

            internal override bool Spełnia(object row) => this.a.Spełnia(row) || this.b.Spełnia(row);
        }
    }

    public abstract class FieldCondition : RowCondition
    {
        public class Equal : FieldCondition
        {
            private readonly string field;
            private readonly object value;

            public Equal(string field, object value)
            {
                this.field = field;
                this.value = value;
            }

            internal override bool Spełnia(object row) => Equals(row.GetType().GetProperty(this.field)?.GetValue(row), this.value);
        }
    }
}
