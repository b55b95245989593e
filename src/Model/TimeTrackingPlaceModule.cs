using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Langs;
using Soneta.Place;

using dorbenor.timetracking.place.Model;

namespace dorbenor.timetracking.place.Model
{
    using Soneta.Types;

    /// <summary>
    /// Moduł dodatku. Zawiera statyczne informacje o tabelach i relacjach
    /// oraz daje dostęp do tabel modułu w sesji.
    /// </summary>
    [GeneratedCode("Soneta.CodeGenerators", "4")]
    public class TimeTrackingPlaceModule : Module
    {
        /// <summary>
        /// Informacje o module.
        /// </summary>
        private static ModuleInfo moduleInfo = new ModuleInfo(session => new TimeTrackingPlaceModule(session));

        /// <summary>
        /// Moduł obsługujący tabele z biblioteki Place (kadry i płace).
        /// </summary>
        private PlaceModule modulePlace;
        
        /// <summary>
        /// Informacje o tabeli
        /// </summary>
        public static readonly TableInfo DodatkiPodstawaTableInfo = new TableInfo.Create<DodatkiPodstawa, DodatekPodstawa, DodatekPodstawaRecord>("DodatekP")
        {
            IsConfig = true
        };

        /// <summary>
        /// Informacje o relacji pola ElementWyplaty.
        /// </summary>
        private static KeyInfo keyInfoDodatekPodstawaElementWyplaty
            = new KeyInfo(DodatkiPodstawaTableInfo, table => new DodatekPodstawaTable.ElementWyplatyRelation(table))
            {
                Name = "Relacja pola ElementWyplaty",
                RelationTo = "DefinicjaElementu",
                PrimaryKey = true,
                KeyFields = new[] { "ElementWyplaty", "ID" }
            };

        /// <summary>
        /// Informacje o relacji pola ElementWliczany.
        /// </summary>
        private static KeyInfo keyInfoDodatekPodstawaElementWliczany
            = new KeyInfo(DodatkiPodstawaTableInfo, table => new DodatekPodstawaTable.ElementWliczanyRelation(table))
            {
                Name = "Relacja pola ElementWliczany",
                RelationTo = "DefinicjaElementu",
                KeyFields = new[] { "ElementWliczany", "ID" }
            };

        /// <summary>
        /// Zwraca instancję modułu dla sesji.
        /// </summary>
        /// <param name="session">Sesja, w której działa moduł.</param>
        /// <returns>Instancja modułu.</returns>
        public static TimeTrackingPlaceModule GetInstance(ISessionable session)
        {
            return (TimeTrackingPlaceModule)session?.Session?.Modules[moduleInfo];
        }

        /// <summary>
        /// Prywatny konstruktor tej klasy.
        /// </summary>
        /// <param name="session">Sesja, w której działa moduł.</param>
        private TimeTrackingPlaceModule(Session session) : base(session)
        {
        }

        /// <summary>
        /// Moduł płac i kadr.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public PlaceModule Place => this.modulePlace ?? (this.modulePlace = PlaceModule.GetInstance(this.Session));

        /// <summary>
        /// Tabela przypisana do właściwości <c>DodatkiPodstawa</c>.
        /// </summary>
        public DodatkiPodstawa DodatkiPodstawa => (DodatkiPodstawa)this.Session.Tables[DodatkiPodstawaTableInfo];

        /// <summary>
        /// Klasa pomocnicza typu tabeli.
        /// Nie wolno rozszerzać tej klasy. 
        /// </summary>
        public abstract class DodatekPodstawaTable : GuidedTable
        {
            protected DodatekPodstawaTable()
            {
            }

            public ElementWyplatyRelation WgElementWyplaty => (ElementWyplatyRelation)Session.Keys[keyInfoDodatekPodstawaElementWyplaty];
            public ElementWliczanyRelation WgElementWliczany => (ElementWliczanyRelation)Session.Keys[keyInfoDodatekPodstawaElementWliczany];

            public TimeTrackingPlaceModule Module => (TimeTrackingPlaceModule)base.Module;

            public IQueryable<DodatekPodstawa> AsQuery() => AsQuery<DodatekPodstawa>();
            public DodatekPodstawa this[int id] => (DodatekPodstawa)base[id];
            public DodatekPodstawa[] this[int[] ids] => (DodatekPodstawa[])base[ids];
            public DodatekPodstawa this[Guid guid] => (DodatekPodstawa)base[guid];

            protected override Row CreateRow(RowCreator creator)
            {
                return new DodatekPodstawa(creator);
            }

