// Stand-in for the host's days, recorded work and absences (Soneta.Kalend): a day is the recorded
// zones of the employee, or the plan when nothing is recorded. Written from how the add-on uses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Place;
using Soneta.Types;

namespace Soneta.Kalend
{
    public interface IStrefaExt
    {
        DefinicjaStrefy Definicja { get; }

        Time Czas { get; }
    }

    /// <summary>Selects days, e.g. the working days of the plan.</summary>
    public class DzienFilter
    {
        private readonly Func<Dzien, bool> warunek;

        public DzienFilter(Func<Dzien, bool> warunek) => this.warunek = warunek;

        internal bool Spełnia(Dzien dzien) => this.warunek(dzien);
    }

    /// <summary>Summary of several days, which a day may carry as its tag; the stand-in makes none.</summary>
    public class ZestawieniePracy
    {
        public FromTo Okres { get; set; }
    }

    public class Dzien : IEnumerable<IStrefaExt>
    {
        public static readonly DzienFilter Pracy = new DzienFilter(d => d.Definicja.Typ == TypDnia.Pracy);

        private readonly List<Strefa> strefy;

        internal Dzien(DefinicjaDnia definicja, Time czas, IEnumerable<Strefa> strefy, IEnumerable<Nieobecnosc> nieobecności)
        {
            this.Definicja = definicja;
            this.Czas = czas;
            this.strefy = strefy.ToList();
            this.Nieobecności = nieobecności.ToList();
        }

        public DefinicjaDnia Definicja { get; }

        public Time Czas { get; }

        public object Tag => null;

        public IEnumerable<Nieobecnosc> Nieobecności { get; }

        public Time ZPrzeniesienia => Time.Zero;

        public Time DoPrzeniesienia => Time.Zero;

        public Time NiewliczaneDoNadgodzin => Time.Zero;

        public Time BezDopłatyDoNadgodzin => Time.Zero;

        /// <summary>The day's time in the zone; Empty when the day has no such zone.</summary>
        public Time this[DefinicjaStrefy strefa]
        {
            get
            {
                var wStrefie = this.strefy.Where(s => strefa != null && s.Definicja == strefa).ToList();
                return wStrefie.Count == 0 ? Time.Empty : wStrefie.Aggregate(Time.Zero, (t, s) => t + s.Czas);
            }
        }

        public IEnumerator<IStrefaExt> GetEnumerator() => this.strefy.Cast<IStrefaExt>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public class Strefa : IStrefaExt
        {
            internal Strefa(StrefaPracy strefa)
            {
                this.Definicja = strefa.Definicja;
                this.Od = strefa.OdGodziny;
                this.Czas = strefa.Czas;
            }

            public DefinicjaStrefy Definicja { get; }

            public Time Od { get; }

            public Time Czas { get; }

            public static explicit operator FromTime(Strefa s) => new FromTime(s.Od, s.Czas);
        }
    }

    /// <summary>An employee's recorded work on one day: its zones.</summary>
    public class DzienPracy
    {
        private readonly List<StrefaPracy> strefy = new List<StrefaPracy>();

        public DzienPracy(Date data) => this.Data = data;

        public Date Data { get; }

        public void Dodaj(StrefaPracy strefa) => this.strefy.Add(strefa);

        public IEnumerable<StrefaPracy> Strefy => this.strefy;

        /// <summary>Time of the zones that count into work.</summary>
        public Time Czas => this.strefy.Where(s => s.Definicja.Wchodzi).Aggregate(Time.Zero, (t, s) => t + s.Czas);
    }

    public class StrefaPracy
    {
        public StrefaPracy(DefinicjaStrefy definicja, Time odGodziny, Time czas)
        {
            this.Definicja = definicja;
            this.OdGodziny = odGodziny;
            this.Czas = czas;
        }

        public DefinicjaStrefy Definicja { get; }

        public Time OdGodziny { get; }

        public Time Czas { get; }

        public FeatureCollection Features { get; } = new FeatureCollection();
    }