            [TranslateIgnore]
            protected sealed override void PrepareNames(StringBuilder names, string divider)
            {
                names.Append(divider);
                names.Append("Guid");
                names.Append(divider);
                names.Append("ElementWyplaty");
                names.Append(divider);
                names.Append("ElementWliczany");
            }

            public class ElementWyplatyRelation : Key<DodatekPodstawa>
            {
                internal ElementWyplatyRelation(Table table) : base(table)
                {
                }

                protected override object[] GetData(Row row, Record rec)
                {
                    return new object[] { ((DodatekPodstawaRecord)rec).ElementWyplaty, row.ID };
                }

                public SubTable<DodatekPodstawa> this[DefinicjaElementu elementwyplaty] => new SubTable<DodatekPodstawa>(this, elementwyplaty);
            }

            public class ElementWliczanyRelation : Key<DodatekPodstawa>
            {
                internal ElementWliczanyRelation(Table table) : base(table)
                {
                }

                protected override object[] GetData(Row row, Record rec)
                {
                    return new object[] { ((DodatekPodstawaRecord)rec).ElementWliczany, row.ID };
                }

                public SubTable<DodatekPodstawa> this[DefinicjaElementu elementwliczany] => new SubTable<DodatekPodstawa>(this, elementwliczany);
            }
        }

        /// <summary>
        /// Typeowy rekord tabeli DodatkiPodstawa (właściwość <c>DodatkiPodstawa</c>).
        /// Nie wolno rozszerzać tej klasy.
        /// </summary>
        public sealed class DodatekPodstawaRecord : GuidedRecord
        {
            /// <summary>
            /// Definicja elementu wypłaty.
            /// </summary>
            [Required, ParentTable("DefinicjaElementu")]
            public IRow ElementWyplaty;

            /// <summary>
            /// Definicja elementu wypłaty wliczana do podstawy.
            /// </summary>
            [Required, ParentTable("DefinicjaElementu")]
            public IRow ElementWliczany;

            public override Record Clone()
            {
                return (DodatekPodstawaRecord)this.MemberwiseClone();
            }

            public override void Load(RecordReader creator)
            {
                this.Guid = creator.Read_guid();
                this.ElementWyplaty = creator.Read_Row("DefElementow");
                this.ElementWliczany = creator.Read_Row("DefElementow");
            }
        }

        /// <summary>
        /// Klasa bazowa wiersza tabeli DodatkiPodstawa.
        /// </summary>
        [Caption("Dodatki do podstawy składnika")]
        public abstract class DodatekPodstawaRow : GuidedRow
        {
            private DodatekPodstawaRecord record;
            protected override void AssignRecord(Record rec)
            {
                this.record = (DodatekPodstawaRecord)rec;
            }

            /// <summary>
            /// Tworzy instancję obiektu DodatekPodstawa przy odczycie z bazy.
            /// </summary>
            /// <param name="creator">Argument nieużywany.</param>
            protected DodatekPodstawaRow(RowCreator creator) : base(false)
            {
            }

            /// <summary>
            /// Tworzy instancję obiektu typu DodatekPodstawa (właściwość <c>DodatkiPodstawa</c>).
            /// </summary>
            /// <param name="elementwyplaty">Parametr wymagany dla wskazanych pól.</param>
            protected DodatekPodstawaRow([Required]DefinicjaElementu elementwyplaty) : base(true)
            {
                if (elementwyplaty == null)
                    throw new RequiredException(this, "ElementWyplaty");

                base.GetRecord();
                this.record.ElementWyplaty = elementwyplaty;
            }

            /// <summary>
            /// Wiersz nadrzędny; ta tabela go nie ma.
            /// </summary>
            protected override Row PrimaryRow => null;

            /// <summary>
            /// Definicja elementu wypłaty.
            /// </summary>
            [Description("Definicja elementu wypłaty"), Category("Ogólne")]
            [Required]
            public virtual DefinicjaElementu ElementWyplaty
            {
                get
                {
                    if (this.record == null)
                        base.GetRecord();
                    return (DefinicjaElementu)this.GetRowReference(ref this.record.ElementWyplaty);
                }
            }

            /// <summary>
            /// Zwraca informację czy właściwość <c>ElementWyplaty</c> jest tylko w celu odczytu dla tego wiersza.
            /// </summary>
            /// <returns><c>true</c> jeżeli właściwość jest tylko w celu odczytu, <c>false</c> jeżeli można zapisywać.</returns>
            public bool IsReadOnlyElementWyplaty()
            {
                return this.IsReadOnly() || !this.AllowsEditImportantFields("ElementWyplaty");
            }

            /// <summary>
            /// Definicja elementu wypłaty wliczana do podstawy.
            /// </summary>
            [Description("Definicja elementu wypłaty wliczana do podstawy"), Category("Ogólne")]
            [Required]
            public virtual DefinicjaElementu ElementWliczany
            {
                get
                {
                    if (this.record == null)
                        base.GetRecord();
                    return (DefinicjaElementu)this.GetRowReference(ref this.record.ElementWliczany);
                }
                set
                {
                    DodatekPodstawaSchema.ElementWliczanyBeforeEdit?.Invoke((DodatekPodstawaRow)this,  ref value);
                    base.GetEdit(this.record == null, false);
                    
                    if (value == null)
                        throw new RequiredException(this, "ElementWliczany");

                    if (!this.AllowsEditImportantFields("ElementWliczany"))
                        throw new ColReadOnlyException(this, "ElementWliczany");

                    this.record.ElementWliczany = value;

                    if (this.State != RowState.Detached)
                    {
                        this.ResyncSet(keyInfoDodatekPodstawaElementWliczany);

                        if (this.State == RowState.Modified)
                            this.Session.Verifiers.Add(new ImportantColumnVerifier<DodatekPodstawa>((DodatekPodstawa)this, "ElementWliczany"));
                    }

                    DodatekPodstawaSchema.ElementWliczanyAfterEdit?.Invoke((DodatekPodstawaRow)this);
                }
            }

            private class ElementWliczanyRequiredVerifier : RequiredVerifier
            {
                internal ElementWliczanyRequiredVerifier(IRow row) : base(row, "ElementWliczany")
                {
                }

                protected override bool IsValid()
                {
                    return ((DodatekPodstawaRow)this.Row).ElementWliczany != null;
                }
            }

            /// <summary>
            /// Zwraca informację czy właściwość <c>ElementWliczany</c> jest tylko w celu odczytu dla tego wiersza.
            /// </summary>
            /// <returns><c>true</c> jeżeli właściwość jest tylko w celu odczytu, <c>false</c> jeżeli można zapisywać.</returns>
            public bool IsReadOnlyElementWliczany()
            {
                return this.IsReadOnly() || !this.AllowsEditImportantFields("ElementWliczany");
            }

            /// <summary>
            /// Tabela, do której należy ten wiersz.
            /// </summary>
            [Browsable(false)]
            public new DodatkiPodstawa Table => (DodatkiPodstawa)base.Table;

            /// <summary>
            /// Pakiet, do którego należy tabela wiersza.
            /// </summary>
            [Browsable(false)]
            public new TimeTrackingPlaceModule Module => this.Table.Module;

            protected override TableInfo TableInfo => DodatkiPodstawaTableInfo;

            /// <summary>
            /// Zwraca uprawnienia dostępu, jakie użytkownik ma dla obiektu.
            /// </summary>
            public sealed override AccessRights GetObjectRight()
            {
                var result = this.CalcObjectRight();
                DodatekPodstawaSchema.OnCalcObjectRight?.Invoke((DodatekPodstawaRow)this, ref result);
                return result;
            }

            /// <summary>
            /// Zwraca uprawnienia dostępu, jakie użytkownik ma dla obiektu wyliczone na podstawie obiektów powiązanych.
            /// </summary>
            protected sealed override AccessRights GetParentsObjectRight()
            {
                var result = this.CalcParentsObjectRight();
                DodatekPodstawaSchema.OnCalcParentsObjectRight?.Invoke((DodatekPodstawaRow)this, ref result);
                return result;
            }

            /// <summary>
            /// Wylicza, czy wiersz jest tylko do odczytu.
            /// </summary>
            protected override bool CalcReadOnly()
            {
                var result = false;
                DodatekPodstawaSchema.OnCalcReadOnly?.Invoke((DodatekPodstawaRow)this, ref result);
                return result;
            }

            /// <summary>
            /// Wywoływana jest po stworzeniu wiersza (<c>OnAdded</c>).
            /// </summary>
            protected override void OnAdded()
            {
                base.OnAdded();
                this.Session.Verifiers.Add(new ElementWliczanyRequiredVerifier(this));
                DodatekPodstawaSchema.OnAdded?.Invoke((DodatekPodstawaRow)this);
            }

            /// <summary>
            /// Wywoływana jest po załadowaniu wiersza (<c>OnLoaded</c>).
            /// </summary>
            protected override void OnLoaded()
            {
                base.OnLoaded();
                DodatekPodstawaSchema.OnLoaded?.Invoke((DodatekPodstawaRow)this);
            }

            /// <summary>
            /// Wywoływana jest przed zedytowaniem wiersza (<c>OnEditing</c>).
            /// </summary>
            protected override void OnEditing()
            {
                base.OnEditing();
                DodatekPodstawaSchema.OnEditing?.Invoke((DodatekPodstawaRow)this);
            }