    public class DefinicjaNieobecnosci
    {
        public DefinicjaNieobecnosci(string nazwa) => this.Nazwa = nazwa;

        public string Nazwa { get; }

        /// <summary>How the absence reduces the pay elements of its period.</summary>
        public RodzajPomniejszenia Pomniejszenie { get; set; } = RodzajPomniejszenia.ParametryNieobecności;

        public RodzajPomniejszenia Pomniejsza(WypElement element, KorektaAlgorytmu korekta) => this.Pomniejszenie;

        public override string ToString() => this.Nazwa;
    }

    public class Nieobecnosc : ISessionable
    {
        /// <summary>An absence over the period; a part-day one gives its time per day.</summary>
        public Nieobecnosc(Pracownik pracownik, DefinicjaNieobecnosci definicja, FromTo okres, Time czasCzęściowy)
        {
            this.Pracownik = pracownik;
            this.Definicja = definicja;
            this.Okres = okres;
            this.CzasCzęściowy = czasCzęściowy;
        }

        public Pracownik Pracownik { get; }

        public Session Session => this.Pracownik.Session;

        public DefinicjaNieobecnosci Definicja { get; }

        public FromTo Okres { get; }

        public FromTo EfektywnyOkres => this.Okres;

        internal Time CzasCzęściowy { get; }

        public bool Całodzienna() => this.CzasCzęściowy == Time.Empty || this.CzasCzęściowy == Time.Zero;

        /// <summary>The absence's time on one day: the part-day time, or the contract's daily norm.</summary>
        public Time Czas => this.Całodzienna() ? this.Pracownik[this.Okres.From].Etat.NormaDobowa : this.CzasCzęściowy;

        public UrlopInfo Urlop => new UrlopInfo(this.Okres.From - 1);

        public override string ToString() => $"{this.Definicja.Nazwa} {this.Okres}";

        public class UrlopInfo
        {
            internal UrlopInfo(Date podstawaDo) => this.PodstawaDo = podstawaDo;

            /// <summary>Last day of the period that the leave base is taken from.</summary>
            public Date PodstawaDo { get; }
        }
    }

    /// <summary>The part of an absence that falls in a period.</summary>
    public class OkresNieobecności
    {
        private readonly KalkulatorPlanu plan;
        private readonly Nieobecnosc nieobecnosc;
        private readonly FromTo okres;

        internal OkresNieobecności(KalkulatorPlanu plan, Nieobecnosc nieobecnosc, FromTo okres)
        {
            this.plan = plan;
            this.nieobecnosc = nieobecnosc;
            this.okres = okres * nieobecnosc.Okres;
        }

        public DefinicjaNieobecnosci Definicja => this.nieobecnosc.Definicja;

        public CzasDni Norma() => Norma(this.plan, this.nieobecnosc, this.okres);

        /// <summary>The planned time and days that the absence covers within the period.</summary>
        public static CzasDni Norma(KalkulatorPlanu plan, Nieobecnosc nieobecnosc, FromTo okres)
        {
            var czas = Time.Zero;
            var dni = 0;
            foreach (var data in okres * nieobecnosc.Okres)
            {
                var planowany = plan[data].Czas;
                if (planowany <= Time.Zero)
                    continue;
                czas += nieobecnosc.Całodzienna() || nieobecnosc.CzasCzęściowy > planowany ? planowany : nieobecnosc.CzasCzęściowy;
                dni++;
            }
            return new CzasDni(czas, dni);
        }

        public string ToLog() => $"{this.nieobecnosc.Definicja.Nazwa} {this.okres}";
    }

    public class Odchylka
    {
        public Time NiewliczaneDoNadgodzin => Time.Zero;

        public Time BezDopłatyDoNadgodzin => Time.Zero;

        public Time ZPrzeniesienia => Time.Zero;

        public Time DoPrzeniesienia => Time.Zero;

        public Time Postojowe => Time.Zero;

        public int DniPostojowe => 0;
    }
}