            /// <summary>
            /// Wywoływana jest przed usunięciem wiersza (<c>OnDeleting</c>).
            /// </summary>
            protected override void OnDeleting()
            {
                base.OnDeleting();
                DodatekPodstawaSchema.OnDeleting?.Invoke((DodatekPodstawaRow)this);
            }

            /// <summary>
            /// Wywoływana jest po usunięciu wiersza (<c>OnDeleted</c>).
            /// </summary>
            protected override void OnDeleted()
            {
                base.OnDeleted();
                DodatekPodstawaSchema.OnDeleted?.Invoke((DodatekPodstawaRow)this);
            }

            /// <summary>
            /// Wywoływana po akcji podczas procesu <c>Repack</c>.
            /// </summary>
            protected override void OnRepacked()
            {
                base.OnRepacked();
                DodatekPodstawaSchema.OnRepacked?.Invoke((DodatekPodstawaRow)this);
            }
        }

        /// <summary>
        /// Delegaty dotyczące pól, events i funkcji tabeli.
        /// </summary>
        public static class DodatekPodstawaSchema
        {
            internal static RowDelegate<DodatekPodstawaRow, DefinicjaElementu> ElementWliczanyBeforeEdit;
            internal static RowDelegate<DodatekPodstawaRow> ElementWliczanyAfterEdit;
            
            internal static RowDelegate<DodatekPodstawaRow> OnLoaded;
            internal static RowDelegate<DodatekPodstawaRow> OnAdded;
            internal static RowDelegate<DodatekPodstawaRow> OnEditing;
            internal static RowDelegate<DodatekPodstawaRow> OnDeleting;
            internal static RowDelegate<DodatekPodstawaRow> OnDeleted;
            internal static RowDelegate<DodatekPodstawaRow> OnRepacked;
            internal static RowAccessRightsDelegate<DodatekPodstawaRow> OnCalcObjectRight;
            internal static RowAccessRightsDelegate<DodatekPodstawaRow> OnCalcParentsObjectRight;
            internal static RowReadOnlyDelegate<DodatekPodstawaRow> OnCalcReadOnly;

            public static void AddElementWliczanyBeforeEdit(RowDelegate<DodatekPodstawaRow,DefinicjaElementu> value) => ElementWliczanyBeforeEdit = (RowDelegate<DodatekPodstawaRow, DefinicjaElementu>)Delegate.Combine(ElementWliczanyBeforeEdit, (Delegate)value);
            public static void AddElementWliczanyAfterEdit(RowDelegate<DodatekPodstawaRow> value) => ElementWliczanyAfterEdit = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(ElementWliczanyAfterEdit, (Delegate)value);
            public static void AddOnLoaded(RowDelegate<DodatekPodstawaRow> value) => OnLoaded = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(OnLoaded, (Delegate)value);
            public static void AddOnAdded(RowDelegate<DodatekPodstawaRow> value) => OnAdded = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(OnAdded, (Delegate)value);
            public static void AddOnEditing(RowDelegate<DodatekPodstawaRow> value) => OnEditing = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(OnEditing, (Delegate)value);
            public static void AddOnDeleting(RowDelegate<DodatekPodstawaRow> value) => OnDeleting = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(OnDeleting, (Delegate)value);
            public static void AddOnDeleted(RowDelegate<DodatekPodstawaRow> value) => OnDeleted = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(OnDeleted, (Delegate)value);
            public static void AddOnRepacked(RowDelegate<DodatekPodstawaRow> value) => OnRepacked = (RowDelegate<DodatekPodstawaRow>)Delegate.Combine(OnRepacked, (Delegate)value);
            public static void AddOnCalcObjectRight(RowAccessRightsDelegate<DodatekPodstawaRow> value) => OnCalcObjectRight = (RowAccessRightsDelegate<DodatekPodstawaRow>)Delegate.Combine(OnCalcObjectRight, (Delegate)value);
            public static void AddOnCalcParentsObjectRight(RowAccessRightsDelegate<DodatekPodstawaRow> value) => OnCalcParentsObjectRight = (RowAccessRightsDelegate<DodatekPodstawaRow>)Delegate.Combine(OnCalcParentsObjectRight, (Delegate)value);
            public static void AddOnCalcReadOnly(RowReadOnlyDelegate<DodatekPodstawaRow> value) => OnCalcReadOnly = (RowReadOnlyDelegate<DodatekPodstawaRow>)Delegate.Combine(OnCalcReadOnly, (Delegate)value);
        }
    }
}
