using Soneta.Business;
using Soneta.Config;
using Soneta.Kadry;
using Soneta.KadryPlace.Agencja;
using Soneta.Kalend;
using Soneta.Langs;
using Soneta.Place;
using Soneta.Tools;
using Soneta.Types;
using Soneta.Waluty;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace dorbenor.timetracking.place.Nieobecnosci
{
    /// <summary>
    /// Holds the payroll element being calculated together with its employee, component, absence
    /// and log, and provides the shared base calculations that concrete subclasses drive. A
    /// subclass supplies the configuration through the abstract Get/Wg methods and decides which
    /// definitions count through PodstawaUrlopu(DefinicjaElementu).
    /// </summary>
    [TranslateIgnore]
    public abstract class NaliczanieUrlop
    {
        /// <summary>
        /// One TypeConverter for DoubleCy, shared by all instances; ConvertToDblCy uses it to turn
        /// configuration attribute values into DoubleCy.
        /// </summary>
        static TypeConverter doubleCyConverter = TypeDescriptor.GetConverter(typeof(DoubleCy));
        /// <summary>
        /// The backing date for StartNaliczania. Wylicz_PodstawaDni starts its backward walk in the
        /// month before this date, and PracownikTymczasowy2017 derives its six-month window from
        /// it, so it must be set before either runs.
        /// </summary>
        private Soneta.Types.Date startNaliczania;
        /// <summary>
        /// Optional external algorithm. When set, WyliczCzasyDoDopełnienia takes norm and work days
        /// from it instead of the calendars.
        /// </summary>
        private NaliczanieUrlop.INormaInfo normaInfo;
        /// <summary>
        /// Created on the first reflective call from the definition of the element passed in at
        /// that moment, then reused by both InvokePrzeliczPodstawęUrlopu and ElementPodstawaUrlopu
        /// for the rest of this object's life.
        /// </summary>
        private AlgorytmyPłacowe funkcjePłacowe;
        protected readonly WypElement Element;
        protected readonly WypSkladnik Składnik;
        protected readonly Soneta.Kadry.Pracownik Pracownik;
        protected readonly PlaceModule Module;
        protected readonly Soneta.Kalend.Nieobecnosc Nieobecność;
        public readonly Log Log;
        /// <summary>
        /// Passed to the Log constructor. It is kept here so subclasses can read the same mode.
        /// </summary>
        protected bool logOnly;

        /// <summary>
        /// Virtual so a subclass can compute the start date instead of storing it; both the base
        /// class and the nested PracownikTymczasowy2017 read it only through this property.
        /// </summary>
        protected virtual Soneta.Types.Date StartNaliczania
        {
            get
            {
                return this.startNaliczania;
            }
            set
            {
                this.startNaliczania = value;
            }
        }

        /// <summary>
        /// The element's employee and session determine Pracownik and Module, so element must be
        /// non-null and have an employee. The log is named "Urlop" and takes the logOnly mode.
        /// </summary>
        protected NaliczanieUrlop(WypElement element, WypSkladnik składnik, bool logOnly)
        {
            this.logOnly = logOnly;
            this.Element = element;
            this.Składnik = składnik;
            this.Pracownik = element.Pracownik;
            this.Module = StaticsPlaceModule.GetPlace(this.Pracownik.Session);
            // Nieobecność is non-null only for absence elements. WyliczWartośćElementu,
            // Wylicz_PodstawaCzas and the temporary-worker classes branch on this null.
            this.Nieobecność = !(this.Element is WypElementNieobecność) ? (Soneta.Kalend.Nieobecnosc)null : ((WypElementNieobecność)this.Element).Nieobecność;
            this.Log = new Log("Urlop", logOnly);
        }

        /// <summary>
        /// Parameterless hook. The default overload below ignores its arguments and forwards here,
        /// so a subclass can override either the parameterless form or the per-element form.
        /// </summary>
        protected abstract bool GetPrzeliczajElementyWWalucie();

        /// <summary>
        /// Called from Wylicz_PodstawaDni for each non-zero foreign-currency entry to decide
        /// whether Przelicz_WartośćWgZmianyKursu rescales it by the exchange-rate change.
        /// </summary>
        protected virtual bool GetPrzeliczajElementyWWalucie(
          WypElement element,
          NaliczanieUrlop.PrzeliczajElementyWWalucieArgs args)
        {
            return this.GetPrzeliczajElementyWWalucie();
        }

        /// <summary>
        /// Decides which dates Przelicz_Wartość uses for the exchange rates when the two
        /// coefficients are in different currencies. True selects the elements' DataKursu; false
        /// selects their period ends.
        /// </summary>
        protected abstract bool GetWgDatyKursu(WypElement element, NaliczanieUrlop.WgDatyKursuArgs args);

        /// <summary>
        /// Used when urlop2004 is set: true counts work as settled working time, false counts it as
        /// the norm minus the non-working norm. Both WyliczCzasyDoDopełnienia and
        /// MiesiąceManager.Wliczany read it.
        /// </summary>
        protected abstract bool WgCzasuPracy();

        /// <summary>
        /// True makes Wylicz_PodstawaDni read elements and saved bases through the by-date indexes,
        /// and lets reversal-settlement elements through when their declaration months differ (see
        /// ElementyDni).
        /// </summary>
        protected abstract bool WgDatyWypłaty();

        /// <summary>
        /// Must be called before Wylicz_PodstawaDni for the external completion algorithm to be
        /// used; passing null restores the calendar-based counts.
        /// </summary>
        public void SetNormaInfo(NaliczanieUrlop.INormaInfo normaInfo)
        {
            this.normaInfo = normaInfo;
        }

        /// <summary>
        /// Entry point that concrete subclasses implement, typically by calling the Wylicz_*
        /// methods below.
        /// </summary>
        public abstract void NaliczPodstawy();

        /// <summary>
        /// The subclass chooses which basis setting (holiday or equivalent) of a definition
        /// applies. Every basis-type decision in this class goes through it.
        /// </summary>
        protected abstract PodstawaUrlopu PodstawaUrlopu(DefinicjaElementu definicja);

        /// <summary>
        /// Resolves the definition whose basis settings apply to a past element. A
        /// StawkaZaszeregowania element that is not sourced from an absence is replaced by the
        /// grading element defined in the employee's job record at the element's period end. If
        /// that record has no grading element, the element's own definition is kept.
        /// </summary>
        protected DefinicjaElementu PodstawaUrlopu(WypElement element)
        {
            if (this.PodstawaUrlopu(element.Definicja).Typ == TypPodstawyUrlopu.StawkaZaszeregowania && element.RodzajZrodla != RodzajŹródłaWypłaty.ElementNieobecnosci)
            {
                DefinicjaElementu defElement = this.Pracownik[element.Okres.To].Etat.Zaszeregowanie.Element;
                if (defElement != null)
                    return defElement;
            }
            return (DefinicjaElementu)element.Definicja;
        }

        /// <summary>
        /// Variant used when building ElementDni entries. Absence-sourced elements switch to the
        /// grading element, read at the period end of the element being calculated, when the two
        /// bases disagree on being Stala or on being zero-valued (Zerowa). Otherwise the rule in
        /// PodstawaUrlopu(WypElement) applies.
        /// </summary>
        private DefinicjaElementu PodstawaUrlopuDni(WypElement element)
        {
            if (element.RodzajZrodla == RodzajŹródłaWypłaty.ElementNieobecnosci)
            {
                DefinicjaElementu definicja = this.Pracownik[this.Element.Okres.To].Etat.Zaszeregowanie.Element;
                if (definicja != null)
                {
                    PodstawaUrlopu podstawaGodzin = this.PodstawaUrlopu(element.Definicja);
                    PodstawaUrlopu podstawaZaszereg = this.PodstawaUrlopu(definicja);
                    // The comparison reads as (grading is Stala) != (own is Stala), so it is true
                    // when exactly one of the two bases is Stala.
                    if (podstawaZaszereg.Typ == TypPodstawyUrlopu.Stala != (podstawaGodzin.Typ == TypPodstawyUrlopu.Stala))
                        return definicja;
                    // Same test for the zero-valued basis, SrednioMiesieczna with a Stala
                    // coefficient. Example: grading basis zero, own basis not zero, so the grading
                    // definition is returned.
                    if (NaliczanieUrlop.Zerowa(podstawaZaszereg) != NaliczanieUrlop.Zerowa(podstawaGodzin))
                        return definicja;
                }
            }
            return this.PodstawaUrlopu(element);
        }

        /// <summary>
        /// Adds value into dct under a key that identifies the payment source, and returns the key
        /// for logging. The key is the source row ID plus ":" plus the source kind, or "" when
        /// there is no source. Example: two elements from source row 7 with kind
        /// ElementNieobecnosci, worth 100 and 50, both land under "7:ElementNieobecnosci" with a
        /// total of 150.
        /// </summary>
        private static string AddWgŹródła(Dictionary<string, double> dct, WypElement element, double value)
        {
            IRow baza = element.BazaZrodla;
            // A history row is replaced by its parent, so every version of one source shares a
            // single key.
            if (baza is IHistory)
                baza = ((IHistory)baza).Parent;
            string key = baza == null ? "" : baza.ID.ToString() + ":" + element.RodzajZrodla.ToString();
            double suma;
            dct.TryGetValue(key, out suma);
            dct[key] = suma + value;
            return key;
        }

        /// <summary>
        /// Scales v by norma/praca, the completion factor. Example: v = 1000, praca = 18, norma =
        /// 20 gives 1000 × 20/18 ≈ 1111.11. If either count is zero, the factor stays 0, which the
        /// check below treats as "no factor", so v is returned unchanged.
        /// </summary>
        private double Dopełnienie(double v, int praca, int norma)
        {
            double współczynnik = 0.0;
            if (praca != 0 && norma != 0)
                współczynnik = (double)norma / (double)praca;
            else
                this.Log.WriteLine("NIE MOŻNA DOPEŁNIĆ! PRACA LUB NORMA JEST ZEROWA");
            this.Log.WriteLine("Współczynnik dopełnienia:\t" + współczynnik.ToString());
            if (współczynnik != 0.0)
                v *= współczynnik;
            object[] objArray = new object[1]
            {
                (object) v
            };
            this.Log.WriteLine("Po dopełnieniu: {0}", objArray);
            return v;
        }

        /// <summary>
        /// True when the entry's element has a main component whose currency symbol is not PLN.
        /// Entries built from saved base records have no Element and always give false.
        /// </summary>
        private bool ElementWWalucie(NaliczanieUrlop.ElementDni element)
        {
            WypSkladnikGłówny skladnikGlowny = element?.Element?.SkładnikGłówny;
            if (skladnikGlowny == null)
                return false;
            return skladnikGlowny.WartoscCy.Symbol != "PLN";
        }

        /// <summary>
        /// Asks the absence definition how it reduces the element. If the answer is
        /// WgZaszeregowania, it asks again with the correction settings of the grading element's
        /// algorithm. This requires Nieobecność to be non-null; the only caller,
        /// WyliczWartośćElementu, checks that first.
        /// </summary>
        private RodzajPomniejszenia GetRodzajPomniejszenia(WypElement element)
        {
            RodzajPomniejszenia rodzajPomniejszenia = this.Nieobecność.Definicja.Pomniejsza(element, element.Definicja.Algorytm.KreatorAlgorytmu.Korekta);
            // When the job record has no grading element, the WgZaszeregowania answer is returned
            // as it is.
            if (rodzajPomniejszenia == RodzajPomniejszenia.WgZaszeregowania)
            {
                DefinicjaElementu definicja = this.Pracownik[element.Okres.To].Etat.Zaszeregowanie.Element;
                if (definicja != null)
                    rodzajPomniejszenia = this.Nieobecność.Definicja.Pomniejsza(element, definicja.Algorytm.KreatorAlgorytmu.Korekta);
            }
            return rodzajPomniejszenia;
        }

        /// <summary>
        /// Shorthand that uses the employee's own plan calendar norm, not the statutory norm.
        /// </summary>
        internal static DoubleCy StawkaZaszeregowania1h(
          Soneta.Kadry.Pracownik pracownik,
          Soneta.Types.Date data)
        {
            return NaliczanieUrlop.StawkaZaszeregowania1h(pracownik, data, false);
        }

        /// <summary>
        /// Hourly grading rate at a date. A minimum-wage rate type delegates to the payroll
        /// algorithms. An hourly rate is returned as it is. A monthly rate is divided by the
        /// month's norm time for the grading's working fraction: the employee's plan calendar, or
        /// the statutory norm when normatywna is set. Example: 4200 monthly with a 168 h norm gives
        /// 25 per hour. Any other rate kind throws UnexpectedValueException.
        /// </summary>
        internal static DoubleCy StawkaZaszeregowania1h(
          Soneta.Kadry.Pracownik pracownik,
          Soneta.Types.Date data,
          bool normatywna)
        {
            Soneta.Kadry.PracHistoria pracHistoria = pracownik[data];
            Zaszeregowanie zaszeregowanie = pracHistoria.Etat.Zaszeregowanie;
            // The minimum-wage case returns before the rate kind is examined, so RodzajStawki is
            // irrelevant for it.
            if (zaszeregowanie.TypStawki == TypStawkiZaszeregowania.NajniższeWynagrodzenie)
                return AlgorytmyPłacowe.NajniższeWynagrodzenie1h(pracownik, data, normatywna);
            Soneta.Types.Currency currency = zaszeregowanie.AktualnaStawka(data);
            switch (zaszeregowanie.RodzajStawki)
            {
                case RodzajStawkiZaszeregowania.Godzinowa:
                    return (DoubleCy)currency;
                case RodzajStawkiZaszeregowania.MiesiecznaZachowanie:
                case RodzajStawkiZaszeregowania.MiesiecznaNominalna:
                    // For MiesiecznaZachowanie only, a zero rate falls back to the owner's ZUS
                    // contribution base at the date before the division.
                    if (zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.MiesiecznaZachowanie && currency == Soneta.Types.Currency.Zero)
                        currency = (Soneta.Types.Currency)NaliczanieUrlop.PodstawaSkładekZUSWłaściciela(pracHistoria, data);
                    YearMonth yearMonth = new YearMonth(data);
                    // Both branches use the month containing data and the job record's daily norm.
                    // If the norm time were zero, the division would follow DoubleCy's own rules,
                    // which this code does not guard.
                    Soneta.Types.Time time = !normatywna ? pracownik.Czasy.KalkPlanu.NormaKodeksowaWym(zaszeregowanie.Wymiar, pracHistoria.Etat.Kalendarz.NormaDobowa, yearMonth).Czas : Soneta.Kalend.KalkulatorKodeksowy.NormaWym(zaszeregowanie.Wymiar, pracHistoria.Etat.Kalendarz.NormaDobowa, yearMonth).Czas;
                    return currency / time;
                default:
                    throw new UnexpectedValueException((Soneta.Business.IRow)zaszeregowanie, "RodzajStawki");
            }
        }

        /// <summary>
        /// Returns the owner's ZUS contribution base at data. If it is zero, the result falls back
        /// to a configured minimum declared income chosen by the owner's reduction type, or to 0
        /// for BezMinimalnegoDochodu. Any other reduction type throws NotSupportedException. The
        /// log passed to the owner's method is local and not kept.
        /// </summary>
        internal static decimal PodstawaSkładekZUSWłaściciela(
          Soneta.Kadry.PracHistoria ph,
          Soneta.Types.Date data)
        {
            Log log = new Log();
            decimal num = ph.Wlasciciel.PodstawaSkładekZUS(data, log);
            if (num != Decimal.Zero)
                return num;
            PlaceModule place = StaticsPlaceModule.GetPlace(ph.Session);
            // The fallback amounts are date-indexed configuration values read at data.
            switch (ph.Wlasciciel.RodzajObnizeniaPodstawyZUS)
            {
                case RodzajeObnizeniaPodstawZUS.MinimalnyDochodDeklarowany:
                    return place.Config.Wynagrodzenia.MinimalnyDochódDeklarowany[data];
                case RodzajeObnizeniaPodstawZUS.MinimalnyDochodRozpoczynajacyDzialalnosc:
                    return place.Config.Wynagrodzenia.MinimalnyDochódRozpDział[data];
                case RodzajeObnizeniaPodstawZUS.BezMinimalnegoDochodu:
                    return 0.0M;
                default:
                    throw new NotSupportedException(CoreTools.TranslateFormat("Nieobsługiwane obliżenie składek ZUS: {0}.", (object)ph.Wlasciciel.RodzajObnizeniaPodstawyZUS));
            }
        }

        /// <summary>
        /// Fixed lookup from the employee's "Rank code" feature value at data to an amount. A value
        /// not listed gives DoubleCy.Zero. Przelicz_Wartość uses this as a coefficient for the
        /// definition ID listed in idRankCode.
        /// </summary>
        private DoubleCy WyliczWartoscRankCode(Soneta.Kadry.Pracownik pracownik, Soneta.Types.Date data)
        {
            string str = pracownik.Features.GetHistory("Rank code")[data].ToString();
            DoubleCy doubleCy = DoubleCy.Zero;
            switch (str)
            {
                case "97":
                    doubleCy = new DoubleCy(90.0);
                    break;
                case "111":
                    doubleCy = new DoubleCy(70.0);
                    break;
                case "96":
                    doubleCy = new DoubleCy(120.0);
                    break;
                case "112":
                    doubleCy = new DoubleCy(45.0);
                    break;
                case "109":
                    doubleCy = new DoubleCy(120.0);
                    break;
                case "110":
                    doubleCy = new DoubleCy(120.0);
                    break;
                default:
                    doubleCy = DoubleCy.Zero;
                    break;
            }
            return doubleCy;
        }

        /// <summary>
        /// Second lookup on the same feature, used for the definition ID in idRankCodeNocne.
        /// Unlisted values again give zero, which, when it is the past value, makes
        /// Przelicz_Wartość return the amount unscaled.
        /// </summary>
        private DoubleCy WyliczWartoscRankCodeNocne(Soneta.Kadry.Pracownik pracownik, Soneta.Types.Date data)
        {
            string str = pracownik.Features.GetHistory("Rank code")[data].ToString();
            DoubleCy doubleCy = DoubleCy.Zero;
            switch (str)
            {
                case "97":
                    doubleCy = new DoubleCy(20.0);
                    break;
                case "111":
                    doubleCy = new DoubleCy(20.0);
                    break;
                case "96":
                    doubleCy = new DoubleCy(20.0);
                    break;
                case "112":
                    doubleCy = new DoubleCy(15.0);
                    break;
                case "109":
                    doubleCy = new DoubleCy(20.0);
                    break;
                case "110":
                    doubleCy = new DoubleCy(20.0);
                    break;
                default:
                    doubleCy = DoubleCy.Zero;
                    break;
            }
            return doubleCy;
        }

        /// <summary>
        /// Rescales a past element value to current rates: v × wspAktualny/wspDawny. wspAktualny is
        /// the coefficient at the end of the current element's period, wspDawny the coefficient at
        /// the end of the past element's period. Example: v = 1000, 30/25 gives 1200.
        /// </summary>
        private double Przelicz_Wartość(
          NaliczanieUrlop.ElementDni element,
          TypWspolczynnikaUrlopu typ,
          double v)
        {
            // from1 and from2 are period end dates: from1 belongs to the element being calculated,
            // from2 to the past entry. Every coefficient below is evaluated once at each of the
            // two dates.
            Soneta.Types.FromTo okres = element.Okres;
            DefinicjaElementu definicjaElementu = element.Definicja;
            Soneta.Types.Date from1 = this.Element.Okres.To;
            Soneta.Types.Date from2 = okres.To;
            DoubleCy wspAktualny = DoubleCy.Zero;
            DoubleCy wspDawny = DoubleCy.Zero;
            CfgNode node = null;
            // A PrzeliczPodstawęUrlopu method on the past element's algorithm, when it exists and
            // returns true, supplies both coefficients and skips the switch. Entries from saved
            // bases have no Element and always use the switch.
            if ((object)element.Element == null || !this.InvokePrzeliczPodstawęUrlopu(element.Element, ref wspAktualny, ref wspDawny))
            {
                switch (typ)
                {
                    // The three configuration cases only locate a node named by the basis's
                    // WspolczynnikNazwa in different configuration branches; the values are read
                    // from that node further down.
                    case TypWspolczynnikaUrlopu.WspolczynnikCfg:
                        node = ((CfgNodeProxy)this.Module.Config.Wynagrodzenia).Node.FindSubNode(this.PodstawaUrlopu(definicjaElementu).WspolczynnikNazwa, true);
                        break;
                    case TypWspolczynnikaUrlopu.WspolczynnikCfgZasiłki:
                        node = ((CfgNodeProxy)this.Module.Config.Zasiłki).Node.FindSubNode(this.PodstawaUrlopu(definicjaElementu).WspolczynnikNazwa, true);
                        break;
                    case TypWspolczynnikaUrlopu.WspolczynnikCfgWskaźniki:
                        node = ((CfgNodeProxy)this.Module.Config.Wskaźniki).Node.FindSubNode(this.PodstawaUrlopu(definicjaElementu).WspolczynnikNazwa, true);
                        break;
                    case TypWspolczynnikaUrlopu.StawkaMinimalnegoWynagrodzenia:
                        wspAktualny = AlgorytmyPłacowe.NajniższeWynagrodzenie1h(this.Pracownik, from1);
                        wspDawny = AlgorytmyPłacowe.NajniższeWynagrodzenie1h(this.Pracownik, from2);
                        break;
                    case TypWspolczynnikaUrlopu.StawkaMiesięczna:
                        wspAktualny = NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, from1);
                        wspDawny = NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, from2);
                        break;
                    // At each date the higher of the minimum hourly wage and the hourly grading
                    // rate is used, so the ratio can mix the two measures.
                    case TypWspolczynnikaUrlopu.NajniższeWynagrodzenieLubStawka:
                        wspAktualny = DoubleCy.Max(AlgorytmyPłacowe.NajniższeWynagrodzenie1h(this.Pracownik, from1), NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, from1));
                        wspDawny = DoubleCy.Max(AlgorytmyPłacowe.NajniższeWynagrodzenie1h(this.Pracownik, from2), NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, from2));
                        break;
                    case TypWspolczynnikaUrlopu.ZasadniczeNominalneWynagrodzenie:
                        wspAktualny = AlgorytmyPłacowe.ZasadniczeNominalne(this.Pracownik, from1);
                        wspDawny = AlgorytmyPłacowe.ZasadniczeNominalne(this.Pracownik, from2);
                        break;
                    // The coefficient depends on whether the grading rate was hourly at each of
                    // the two dates. Matching kinds compare rates directly; differing kinds switch
                    // to a measure that is comparable across them.
                    case TypWspolczynnikaUrlopu.RodzajStawkiZaszeregowania:
                        Etat etat1 = this.Pracownik[from1].Etat;
                        Etat etat2 = this.Pracownik[from2].Etat;
                        // Definition IDs that get special coefficients below. Only the past
                        // entry's definition ID is matched against these lists.
                        int[] idTransportation = new int[4] { 492, 493, 494, 495 };
                        int[] idRankCode = new int[1] { 595 };
                        int[] idRankCodeNocne = new int[1] { 496 };
                        // This branch runs when both dates are hourly or both are non-hourly.
                        if ((etat1.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.Godzinowa) == (etat2.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.Godzinowa))
                        {
                            Soneta.Types.Currency transportation1 = Soneta.Types.Currency.Zero;
                            Soneta.Types.Currency transportation2 = Soneta.Types.Currency.Zero;
                            Soneta.Types.Currency rankCode1 = Soneta.Types.Currency.Zero;
                            Soneta.Types.Currency rankCode2 = Soneta.Types.Currency.Zero;
                            // If the current element's whole period lies before this date, the
                            // switch exits with both coefficients still zero. The zero denominator
                            // below then returns the value unscaled.
                            Soneta.Types.Date date = new Soneta.Types.Date(2021, 3, 1);
                            if (!this.Element.Okres.Contains(date) && this.Element.Okres.From < date)
                                break;
                            if (idTransportation.Contains(element.Definicja.ID))
                            {
                                // The rate plus the "Transportation allowance" feature value at
                                // each date. decimal.Parse throws if the feature text is not a
                                // number in the current culture.
                                transportation1 = (Soneta.Types.Currency)new DoubleCy(decimal.Parse(this.Element.Pracownik.Features.GetHistory("Transportation allowance")[from1].ToString()));
                                transportation2 = (Soneta.Types.Currency)new DoubleCy(decimal.Parse(this.Element.Pracownik.Features.GetHistory("Transportation allowance")[from2].ToString()));
                                wspAktualny = (DoubleCy)(etat1.Zaszeregowanie.AktualnaStawka(from1) + transportation1);
                                wspDawny = (DoubleCy)(etat2.Zaszeregowanie.AktualnaStawka(from2) + transportation2);
                                break;
                            }
                            // For the rank-code definitions the coefficient is only the looked-up
                            // amount, without the grading rate.
                            if (idRankCode.Contains(element.Definicja.ID))
                            {
                                rankCode1 = (Soneta.Types.Currency)this.WyliczWartoscRankCode(this.Element.Pracownik, from1);
                                Soneta.Types.Currency currency = (Soneta.Types.Currency)this.WyliczWartoscRankCode(this.Element.Pracownik, from2);
                                wspAktualny = (DoubleCy)rankCode1;
                                wspDawny = (DoubleCy)currency;
                                break;
                            }
                            if (idRankCodeNocne.Contains(element.Definicja.ID))
                            {
                                rankCode2 = (Soneta.Types.Currency)this.WyliczWartoscRankCodeNocne(this.Element.Pracownik, from1);
                                Soneta.Types.Currency currency = (Soneta.Types.Currency)this.WyliczWartoscRankCodeNocne(this.Element.Pracownik, from2);
                                wspAktualny = (DoubleCy)rankCode2;
                                wspDawny = (DoubleCy)currency;
                                break;
                            }
                            // Plain rate ratio. Example: 5000 now and 4000 at the past date turn v
                            // = 800 into 1000.
                            wspAktualny = (DoubleCy)etat1.Zaszeregowanie.AktualnaStawka(from1);
                            wspDawny = (DoubleCy)etat2.Zaszeregowanie.AktualnaStawka(from2);
                            break;
                        }
                        // The kinds differ. If the past rate was hourly and the current one is
                        // not, nominal basic pay is compared; otherwise (monthly to hourly) the
                        // hourly grading rates are compared.
                        if (etat2.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.Godzinowa)
                        {
                            this.Log.WriteLine("Zmiana rodzaju stawki zaszeregowania godzinowa-->miesięcznia: przeliczenie ~zasadnicze nominalne");
                            wspAktualny = AlgorytmyPłacowe.ZasadniczeNominalne(this.Pracownik, from1);
                            wspDawny = AlgorytmyPłacowe.ZasadniczeNominalne(this.Pracownik, from2);
                            break;
                        }
                        this.Log.WriteLine("Zmiana rodzaju stawki zaszeregowania miesięcznia-->godzinowa: przeliczenie ~stawka zaszeregowania 1h");
                        wspAktualny = NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, from1);
                        wspDawny = NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, from2);
                        break;
                    // 0/1 makes the result 0 for any v. This Stala coefficient is what Zerowa
                    // treats as a zero-valued basis.
                    case TypWspolczynnikaUrlopu.Stala:
                        wspAktualny = (DoubleCy)Decimal.Zero;
                        wspDawny = (DoubleCy)Decimal.One;
                        break;
                    case TypWspolczynnikaUrlopu.NajnizszeMinimalnegoWynagrodzenia:
                        wspAktualny = (DoubleCy)AlgorytmyPłacowe.NajniższeWynagrodzenie(this.Pracownik, from1);
                        wspDawny = (DoubleCy)AlgorytmyPłacowe.NajniższeWynagrodzenie(this.Pracownik, from2);
                        break;
                    default:
                        throw new UnexpectedValueException((Soneta.Business.IRow)definicjaElementu, "WspolczynnikTyp");
                }
            }
            // For the configuration cases, the dated sub-nodes at the two dates give the
            // coefficients. This overrides anything set earlier.
            if (node != null)
            {
                wspAktualny = this.ConvertToDblCy(definicjaElementu, node, from1);
                wspDawny = this.ConvertToDblCy(definicjaElementu, node, from2);
            }
            this.Log.WriteLine("Współczynniki: {0}/{1}", wspAktualny.ToString((string)null, new CultureInfo("pl-PL")), wspDawny.ToString((string)null, new CultureInfo("pl-PL")));
            // If the coefficients differ in currency, any non-PLN coefficient is converted to PLN.
            // Both conversions use the rate table in force at the past date and take rates at
            // DataKursu or at the period ends, depending on GetWgDatyKursu.
            if (wspAktualny.Symbol != wspDawny.Symbol)
            {
                bool wgDatyKursu = this.GetWgDatyKursu(element.Element, NaliczanieUrlop.WgDatyKursuArgs.Empty);
                Soneta.Types.Date date1 = wgDatyKursu ? this.Element.DataKursu : from1;
                Soneta.Types.Date date2 = wgDatyKursu ? element.DataKursu : from2;
                WalutyModule instance = WalutyModule.GetInstance((Soneta.Business.ISessionable)this.Element);
                // The table is chosen by date2, but each coefficient's rate is taken at its own
                // date (date1 or date2).
                TabelaKursowa tabelaKursowa = this.Pracownik.GetTabelaKursowa(date2);
                if (wspAktualny.Symbol != "PLN")
                    wspAktualny = new DoubleCy(tabelaKursowa.Kurs(instance.Waluty.WgSymbolu[wspAktualny.Symbol], date1, true).PrzeliczZ(wspAktualny.Value), "PLN");
                if (wspDawny.Symbol != "PLN")
                    wspDawny = new DoubleCy(tabelaKursowa.Kurs(instance.Waluty.WgSymbolu[wspDawny.Symbol], date2, true).PrzeliczZ(wspDawny.Value), "PLN");
                this.Log.WriteLine("Współczynniki po przeliczeniu na PLN: {0}/{1}", wspAktualny.ToString((string)null, new CultureInfo("pl-PL")), wspDawny.ToString((string)null, new CultureInfo("pl-PL")));
            }
            // Scaling by the ratio. A zero denominator (including the Stala case's partner
            // situations and the early break above) leaves v unchanged and only logs it.
            if (wspDawny != DoubleCy.Zero)
                return v * (wspAktualny / wspDawny);
            this.Log.WriteLine("Zerowy mianownik współczynnika {0}/{1}- wartość bez przeliczenia", wspAktualny.ToString((string)null, new CultureInfo("pl-PL")), wspDawny.ToString((string)null, new CultureInfo("pl-PL")));
            return v;
        }

        /// <summary>
        /// Rescales a foreign-currency amount by the change in the actual exchange rate of its
        /// currency. The rate at the current element's main-component DataKursu is divided by the
        /// rate at the past element's DataKursu, both taken from the current date's table. Example:
        /// past rate 4.00 and current 4.40 turn 1000 into 1100.
        /// </summary>
        private double Przelicz_WartośćWgZmianyKursu(WypElement element, double v)
        {
            Soneta.Types.Date dataKursu1 = this.Element.SkładnikGłówny.DataKursu;
            string symbol = element.SkładnikGłówny.WartoscCy.Symbol;
            Soneta.Waluty.Waluta waluta = WalutyModule.GetInstance((Soneta.Business.ISessionable)this.Element).Waluty.WgSymbolu[symbol];
            TabelaKursowa tabelaKursowa = this.Pracownik.GetTabelaKursowa(dataKursu1);
            KursWaluty kursWaluty1 = tabelaKursowa.Kurs(waluta, element.SkładnikGłówny.DataKursu, true);
            KursWaluty kursWaluty2 = tabelaKursowa.Kurs(waluta, dataKursu1, true);
            object[] objArray = new object[2]
            {
         (object) kursWaluty2.KursFaktyczny,
         (object) kursWaluty1.KursFaktyczny
            };
            this.Log.WriteLine("Współczynniki zmiany kursu: {0}/{1}", objArray);
            return v * (kursWaluty2.KursFaktyczny / kursWaluty1.KursFaktyczny);
        }

        /// <summary>
        /// Calls an optional algorithm method by reflection, passing this object and a
        /// PrzeliczPodstawęUrlopuArgs for the past and current elements. Only a true result copies
        /// Aktualna and Podstawa into the ref coefficients; on false or when the method is missing
        /// they stay as they were.
        /// </summary>
        private bool InvokePrzeliczPodstawęUrlopu(
          WypElement element,
          ref DoubleCy aktualna,
          ref DoubleCy podstawa)
        {
            MethodInfo method = element.Definicja.Algorytm.PobierzMetode("PrzeliczPodstawęUrlopu");
            if (null == method)
                return false;
            // The cached functions object is reused even if it was created for a different
            // element.
            this.funkcjePłacowe = this.funkcjePłacowe ?? element.Module.DefElementow.FunkcjePłacowe(element);
            PrzeliczPodstawęUrlopuArgs args = new PrzeliczPodstawęUrlopuArgs(element, this.Element);
            object[] objArray = new object[2]
            {
                this,
                args
            };
            if (!(bool)method.Invoke((object)this.funkcjePłacowe, objArray))
                return false;
            podstawa = args.Podstawa;
            aktualna = args.Aktualna;
            return true;
        }

        /// <summary>
        /// Returns the continuous employment period containing data. Job history records are merged
        /// into flat periods, optionally only those whose grading rate kind and piece-rate flag
        /// match the ones at data. Example: with rate-kind matching on and monthly pay from January
        /// to June, hourly from July, a June date yields only the January–June stretch.
        /// </summary>
        protected FromTo OkresZatrudnienia(Soneta.Types.Date data)
        {
            bool wgStawki = false;
            RodzajStawkiZaszeregowania rodzajStawki = RodzajStawkiZaszeregowania.MiesiecznaNominalna;
            if (this.Element.Module.Config.Etat.OkresPodstawyUrlopuWgRodzajuStawki)
            {
                wgStawki = true;
                rodzajStawki = this.Pracownik[data].Etat.Zaszeregowanie.RodzajStawki;
                this.Log.WriteLine(string.Format("Podstawa naliczana dla okresu u zgodnym rodzaju stawki (rodzaj stawki: {0})", (object)rodzajStawki));
            }
            bool wgAkordowego = false;
            bool akordowe = false;
            if (this.Element.Module.Config.Etat.OkresPodstawyUrlopuWgZatrAkordowego)
            {
                wgAkordowego = true;
                akordowe = this.Pracownik[data].Etat.WynagrodzenieAkordowe;
                this.Log.WriteLine(string.Format("Podstawa naliczana dla okresu u zgodnej informacji o wynagrodzeniu akordowym (wynagrodzenie akordowe: {0})", (object)akordowe));
            }
            Periods periods = Periods.Empty;
            // The lambdas capture the flags, so a disabled option lets every record through that
            // filter.
            IEnumerable<Soneta.Kadry.PracHistoria> pracHistorias = this.Pracownik.Historia.Where(h => !wgStawki || h.Etat.Zaszeregowanie.RodzajStawki == rodzajStawki).Where(h => !wgAkordowego || h.Etat.WynagrodzenieAkordowe == akordowe);
            foreach (Soneta.Kadry.PracHistoria pracHistoria in pracHistorias)
                periods = periods + pracHistoria.Etat.EfektywnyOkres;
            Periods p = periods.ToFlat();
            // With this option the start date of the current job record's contract is added to the
            // flattened periods before the lookup.
            if (this.Element.Module.Config.Etat.WynagrodzenieDlaKażdejUmowyOPracę)
            {
                this.Log.WriteLine("Wynagrodzenie naliczane dla każdej umowy o pracę");
                p = p.Add(this.Element.PracHistoria.Etat.Okres.From);
            }
            return p[data];
        }

        /// <summary>
        /// Value of a past element for the holiday base. A "PodstawaUrlopu" algorithm method, if
        /// present, is called with the current and the past element and its decimal result is used.
        /// Otherwise the element value is reduced by its payroll-deviation components.
        /// </summary>
        private decimal ElementPodstawaUrlopu(WypElement element)
        {
            MethodInfo method = element.Definicja.Algorytm.PobierzMetode("PodstawaUrlopu");
            if (method != (MethodInfo)null)
            {
                this.funkcjePłacowe = this.funkcjePłacowe ?? ((PlaceModule.WypElementRow)element).Module.DefElementow.FunkcjePłacowe(element);
                object[] parameters = new object[2]
                {
                    (object) this.Element,
                    (object) element
                };
                return (decimal)method.Invoke((object)this.funkcjePłacowe, parameters);
            }
            decimal num = element.Wartosc;
            // The loop variable's type makes every OdchyłkaPłacowa component be treated as
            // RozliczaneMinus.
            foreach (WypSkladnikOdchyłka.RozliczaneMinus rozliczaneMinus in element[RodzajSkładnikaWypłaty.OdchyłkaPłacowa])
                num -= rozliczaneMinus.Wartosc;
            return num;
        }

        /// <summary>
        /// Deviation amount of an element. Basic components are summed, additional and settled
        /// components are accumulated with opposite sign, and kinds listed without an accumulator
        /// are ignored. Any kind not listed throws UnexpectedValueException.
        /// </summary>
        protected decimal OdchyłkiUrlop(WypElement element)
        {
            decimal zasadnicze = 0.0M;
            decimal dodatkowe = 0.0M;
            decimal rozliczane = 0.0M;
            foreach (WypSkladnik current in element.Skladniki)
            {
                switch (current.Rodzaj)
                {
                    case RodzajSkładnikaWypłaty.WynagrodzWynagrodzenie:
                    case RodzajSkładnikaWypłaty.WynagrodzenieZaLiczbyNormatywne:
                        continue;
                    case RodzajSkładnikaWypłaty.SkładnikWprowadzanyW1h:
                    case RodzajSkładnikaWypłaty.SkładnikWprowadzanyWDniach:
                    case RodzajSkładnikaWypłaty.SkładnikWprowadzanyWPełnychGodzinach:
                    case RodzajSkładnikaWypłaty.SkładnikWprowadzanyKumulatywny:
                        continue;
                    case RodzajSkładnikaWypłaty.NormalnyZasadnicze:
                        zasadnicze += current.Wartosc;
                        continue;
                    case RodzajSkładnikaWypłaty.Dodatkowy:
                        dodatkowe -= current.Wartosc;
                        continue;
                    case RodzajSkładnikaWypłaty.Rozliczane:
                        rozliczane -= current.Wartosc;
                        continue;
                    case RodzajSkładnikaWypłaty.MałyZUS:
                        continue;
                    case RodzajSkładnikaWypłaty.Korekta:
                        continue;
                    case RodzajSkładnikaWypłaty.OdchyłkaPłacowa:
                        continue;
                    case RodzajSkładnikaWypłaty.KosztySamochodu:
                        continue;
                    case RodzajSkładnikaWypłaty.Skladka:
                        continue;
                }
                throw new UnexpectedValueException((Soneta.Business.IRow)current, "Rodzaj");
            }
            // Equals max(basic + additional, 0) + settled. Example: basic 3000, additional −500,
            // settled −200 gives max(2500, 0) − 200 = 2300.
            return System.Math.Max(zasadnicze - dodatkowe, 0.0M) - rozliczane;
        }

        /// <summary>
        /// Main day/hour base. razem comes back as the completed sum divided by worked days, by
        /// worked hours (urlop2004), or by counted months (ekwiwalent). sumaElementow is the sum
        /// before that division. The result is true when at least one month was counted. zmienne
        /// selects which entries (by WahaniaWysokości) carry value.
        /// </summary>
        public bool Wylicz_PodstawaDni(
          FromTo zatrudnienie,
          int maxMies,
          bool ekwiwalent,
          bool urlop2004,
          out double razem,
          bool zmienne,
          bool niezależneDopełnienie,
          out double sumaElementow,
          out Soneta.Types.Time razemCzasprzepracowany)
        {
            PlaceModule module = this.Module;
            Soneta.Types.Date startNaliczania1 = this.StartNaliczania;
            bool wgDatyWyplaty = this.WgDatyWypłaty();
            // Elements and saved base records are read from indexes of the same kind (by date or
            // by employee), so both sources are consistent with WgDatyWypłaty.
            SubTable subTable = !wgDatyWyplaty ? (SubTable)module.WypElementy.WgPracownik[this.Pracownik] : module.WypElementy.WgDaty[this.Pracownik];
            SubTable subTableHistory = !wgDatyWyplaty ? (SubTable)module.PodstawyNieobec.WgPracownik[this.Pracownik, TypyPodstawNieobecnosci.UrlopWypoczynkowy] : module.PodstawyNieobec.WgDaty[this.Pracownik, TypyPodstawNieobecnosci.UrlopWypoczynkowy];
            // Per-source completion accumulators (DopInfo), used only when completion is not
            // independent per element.
            Hashtable hashtable = new Hashtable();
            int max = 0;
            YearMonth miesiac = new YearMonth(startNaliczania1);
            // A new manager per call, so the worked-time cache covers only the months visited in
            // this run.
            NaliczanieUrlop.MiesiąceManager miesiäceManager = new NaliczanieUrlop.MiesiąceManager(this, zatrudnienie, maxMies, urlop2004);
            // Only the first visited month of an equivalent calculation not based on payment dates
            // may be empty without stopping the walk.
            bool pierwszyMiesiac = !wgDatyWyplaty & ekwiwalent;
            razem = 0.0;
            // Months that contained an absence-sourced element. After the loop, every source's
            // completion norms and work are extended to these months.
            Set<YearMonth> set = new Set<YearMonth>();
            razemCzasprzepracowany = Soneta.Types.Time.Zero;
            // Walks back one calendar month at a time, starting from the month before
            // StartNaliczania. A month counts towards maxMies only if at least one element in it
            // was included (miesiacWliczony). A month with no included elements does not use up a
            // slot.
            while (max < maxMies)
            {
                miesiac = miesiac.AddMonths(-1);
                // Stops once the month lies wholly outside employment, for example the month
                // before hiring.
                FromTo fromTo = zatrudnienie * miesiac.ToFromTo();
                if (fromTo == FromTo.Empty)
                    break;
                object[] objArray1 = new object[1]
                {
           (object) miesiac.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL"))
                };
                this.Log.WriteLine("-- {0} ----------", objArray1);
                // A saved base record for the month, if any, replaces the month's elements unless
                // ekwiwalent is set (see ElementyDni).
                List<NaliczanieUrlop.ElementDni> elementDniList = this.ElementyDni(wgDatyWyplaty, ekwiwalent, new SubTable(subTable, fromTo), (PodstawaWypoczynkowego)new SubTable(subTableHistory, fromTo).GetNext());
                bool znaleziono = false;
                foreach (NaliczanieUrlop.ElementDni elementDni in elementDniList)
                {
                    if (elementDni.Typ != TypPodstawyUrlopu.Brak && zatrudnienie.Contains(elementDni.Okres.To))
                    {
                        znaleziono = true;
                        break;
                    }
                }
                // A month is found when some entry has a basis type other than Brak and ends
                // within employment. Otherwise the walk stops, except for the first-month case
                // described above.
                if (!znaleziono)
                {
                    if (pierwszyMiesiac)
                    {
                        this.Log.WriteLine("W pierwszym miesiącu nie znaleziono naliczonych elementów wliczanych do podstawy urlopu. Pominięto miesiąc.");
                    }
                    else
                    {
                        this.Log.WriteLine("Nie znaleziono naliczonych elementów wliczanych do podstawy urlopu. Cofanie zatrzymane.");
                        break;
                    }
                }
                pierwszyMiesiac = false;
                bool miesiacWliczony = false;
                foreach (NaliczanieUrlop.ElementDni elementDni in elementDniList)
                {
                    // For equivalents, elements paid for longer periods (ElementOkresowy) are
                    // excluded.
                    if (zatrudnienie.Contains(elementDni.Okres.To) && (!ekwiwalent || !NaliczanieUrlop.ElementOkresowy(elementDni.Element)))
                    {
                        bool wgWartosci = false;
                        bool zerowy = false;
                        bool wgOdchylek = false;
                        TypWspolczynnikaUrlopu typWspolczynnikaUrlopu = TypWspolczynnikaUrlopu.Brak;
                        // Chooses how the entry is valued. Stala uses deviations,
                        // SrednioMiesieczna uses its coefficient, KwotaWyplaconaZNieobec uses its
                        // value, and StawkaZaszeregowania uses the hourly-rate coefficient when
                        // the grading was hourly at the entry's end, otherwise deviations. A Brak
                        // entry sets no flag and is skipped, and an entry whose WahaniaWysokości
                        // differs from zmienne becomes zerowy.
                        switch (elementDni.Typ)
                        {
                            case TypPodstawyUrlopu.Stala:
                                // A Stala entry from a saved base has no Element, so it always
                                // ends up as zerowy here.
                                if (elementDni.Element != null && NaliczanieUrlop.Valid(elementDni, zmienne))
                                {
                                    wgOdchylek = true;
                                    break;
                                }
                                zerowy = true;
                                break;
                            case TypPodstawyUrlopu.SrednioMiesieczna:
                                if (NaliczanieUrlop.Valid(elementDni, zmienne))
                                {
                                    typWspolczynnikaUrlopu = elementDni.WspółczynnikTyp;
                                    break;
                                }
                                zerowy = true;
                                break;
                            case TypPodstawyUrlopu.KwotaWyplaconaZNieobec:
                                if (NaliczanieUrlop.Valid(elementDni, zmienne))
                                {
                                    wgWartosci = true;
                                    break;
                                }
                                zerowy = true;
                                break;
                            case TypPodstawyUrlopu.StawkaZaszeregowania:
                                if (!NaliczanieUrlop.Valid(elementDni, zmienne))
                                {
                                    zerowy = true;
                                    break;
                                }
                                if (this.Pracownik[elementDni.Okres.To].Etat.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.Godzinowa)
                                {
                                    typWspolczynnikaUrlopu = TypWspolczynnikaUrlopu.StawkaMiesięczna;
                                    break;
                                }
                                wgOdchylek = true;
                                break;
                        }
                        // A month is included only if MiesiąceManager has worked days for it, even
                        // when the element itself qualifies. Zero-valued elements (zerowy) still
                        // mark the month as included.
                        if ((wgWartosci || typWspolczynnikaUrlopu != TypWspolczynnikaUrlopu.Brak || zerowy || wgOdchylek) && miesiäceManager.Wliczany(elementDni))
                        {
                            miesiacWliczony = true;
                            if (zerowy)
                            {
                                object[] objArray2 = new object[1]
                                {
                  (object) elementDni.ToLog()
                                };
                                this.Log.WriteLine("Element (w kwocie 0.00): {0}", objArray2);
                            }
                            else
                            {
                                double a;
                                // Value source: a saved-base entry uses its stored amount, a
                                // deviation entry uses OdchyłkiUrlop, and any other element uses
                                // ElementPodstawaUrlopu.
                                if (elementDni.Element == null)
                                {
                                    a = (double)elementDni.Wartość;
                                    object[] objArray2 = new object[2]
                                    {
                  (object) elementDni.ToLog(),
                  (object) a
                                    };
                                    this.Log.WriteLine("Podstawa: {0}, {1}", objArray2);
                                }
                                else if (!wgOdchylek)
                                {
                                    a = (double)this.ElementPodstawaUrlopu(elementDni.Element);
                                    object[] objArray2 = new object[2]
                                    {
                  (object) elementDni.ToLog(),
                  (object) a
                                    };
                                    this.Log.WriteLine("Element (wartość): {0}, {1}", objArray2);
                                }
                                else
                                {
                                    a = (double)this.OdchyłkiUrlop(elementDni.Element);
                                    object[] objArray2 = new object[2]
                                    {
                  (object) elementDni.ToLog(),
                  (object) a
                                    };
                                    this.Log.WriteLine("Element (odchyłki): {0}, {1}", objArray2);
                                    // With this setting, deviation amounts are also rescaled by
                                    // the RodzajStawkiZaszeregowania coefficient.
                                    if (this.Element.Module.Config.Nieobecności.UrlopWypoczynkowy.PrzeliczajOdchyłki == OdchyłkiWPodstawieUrlopu.PrzeliczWsp)
                                        typWspolczynnikaUrlopu = TypWspolczynnikaUrlopu.RodzajStawkiZaszeregowania;
                                }
                                using (Log.Indent indent = this.Log.IncrementIndent())
                                {
                                    // Zero values skip rescaling, so no coefficients are looked up
                                    // for them.
                                    if (a != 0.0 && typWspolczynnikaUrlopu != TypWspolczynnikaUrlopu.Brak)
                                    {
                                        a = this.Przelicz_Wartość(elementDni, typWspolczynnikaUrlopu, a);
                                        object[] objArray2 = new object[1]
                                        {
                    (object) a
                                        };
                                        this.Log.WriteLine("Po przeliczeniu: {0}", objArray2);
                                    }
                                    // Exchange-rate rescaling applies after coefficient rescaling,
                                    // only to foreign-currency elements and only when the hook
                                    // agrees.
                                    if (a != 0.0 && this.ElementWWalucie(elementDni) && this.GetPrzeliczajElementyWWalucie(elementDni.Element, NaliczanieUrlop.PrzeliczajElementyWWalucieArgs.Empty))
                                    {
                                        a = this.Przelicz_WartośćWgZmianyKursu(elementDni.Element, a);
                                        object[] objArray2 = new object[1]
                                        {
                    (object) a
                                        };
                                        this.Log.WriteLine("Po przeliczeniu: {0}", objArray2);
                                    }
                                    if (ekwiwalent)
                                    {
                                        // Completion is decided per definition. Saved-base entries
                                        // never reach this point, because ekwiwalent makes
                                        // ElementyDni use elements only.
                                        if (!elementDni.Definicja.Nieobecnosci.Ekwiwalent.Dopelnienie)
                                        {
                                            this.Log.WriteLine("Wliczany bez dopełnienia");
                                        }
                                        else
                                        {
                                            int norma;
                                            int praca;
                                            this.WyliczCzasyDoDopełnienia((FromTo)(YearMonth)elementDni.Okres.To, elementDni.Element, urlop2004, zatrudnienie, out praca, out norma);
                                            // Independent completion scales each element by its
                                            // own month's factor. Otherwise the value is collected
                                            // per source and completed once after the loop.
                                            if (niezależneDopełnienie)
                                            {
                                                a = this.Dopełnienie(a, praca, norma);
                                            }
                                            else
                                            {
                                                IRow bazaZrodla = elementDni.Element.BazaZrodla;
                                                string str1 = (int)elementDni.Element.RodzajZrodla + "|";
                                                // Source key: the numeric source kind, then the
                                                // source row's type and ID, or the definition ID
                                                // when there is no source row. Example: kind 2 with
                                                // no source and definition 40 gives "2|40".
                                                string str2 = bazaZrodla != null ? str1 + (object)bazaZrodla.GetType() + "|" + (object)bazaZrodla.ID : str1 + (object)elementDni.Definicja.ID;
                                                NaliczanieUrlop.DopInfo dopInfo = (NaliczanieUrlop.DopInfo)hashtable[(object)str2];
                                                if (dopInfo == null)
                                                {
                                                    hashtable.Add((object)str2, (object)(dopInfo = new NaliczanieUrlop.DopInfo()));
                                                    dopInfo.element = elementDni.Element;
                                                }
                                                dopInfo.kwota += a;
                                                Hashtable miesiące = dopInfo.miesiące;
                                                // Norm and work days are added once per source per
                                                // month, so a second element from the same source in
                                                // that month adds only to kwota.
                                                if (!miesiące.ContainsKey((object)miesiac))
                                                {
                                                    dopInfo.miesiące.Add((object)miesiac, (object)null);
                                                    dopInfo.norma += norma;
                                                    dopInfo.praca += praca;
                                                }
                                                // The amount is excluded from razem here and added
                                                // back after completion in the post-loop step.
                                                a = 0.0;
                                                // Only absence-sourced definitions register the
                                                // month, and each month is registered once.
                                                if (!set.ContainsKey(miesiac) && elementDni.Definicja.RodzajZrodla == RodzajŹródłaWypłaty.ElementNieobecnosci)
                                                    set.Add(miesiac);
                                            }
                                        }
                                    }
                                    razem += a;
                                }
                            }
                        }
                    }
                }
                // Only months with at least one included entry use up one of the maxMies slots.
                if (miesiacWliczony)
                {
                    ++max;
                    object[] objArray = new object[1]
                    {
             (object) fromTo.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL"))
                    };
                    this.Log.WriteLine("Wliczany miesiąc:     {0}", objArray);
                }
            }
            // Each source is completed over its own months plus the absence months it lacked.
            // Example: kwota 3000 with norma 60 and praca 50 adds 3000 × 60/50 = 3600 to razem.
            if (!niezależneDopełnienie)
            {
                this.Log.WriteLine("Dopełnianie elementów");
                using (this.Log.IncrementIndent())
                {
                    foreach (NaliczanieUrlop.DopInfo dopInfo in (IEnumerable)hashtable.Values)
                    {
                        this.Log.WriteLine("Element: " + dopInfo.element.Definicja.Nazwa + ", wartość: " + dopInfo.kwota.ToString());
                        int norma1;
                        int praca1;
                        // Note the argument order: norma comes before praca here, while
                        // WyliczCzasyDoDopełnienia returns praca first.
                        this.UzupełnijCzasyDoDopełnienia(dopInfo, set, urlop2004, zatrudnienie, out norma1, out praca1);
                        int normaRazem = dopInfo.norma + norma1;
                        int pracaRazem = dopInfo.praca + praca1;
                        this.Log.WriteLine(" norma/praca (dni): " + normaRazem.ToString() + "/" + pracaRazem.ToString());
                        using (this.Log.IncrementIndent())
                            razem += this.Dopełnienie(dopInfo.kwota, pracaRazem, normaRazem);
                    }
                }
            }
            object[] objArray3 = new object[1]
            {
         (object) miesiac.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL"))
            };
            this.Log.WriteLine("-----------------", objArray3);
            // Captured after completion and before the division below.
            sumaElementow = razem;
            object[] objArray4 = new object[1]
            {
         (object) sumaElementow
            };
            this.Log.WriteLine("Suma wartości elementów:     {0}", objArray4);
            if (razem != 0.0)
            {
                // Equivalents divide by months with worked days: for example 9000 over 3 months
                // gives 3000. Holiday bases divide by worked hours (urlop2004) or days: for
                // example 9000 over 60 days gives 150. A divisor of zero or less sets razem to 0
                // and returns false.
                if (ekwiwalent)
                {
                    int mies = miesiäceManager.LiczbaMies(max);
                    object[] objArray1 = new object[1]
                    {
             (object) mies
                    };
                    this.Log.WriteLine("Ilość miesięcy:       {0}", objArray1);
                    if (mies <= 0)
                    {
                        razem = 0.0;
                        return false;
                    }
                    razem /= (double)mies;
                }
                else
                {
                    this.Log.WriteLine("Wliczane miesiące");
                    // Sums the most recent cached months with worked days, limited to max and to
                    // maxMies.
                    CzasDni czasDni = miesiäceManager.Praca(max);
                    if (urlop2004)
                    {
                        object[] objArray1 = new object[1]
                        {
               (object) czasDni.Czas
                        };
                        razemCzasprzepracowany = czasDni.Czas;
                        this.Log.WriteLine("Razem czas przepracowany:   {0}", objArray1);
                        if (czasDni.Czas <= Soneta.Types.Time.Zero)
                        {
                            razem = 0.0;
                            return false;
                        }
                        razem /= czasDni.Czas.TotalHours;
                    }
                    else
                    {
                        object[] objArray1 = new object[1]
                        {
               (object) czasDni.Dni
                        };
                        this.Log.WriteLine("Razem ilość dni przepracowanych:   {0}", objArray1);
                        if (czasDni.Dni <= 0)
                        {
                            razem = 0.0;
                            return false;
                        }
                        razem /= (double)czasDni.Dni;
                    }
                }
            }
            object[] objArray5 = new object[1]
            {
         (object) razem
            };
            this.Log.WriteLine("Podstawa ~dni/godz:       {0}", objArray5);
            // When razem is zero no division happens, and the result depends only on whether any
            // month was counted.
            return max > 0;
        }

        /// <summary>
        /// Hourly base over okres from elements that compute before this one. Each included element
        /// adds value/norm hours, optionally rescaled and completed. For equivalents, nominal
        /// values are collected separately into pnominalna. The result is false only when
        /// completion was needed and the period had a norm but no work.
        /// </summary>
        protected bool Wylicz_PodstawaCzas(
          FromTo okres,
          Soneta.Types.Time norma,
          out double czas,
          out decimal pnominalna,
          bool wszystkieElementy,
          bool ekwiwalent)
        {
            czas = 0.0;
            pnominalna = 0.0M;
            // Only elements whose algorithm priority is lower than this element's are considered,
            // and reversal settlements are skipped.
            int priorytet1 = this.Element.Definicja.Algorytm.Priorytet;
            bool brakPracy = false;
            SubTable subTable = new SubTable((SubTable)this.Module.WypElementy.WgPracownik[this.Pracownik], okres);
            // -1 marks "not computed yet". Wylicz_Wspolczynnik runs at most once per call.
            double numerator = -1.0;
            Soneta.Types.Time normaOkresu = Soneta.Types.Time.Empty;
            Soneta.Types.Time time = Soneta.Types.Time.Empty;
            double num1 = 0.0;
            Dictionary<ValueTuple<IBazaZrodlaWyplaty, DefinicjaElementu>, (WypElement element, decimal wartość)> dictionary = new Dictionary<ValueTuple<IBazaZrodlaWyplaty, DefinicjaElementu>, (WypElement, decimal)>();
            foreach (WypElement wypElement in subTable)
            {
                if (!wypElement.RozliczenieStorna && priorytet1 > wypElement.Definicja.Algorytm.Priorytet)
                {
                    bool wchodzi = false;
                    bool wgWspolczynnika = false;
                    bool doDopelnienia = false;
                    DefinicjaElementu podstawaUrlopu = this.PodstawaUrlopu(wypElement);
                    bool pomniejsza;
                    // Without an absence every element counts as reduced. Otherwise the reduction
                    // kinds Brak and PominUnormowaniaDniDoPodstawy do not count.
                    if (this.Nieobecność == null)
                    {
                        pomniejsza = true;
                    }
                    else
                    {
                        RodzajPomniejszenia rodzajPomniejszenia = this.Nieobecność.Definicja.Pomniejsza(wypElement, podstawaUrlopu.Algorytm.Korekta);
                        pomniejsza = rodzajPomniejszenia != RodzajPomniejszenia.Brak && rodzajPomniejszenia != RodzajPomniejszenia.PominUnormowaniaDniDoPodstawy;
                    }
                    // Stala enters when reduced. The averaged kinds enter, and are completed, only
                    // when wszystkieElementy is set. StawkaZaszeregowania enters by reduction with
                    // coefficient scaling for a non-hourly grading, or like the averaged kinds for
                    // an hourly one. Brak never enters.
                    switch (this.PodstawaUrlopu(podstawaUrlopu).Typ)
                    {
                        case TypPodstawyUrlopu.Stala:
                            wchodzi = pomniejsza;
                            break;
                        case TypPodstawyUrlopu.SrednioMiesieczna:
                        case TypPodstawyUrlopu.KwotaWyplaconaZNieobec:
                            wchodzi = doDopelnienia = wszystkieElementy;
                            break;
                        case TypPodstawyUrlopu.StawkaZaszeregowania:
                            // The assignments nest: the chosen flag (wgWspolczynnika or
                            // doDopelnienia) receives the same value as wchodzi.
                            wchodzi = this.Pracownik[wypElement.Okres.To].Etat.Zaszeregowanie.RodzajStawki != RodzajStawkiZaszeregowania.Godzinowa ? (wgWspolczynnika = pomniejsza) : (doDopelnienia = wszystkieElementy);
                            break;
                    }
                    object[] objArray = new object[1]
                    {
             (object) wypElement.ToLog()
                    };
                    this.Log.WriteLine("Element: {0}", objArray);
                    using (Log.Indent indent = this.Log.IncrementIndent())
                    {
                        if (!wchodzi)
                        {
                            this.Log.WriteLine("nie wchodzi");
                        }
                        else
                        {
                            decimal nominalna;
                            // Elements with a nominal value bypass the hourly sum entirely and are
                            // handled through the dictionary.
                            if (ekwiwalent && NaliczanieUrlop.WyliczWartośćNominalną(wypElement, out nominalna))
                            {
                                object[] objArray1 = new object[1]
                                {
                   (object) nominalna
                                };
                                this.Log.WriteLine("Wartość nominalna: {0}", objArray1);
                                bool flag5;
                                if (wypElement is IŻródłoWgDefinicji)
                                    flag5 = ((IŻródłoWgDefinicji)wypElement).WgDefinicji;
                                else
                                    flag5 = false;
                                // Sources that calculate by definition are keyed by source and
                                // definition; the others by source alone.
                                ValueTuple<IBazaZrodlaWyplaty, DefinicjaElementu> key = flag5 ? new ValueTuple<IBazaZrodlaWyplaty, DefinicjaElementu>(wypElement.BazaZrodla, wypElement.Definicja) : new ValueTuple<IBazaZrodlaWyplaty, DefinicjaElementu>(wypElement.BazaZrodla, (DefinicjaElementu)null);
                                ValueTuple<WypElement, decimal> valueTuple1 = new ValueTuple<WypElement, decimal>(wypElement, nominalna);
                                ValueTuple<WypElement, decimal> valueTuple2;
                                // For each key the element with the latest period end wins, so
                                // only one nominal amount per key is added.
                                if (!dictionary.TryGetValue(key, out valueTuple2))
                                    dictionary.Add(key, valueTuple1);
                                else if (valueTuple1.Item1.Okres.To > valueTuple2.Item1.Okres.To)
                                    dictionary[key] = valueTuple1;
                                continue;
                            }
                            // The actual value is completed only when the element was marked for
                            // completion and its definition enables completion for equivalents.
                            bool wartośćRzeczywista = doDopelnienia && wypElement.Definicja.Nieobecnosci.Ekwiwalent.Dopelnienie;
                            double v;
                            Soneta.Types.Time n;
                            this.WyliczWartośćElementu(wypElement, norma, wartośćRzeczywista, out v, out n);
                            object[] objArray2 = new object[2]
                            {
               (object) v,
               (object) n
                            };
                            this.Log.WriteLine("Wartość: {0}/{1}", objArray2);
                            if (v != 0.0 && wgWspolczynnika)
                            {
                                // The scaling is the ratio computed in Wylicz_Wspolczynnik, shared
                                // by all non-hourly grading elements of this call.
                                if (numerator == -1.0)
                                    numerator = this.Wylicz_Wspolczynnik((System.Collections.IEnumerable)subTable, priorytet1, okres);
                                v *= numerator;
                                object[] objArray3 = new object[1]
                                {
                   (object) v
                                };
                                this.Log.WriteLine("Po przeliczeniu: {0}", objArray3);
                            }
                            if (v != 0.0 && wartośćRzeczywista)
                            {
                                if (normaOkresu == Soneta.Types.Time.Empty)
                                {
                                    normaOkresu = this.Pracownik.Czasy.Norma(okres).Czas;
                                    time = this.Pracownik.Czasy.PracaRozliczana(okres).Czas;
                                    object[] objArray3 = new object[1]
                                    {
                     (object) normaOkresu
                                    };
                                    this.Log.WriteLine("Norma: {0}", objArray3);
                                    object[] objArray4 = new object[1]
                                    {
                     (object) time
                                    };
                                    this.Log.WriteLine("Praca: {0}", objArray4);
                                    // The completion factor is the period norm over settled work,
                                    // for example 168 h / 140 h = 1.2. With both zero it is 1.
                                    // With work zero and a norm present it is 0, and brakPracy
                                    // makes the method return false.
                                    if (time != Soneta.Types.Time.Zero)
                                    {
                                        num1 = normaOkresu / time;
                                    }
                                    else if (normaOkresu == Soneta.Types.Time.Zero)
                                    {
                                        num1 = 1.0;
                                    }
                                    else
                                    {
                                        this.Log.WriteLine("Czas przepracowany w miesiącu wynosi ZERO. Nie można wyliczyć współczynnika dopełnienia i naliczyć ekwiwalentu.");
                                        System.Diagnostics.Trace.WriteLine($"Czas przepracowany w miesiącu wynosi ZERO. Nie można wyliczyć współczynnika dopełnienia i naliczyć ekwiwalentu. Pracownik {this.Pracownik}, element '{wypElement.Definicja.Nazwa}' za okres {wypElement.Okres.ToString((string)null, (IFormatProvider)new CultureInfo("pl-PL"))}.", "Naliczanie wypłat");
                                        num1 = 0.0;
                                        brakPracy = true;
                                    }
                                    object[] objArray5 = new object[1]
                                    {
                     (object) num1
                                    };
                                    this.Log.WriteLine("Współczynik dopełnienia: {0}", objArray5);
                                }
                                v *= num1;
                                object[] objArray6 = new object[1]
                                {
                   (object) v
                                };
                                this.Log.WriteLine("Po dopełnieniu: {0}", objArray6);
                            }
                            // Converts to a per-hour amount using the hours returned by
                            // WyliczWartośćElementu. Zero hours contribute 0.
                            v = n == Soneta.Types.Time.Zero ? 0.0 : v / n.TotalHours;
                            object[] objArray7 = new object[1]
                            {
               (object) v
                            };
                            this.Log.WriteLine("Podstawa/h: {0}", objArray7);
                            czas += v;
                        }
                    }
                }
            }
            // pnominalna is the sum of the winning nominal amount per key and is not divided by
            // hours.
            if (dictionary.Count > 0)
            {
                this.Log.WriteLine("Elementy wg wartości nominalnej");
                foreach ((WypElement first, decimal second) in dictionary.Values)
                {
                    object[] objArray = new object[2]
                    {
             (object) first.ToLog(),
             (object) second
                    };
                    this.Log.WriteLine(" * {0}: {1}", objArray);
                    pnominalna += second;
                }
            }
            // A missing-work case does not stop the loop; czas still holds whatever the other
            // elements added.
            return !brakPracy;
        }

        /// <summary>
        /// Value and hours of one element for the hourly base. If the absence reduces this element
        /// by absence parameters, its reduction component for this absence supplies both, with the
        /// signs flipped. Otherwise the value is the actual or the nominal amount and the hours are
        /// the given norm.
        /// </summary>
        protected void WyliczWartośćElementu(
          WypElement element,
          Soneta.Types.Time norma,
          bool wartośćRzeczywista,
          out double v,
          out Soneta.Types.Time n)
        {
            // GetRodzajPomniejszenia needs Nieobecność, which the first condition guarantees.
            if (this.Nieobecność != null && this.GetRodzajPomniejszenia(element) == RodzajPomniejszenia.ParametryNieobecności)
            {
                WypSkladnikPomniejszenie pomniejszenie = element[this.Nieobecność];
                // The reduction must have negative, non-empty time and overlap this component's
                // period. Otherwise value and hours are both zero.
                if (pomniejszenie != null && (Soneta.Types.Time)pomniejszenie.Czas < Soneta.Types.Time.Zero && ((Soneta.Types.Time)pomniejszenie.Czas != Soneta.Types.Time.Empty && pomniejszenie.Okres * this.Składnik.Okres != FromTo.Empty))
                {
                    WypSkladnikGłówny skladnikGlowny = element.SkładnikGłówny;
                    // Proportional reductions, when the 30/30 configuration option is on and a
                    // main component exists, are revalued through the non-public
                    // wartośćProporcjonalnie method with the main value, element period, reduction
                    // period and false. Otherwise the reduction value is negated.
                    if (!(pomniejszenie is WypSkladnikPomniejszenie.Proporcjonalne pomniejszenieProporcjonalne) || skladnikGlowny == null || !((PlaceModule.WypElementRow)element).Module.Config.Nieobecności.Pomniejszenia.LiczWynagrodzeniaDla3030)
                        v = -(double)pomniejszenie.Wartosc;
                    else
                        v = (double)typeof(WypSkladnikPomniejszenie.Proporcjonalne).GetMethod("wartośćProporcjonalnie", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pomniejszenieProporcjonalne, new object[4]
                        {
               skladnikGlowny.Wartosc,
               element.Okres,
               pomniejszenieProporcjonalne.Okres,
               false
                        });
                    n = -pomniejszenie.Czas;
                    return;
                }
                v = 0.0;
                n = Soneta.Types.Time.Zero;
                return;
            }
            // Reached when there is no absence or its reduction kind is not ParametryNieobecności.
            if (wartośćRzeczywista)
            {
                v = (double)element.Wartosc;
                n = norma;
                return;
            }
            v = (double)element.WartośćNominalna;
            n = norma;
        }

        /// <summary>
        /// True for definitions computed once, over more than one month, or over more than four
        /// days. Examples: every 2 months gives true, 1 month gives false, 5 days gives true. A
        /// null element gives false.
        /// </summary>
        protected static bool ElementOkresowy(WypElement element)
        {
            if (element != null)
            {
                switch (element.Definicja.OkresNaliczania.Typ)
                {
                    case TypOkresuNaliczania.Miesiace:
                        return element.Definicja.OkresNaliczania.Ilosc > 1;

                    case TypOkresuNaliczania.Raz:
                        return true;

                    case TypOkresuNaliczania.Dni:
                        return element.Definicja.OkresNaliczania.Ilosc > 4;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the month's entries. Without a saved base record, or for equivalents, each
        /// element becomes an entry with its resolved definition and basis. Otherwise each non-zero
        /// stored amount of the record becomes one entry with a fixed basis and coefficient type.
        /// </summary>
        private List<NaliczanieUrlop.ElementDni> ElementyDni(
          bool wgDatyWypłaty,
          bool ekwiwalent,
          SubTable elementy,
          PodstawaWypoczynkowego podstawa)
        {
            List<NaliczanieUrlop.ElementDni> elementDniList = new List<NaliczanieUrlop.ElementDni>();
            if (podstawa == null || ekwiwalent)
            {
                foreach (WypElement element in elementy)
                {
                    // Reversal settlements are skipped, except in by-payment-date mode when the
                    // reversed and reversing rows fall in different declaration months.
                    if (!element.RozliczenieStorna || wgDatyWypłaty && ((PlaceModule.StornoElementuRow)element.Storno).Stornowany.MiesiacDeklaracji != ((PlaceModule.StornoElementuRow)element.Storno).Stornujacy.MiesiacDeklaracji)
                    {
                        DefinicjaElementu podstawaUrlopuDni = this.PodstawaUrlopuDni(element);
                        PodstawaUrlopu podstawaUrlopu = this.PodstawaUrlopu(podstawaUrlopuDni);
                        elementDniList.Add(new NaliczanieUrlop.ElementDni(element, podstawaUrlopuDni, podstawaUrlopu.Typ, podstawaUrlopu.WspolczynnikTyp, element.Definicja.Nieobecnosci.WahaniaWysokosci));
                    }
                }
            }
            else
            {
                // The fifth argument is the WahaniaWysokości flag. Only the "significant" paid
                // amount sets it to true, so Valid includes it only when zmienne is true.
                if (podstawa.WNominalnej != Decimal.Zero)
                    elementDniList.Add(new NaliczanieUrlop.ElementDni(podstawa, podstawa.WNominalnej, TypPodstawyUrlopu.Stala, TypWspolczynnikaUrlopu.Brak, false));
                if (podstawa.WWyplaconejMale != Decimal.Zero)
                    elementDniList.Add(new NaliczanieUrlop.ElementDni(podstawa, podstawa.WWyplaconejMale, TypPodstawyUrlopu.KwotaWyplaconaZNieobec, TypWspolczynnikaUrlopu.Brak, false));
                if (podstawa.WWyplaconejZnaczne != Decimal.Zero)
                    elementDniList.Add(new NaliczanieUrlop.ElementDni(podstawa, podstawa.WWyplaconejZnaczne, TypPodstawyUrlopu.KwotaWyplaconaZNieobec, TypWspolczynnikaUrlopu.Brak, true));
                if (podstawa.PrzeliczaneStawka != Decimal.Zero)
                    elementDniList.Add(new NaliczanieUrlop.ElementDni(podstawa, podstawa.PrzeliczaneStawka, TypPodstawyUrlopu.SrednioMiesieczna, TypWspolczynnikaUrlopu.RodzajStawkiZaszeregowania, false));
                if (podstawa.PrzeliczaneMinimalne != Decimal.Zero)
                    elementDniList.Add(new NaliczanieUrlop.ElementDni(podstawa, podstawa.PrzeliczaneMinimalne, TypPodstawyUrlopu.SrednioMiesieczna, TypWspolczynnikaUrlopu.NajnizszeMinimalnegoWynagrodzenia, false));
                // When the record holds no amounts, one zero entry is added. This keeps the month
                // "found" so the backward walk continues, while the entry contributes 0.
                if (elementDniList.Count == 0)
                    elementDniList.Add(new NaliczanieUrlop.ElementDni(podstawa, Decimal.Zero, TypPodstawyUrlopu.SrednioMiesieczna, TypWspolczynnikaUrlopu.Stala, false));
            }
            return elementDniList;
        }

        /// <summary>
        /// An entry carries value only when its WahaniaWysokości flag equals the requested zmienne.
        /// </summary>
        private static bool Valid(NaliczanieUrlop.ElementDni element, bool zmienne)
        {
            return element.WahaniaWysokości == zmienne;
        }

        /// <summary>
        /// Such a basis always rescales to 0 through the Stala coefficient in Przelicz_Wartość.
        /// </summary>
        private static bool Zerowa(PodstawaUrlopu p)
        {
            return p.Typ == TypPodstawyUrlopu.SrednioMiesieczna && p.WspolczynnikTyp == TypWspolczynnikaUrlopu.Stala;
        }

        /// <summary>
        /// Ratio of the expected basic pay to the actual basic pay. The expected pay is the hourly
        /// grading rate at the current period end times the norm hours of okres, converted to PLN
        /// at that date. The actual pay is the sum of lower-priority basic elements. Example: 25/h
        /// × 168 h = 4200 against 3500 gives 1.2. A zero sum gives 0.
        /// </summary>
        protected double Wylicz_Wspolczynnik(
          System.Collections.IEnumerable elementy,
          int priorytet,
          FromTo okres)
        {
            decimal zasadnicze = 0.0M;
            foreach (WypElement element in elementy)
            {
                if (priorytet > element.Definicja.Algorytm.Priorytet && element.Definicja.Info.Zasadnicze)
                    zasadnicze += element.Wartosc;
            }
            if (zasadnicze == Decimal.Zero)
                return 0.0;
            // The norm is taken for okres, but the rate is taken at the current element's period
            // end.
            Soneta.Types.Currency currency = (Soneta.Types.Currency)(NaliczanieUrlop.StawkaZaszeregowania1h(this.Pracownik, this.Element.Okres.To) * this.Pracownik.Czasy.Norma(okres).Czas);
            if (currency.Symbol != "PLN")
            {
                Soneta.Types.Date to = this.Element.Okres.To;
                currency = this.Element.Pracownik.GetTabelaKursowa(to).Przelicz(currency, to);
            }
            return (double)(currency.Value / zasadnicze);
        }

        /// <summary>
        /// Adds the norm and work days of every listed month the source has no record for, leaving
        /// months already counted in info unchanged.
        /// </summary>
        private void UzupełnijCzasyDoDopełnienia(
          NaliczanieUrlop.DopInfo info,
          IEnumerable<YearMonth> miesiąceDoDopełnienia,
          bool urlop2004,
          FromTo zatrudnienie,
          out int norma2,
          out int praca2)
        {
            norma2 = 0;
            praca2 = 0;
            foreach (YearMonth yearMonth in miesiąceDoDopełnienia)
            {
                if (!info.miesiące.Contains(yearMonth))
                {
                    int praca;
                    int norma;
                    this.WyliczCzasyDoDopełnienia((FromTo)yearMonth, info.element, urlop2004, zatrudnienie, out praca, out norma);
                    norma2 += norma;
                    praca2 += praca;
                }
            }
        }

        /// <summary>
        /// Norm and work days for one month and one element. The norm counts the whole month, while
        /// work counts only the part within employment. Non-reducing absences are added to work for
        /// per-day algorithms, and work is capped at the norm.
        /// </summary>
        private void WyliczCzasyDoDopełnienia(
          FromTo okrMies,
          WypElement element,
          bool urlop2004,
          FromTo zatrudnienie,
          out int praca,
          out int norma)
        {
            FromTo p = okrMies * zatrudnienie;
            bool pierwsza;
            // The external algorithm must return exactly two non-negative numbers, [norma, praca];
            // anything else throws RowException.
            if (this.normaInfo != null)
            {
                this.Log.WriteLine("Współczynnik dopełnienia wyliczany przy pomocy zewnętrznego algorytmu");
                int[] array = this.normaInfo.WspółczynnikDopełnienia(this.Log, element, p, okrMies);
                if (array.Length != 2 || array[0] < 0 || array[1] < 0)
                    throw new RowException((Soneta.Business.IRow)element, CoreTools.Translate("Metoda NormaInfo.WspółczynnikDopełnienia musi zwrócić tablicę z dokładnie dwoma, nie ujemnymi elementami"));
                norma = array[0];
                praca = array[1];
            }
            else if (urlop2004)
            {
                // The urlop2004 norm counts all norm days of the month; the other branch counts
                // only working days.
                norma = this.Pracownik.Czasy.KalkPlanu.Norma(okrMies).Dni;
                if (this.WgCzasuPracy())
                    praca = this.Pracownik.Czasy.KalkPracy.PracaRozliczana(p).Dni;
                else
                    praca = this.Pracownik.Czasy.Norma(p).Dni - this.Pracownik.Czasy.NormaNie(p).Dni;
            }
            else
            {
                // Outside urlop2004 both counts are restricted to working days.
                norma = this.Pracownik.Czasy.KalkPlanu.Norma(okrMies, Dzien.Pracy).Dni;
                praca = this.Pracownik.Czasy.KalkPracy.Praca(p, Dzien.Pracy).Dni;
            }
            int dniNiepomniejszające = 0;
            pierwsza = true;
            // Absences that do not reduce the element count as worked days, but only when the
            // algorithm's base is per day.
            if (element.Definicja.Algorytm.KreatorAlgorytmu.PodstawaZa == PodstawaAlgorytmuZa.PodstawaDnia)
            {
                foreach (OkresNieobecności okresNieobecności in this.Pracownik.Czasy.Nieobecnosci(p))
                {
                    if (okresNieobecności.Definicja.Pomniejsza(element, element.Definicja.Algorytm.Korekta) == RodzajPomniejszenia.Brak)
                    {
                        int dni = okresNieobecności.Norma().Dni;
                        dniNiepomniejszające += dni;
                        if (pierwsza)
                        {
                            pierwsza = false;
                            this.Log.WriteLine("Nieobecności niepomniejszające naliczane wynagrodzenie (dni pracy)");
                        }
                        object[] objArray = new object[2]
                        {
             (object) okresNieobecności.ToLog(),
             (object) dni
                        };
                        this.Log.WriteLine("   * {0} = {1}", objArray);
                    }
                }
            }
            praca += dniNiepomniejszające;
            object[] objArray1 = new object[3]
            {
         (object) norma,
         (object) praca,
         (object) p.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL"))
            };
            this.Log.WriteLine("Norma/praca (dni): {0}/{1}, okres zatrudnienia: {2}", objArray1);
            // Example: norma 21, praca 15 plus 4 non-reducing days gives 19 and is kept, while a
            // total of 23 would be capped at 21.
            if (praca <= norma)
                return;
            praca = norma;
            object[] objArray2 = new object[2]
            {
         (object) norma,
         (object) praca
            };
            this.Log.WriteLine("    Czas pracy ograniczono do normy, norma/praca={0}/{1}", objArray2);
        }

        /// <summary>
        /// Returns the element's nominal value when it is non-zero. Otherwise, for job elements
        /// with a nominal monthly rate, it returns nominal basic pay at the period end converted to
        /// PLN. Any other element returns false with nominalna 0.
        /// </summary>
        [TranslateIgnore]
        private static bool WyliczWartośćNominalną(WypElement element, out decimal nominalna)
        {
            nominalna = element.WartośćNominalna;
            if (nominalna != Decimal.Zero)
                return true;
            // The converted value is passed through its string form into decimal.Parse, so the
            // parse follows the current culture.
            if (element is WypElementEtat && element.PracHistoria.Etat.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.MiesiecznaNominalna)
            {
                DoubleCy zasadnicze = AlgorytmyPłacowe.ZasadniczeNominalne(element.Pracownik, element.Okres.To);
                nominalna = decimal.Parse(element.PrzeliczNaPln(zasadnicze).Value.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the configuration sub-node in force at data and converts its attribute with the
        /// invariant culture. A non-null attribute of a type the converter rejects throws
        /// ConvertToDblCyException, naming the definition and node.
        /// </summary>
        private DoubleCy ConvertToDblCy(DefinicjaElementu definicja, CfgNode node, Soneta.Types.Date data)
        {
            object obj = node.FindSubNode(data, true).Attribute;
            if (obj != null && !doubleCyConverter.CanConvertFrom((ITypeDescriptorContext)null, obj.GetType()))
                throw new NaliczanieUrlop.ConvertToDblCyException(definicja, node.Name);
            return (DoubleCy)doubleCyConverter.ConvertFrom((ITypeDescriptorContext)null, CultureInfo.InvariantCulture, obj);
        }

        /// <summary>
        /// Marker argument type with a single shared Empty instance; the private constructor
        /// prevents other instances.
        /// </summary>
        protected class PrzeliczajElementyWWalucieArgs : EventArgs
        {
            public static NaliczanieUrlop.PrzeliczajElementyWWalucieArgs Empty = new NaliczanieUrlop.PrzeliczajElementyWWalucieArgs();

            private PrzeliczajElementyWWalucieArgs()
            {
            }
        }

        /// <summary>
        /// Marker argument type for GetWgDatyKursu, used the same way through its Empty instance.
        /// </summary>
        protected class WgDatyKursuArgs : EventArgs
        {
            public static NaliczanieUrlop.WgDatyKursuArgs Empty = new NaliczanieUrlop.WgDatyKursuArgs();

            private WgDatyKursuArgs()
            {
            }
        }

        /// <summary>
        /// One month's unit of base input, made either from a payroll element or from an amount of
        /// a saved base record. Record-based entries have no Element or Definicja, so code that
        /// uses those properties must check for that or be unreachable for such entries.
        /// </summary>
        private class ElementDni
        {
            public Soneta.Types.Date DataKursu { get; }

            public DefinicjaElementu Definicja { get; private set; }

            public WypElement Element { get; private set; }

            public TypPodstawyUrlopu Typ { get; private set; }

            public TypWspolczynnikaUrlopu WspółczynnikTyp { get; private set; }

            public decimal Wartość { get; private set; }

            public FromTo Okres { get; private set; }

            public bool WahaniaWysokości { get; private set; }

            /// <summary>
            /// Entry from a saved base record. It covers the record's whole month, and its exchange
            /// date is the record's payment date.
            /// </summary>
            public ElementDni(
              PodstawaWypoczynkowego podstawa,
              decimal wartość,
              TypPodstawyUrlopu typ,
              TypWspolczynnikaUrlopu współczynnikTyp,
              bool wahaniaWysokości)
            {
                this.Okres = podstawa.Miesiąc.ToFromTo();
                this.Wartość = wartość;
                this.Typ = typ;
                this.WspółczynnikTyp = współczynnikTyp;
                this.WahaniaWysokości = wahaniaWysokości;
                this.DataKursu = ((PlaceModule.PodstawaNieobecnosciRow)podstawa).DataWyplaty;
            }

            /// <summary>
            /// Entry from an element. The value and period are the element's own, while definicja
            /// may be the grading element's definition chosen by PodstawaUrlopuDni.
            /// </summary>
            public ElementDni(
              WypElement element,
              DefinicjaElementu definicja,
              TypPodstawyUrlopu typ,
              TypWspolczynnikaUrlopu współczynnikTyp,
              bool wahaniaWysokości)
            {
                this.Element = element;
                this.Definicja = definicja;
                this.Okres = element.Okres;
                this.Wartość = element.Wartosc;
                this.Typ = typ;
                this.WspółczynnikTyp = współczynnikTyp;
                this.WahaniaWysokości = wahaniaWysokości;
                this.DataKursu = this.Element.DataKursu;
            }

            /// <summary>
            /// Without an element, the basis type is shown in Polish captions, with the coefficient
            /// type appended for SrednioMiesieczna.
            /// </summary>
            public string ToLog()
            {
                if (this.Element != null)
                    return this.Element.ToLog();
                return this.Typ != TypPodstawyUrlopu.SrednioMiesieczna ? CaptionAttribute.EnumToString((System.Enum)this.Typ, new CultureInfo("pl-PL")) : CaptionAttribute.EnumToString((System.Enum)this.Typ, new CultureInfo("pl-PL")) + "/" + CaptionAttribute.EnumToString((System.Enum)this.WspółczynnikTyp, new CultureInfo("pl-PL"));
            }

            public override string ToString()
            {
                if (this.Element != null)
                    return this.Element.ToString();
                return this.Typ != TypPodstawyUrlopu.SrednioMiesieczna ? CaptionAttribute.EnumToString((System.Enum)this.Typ) : CaptionAttribute.EnumToString((System.Enum)this.Typ) + "/" + CaptionAttribute.EnumToString((System.Enum)this.WspółczynnikTyp);
            }
        }

        /// <summary>
        /// Completion accumulator for one payment source. It holds the first element seen, the
        /// summed amount, summed norm/work days, and the months already counted (keys only).
        /// </summary>
        private class DopInfo
        {
            public Hashtable miesiące = new Hashtable();
            public WypElement element;
            public double kwota;
            public int praca;
            public int norma;
        }

        /// <summary>
        /// Raised when a configured coefficient value cannot be converted to DoubleCy; the message
        /// names the definition and the coefficient node.
        /// </summary>
        private class ConvertToDblCyException : RowException
        {
            public ConvertToDblCyException(DefinicjaElementu definicja, string name)
              : base((Soneta.Business.IRow)definicja, string.Format("Błąd naliczania podstawy urlopu.\nElementy typu '{0}' są przeliczane zgodnie ze współczynnikiem '{1}'.\nProgram nie potrafi skonwertować tego współczynnika do typu 'DoubleCy'.", definicja, name))
            {
            }
        }

        /// <summary>
        /// Shared base for the temporary-worker calculations. It exposes the parent's element,
        /// component, employee, absence, log and module, and finds employment periods linked to the
        /// client department.
        /// </summary>
        protected abstract class PracownikTymczasowyBase
        {
            protected readonly NaliczanieUrlop Naliczanie;

            protected WypElement Element
            {
                get
                {
                    return this.Naliczanie.Element;
                }
            }

            protected WypSkladnik Składnik
            {
                get
                {
                    return this.Naliczanie.Składnik;
                }
            }

            protected Soneta.Kadry.Pracownik Pracownik
            {
                get
                {
                    return this.Naliczanie.Pracownik;
                }
            }

            protected Soneta.Kalend.Nieobecnosc Nieobecność
            {
                get
                {
                    return this.Naliczanie.Nieobecność;
                }
            }

            protected Soneta.Business.Session Session
            {
                get
                {
                    return this.Pracownik.Session;
                }
            }

            protected Log Log
            {
                get
                {
                    return this.Naliczanie.Log;
                }
            }

            protected PlaceModule Płace
            {
                get
                {
                    return this.Naliczanie.Module;
                }
            }

            protected PracownikTymczasowyBase(NaliczanieUrlop naliczanie)
            {
                this.Naliczanie = naliczanie;
            }

            public abstract void Wylicz_Podstawa(
              bool ekwiwalent,
              out double podstawaDni,
              out double podstawaGodz,
              out CzasDni praca);

            /// <summary>
            /// Merges the effective periods of job records that are marked temporary and whose
            /// department maps to the given client department, then flattens them into continuous
            /// periods.
            /// </summary>
            protected Periods GetOkresyZatrudnienia(Soneta.Kadry.Wydzial wydział)
            {
                Periods okresy = Periods.Empty;
                foreach (Soneta.Kadry.PracHistoria pracHistoria in this.Pracownik.Historia)
                {
                    if (pracHistoria.Etat.Wydzial != null && (object)((Soneta.Kadry.KadryModule.WydzialRow)pracHistoria.Etat.Wydzial).AgencjaPT.WydziałKlienta == (object)wydział && pracHistoria.Etat.PracownikTymczasowy)
                    {
                        okresy += pracHistoria.Etat.EfektywnyOkres;
                    }
                }
                Periods p = okresy.ToFlat();
                this.Log.WriteLine("Wszystkie okresy zatrudnienia: {0}", p);
                return p;
            }

            /// <summary>
            /// Maps the department at the component's period end to its client department. A
            /// missing department gives null, and callers then produce no base.
            /// </summary>
            protected Soneta.Kadry.Wydzial GetWydziałKlienta()
            {
                Soneta.Kadry.Wydzial wydział = this.Pracownik[this.Składnik.Okres.To].Etat.Wydzial;
                if ((object)wydział != null)
                    wydział = ((Soneta.Kadry.KadryModule.WydzialRow)wydział).AgencjaPT.WydziałKlienta;
                this.Log.WriteLine("Zatrudnienie w wydziale: {0}", wydział);
                return wydział;
            }
        }

        /// <summary>
        /// Temporary-worker base built from all (or the last continuous) client employment up to
        /// the current month. Both per-day and per-hour results are produced per source, each
        /// raised to at least the deduction rates of the current absence.
        /// </summary>
        protected class PracownikTymczasowy2016 : NaliczanieUrlop.PracownikTymczasowyBase
        {
            public PracownikTymczasowy2016(NaliczanieUrlop naliczanie)
              : base(naliczanie)
            {
            }

            /// <summary>
            /// The outputs start at zero and CzasDni.Empty, and stay there when no client
            /// department, no employment or no worked time is found.
            /// </summary>
            public override void Wylicz_Podstawa(
              bool ekwiwalent,
              out double podstawaDni,
              out double podstawaGodz,
              out CzasDni praca)
            {
                Dictionary<string, double> wartościWgŹródła = new Dictionary<string, double>();
                Dictionary<string, double> pomniejszeniaDni = new Dictionary<string, double>();
                Dictionary<string, double> pomniejszeniaGodz = new Dictionary<string, double>();
                podstawaDni = 0.0;
                podstawaGodz = 0.0;
                praca = CzasDni.Empty;
                Soneta.Kadry.Wydzial wydziałKlienta = this.GetWydziałKlienta();
                if ((object)wydziałKlienta != null)
                {
                    Periods okresyZatrudnienia = this.GetOkresyZatrudnienia(wydziałKlienta);
                    if (okresyZatrudnienia != FromTo.Empty)
                    {
                        // With this option only the continuous period containing the day before
                        // the element's period start is used.
                        if (((PlaceModule.ConfigNode.NieobecnościNode.UrlopWypoczynkowyLeaf)this.Płace.Config.Nieobecności.UrlopWypoczynkowy).TymczasowiOstatniOkres)
                        {
                            FromTo okres = this.Element.Okres;
                            okresyZatrudnienia = Periods.New(okresyZatrudnienia[okres.From - 1]);
                            this.Log.WriteLine("Ostatni ciągły okres zatrudnienia: {0}", okresyZatrudnienia);
                        }
                        FromTo miesiąc = (FromTo)new YearMonth(this.Składnik.Okres.To);
                        FromTo b;
                        // The cut-off is either the end of the month before the component's month,
                        // or the earlier of that month's end and the end of the last employment
                        // period.
                        if (!((PlaceModule.ConfigNode.NieobecnościNode.UrlopWypoczynkowyLeaf)this.Płace.Config.Nieobecności.UrlopWypoczynkowy).TymczasowiUwzględniajBieżącyMiesiąc)
                        {
                            this.Log.WriteLine("W podstawie naliczania nie uwzględniaj bieżącego okresu wypłaty");
                            b = new FromTo(Soneta.Types.Date.MinValue, miesiąc.From - 1);
                        }
                        else
                        {
                            this.Log.WriteLine("W podstawie naliczania uwzględniaj bieżący okres wypłaty");
                            FromTo fromTo = okresyZatrudnienia[okresyZatrudnienia.To];
                            b = new FromTo(Soneta.Types.Date.MinValue, Soneta.Types.Date.Min(miesiąc.To, fromTo.To));
                        }
                        Periods okresyPodstawy = okresyZatrudnienia * b;
                        this.Log.WriteLine("Okresy wliczane do podstawy: {0}", okresyPodstawy);
                        if (okresyPodstawy != FromTo.Empty)
                        {
                            praca = this.Pracownik.Czasy.KalkPracy.PracaRozliczana(okresyPodstawy);
                            object[] objArray3 = new object[2]
                            {
                 (object) praca.Czas,
                 (object) praca.Dni
                            };
                            this.Log.WriteLine("Czas przepracowany: {0}/{1}", objArray3);
                            // Both hours and days must be non-zero, because each source's total is
                            // divided by both.
                            if (praca.Czas != Soneta.Types.Time.Zero && praca.Dni != 0)
                            {
                                this.Log.WriteLine("Elementy wliczane do podstawy");
                                using (Log.Indent indent = this.Log.IncrementIndent())
                                {
                                    foreach (FromTo fromTo in okresyPodstawy)
                                    {
                                        foreach (WypElement wypElement in (IEnumerable)this.Pracownik.Elementy[fromTo])
                                        {
                                            if (!wypElement.RozliczenieStorna)
                                            {
                                                // For equivalents the equivalent basis type decides
                                                // inclusion; otherwise the holiday basis type does.
                                                bool wliczany = ekwiwalent ? ((PlaceModule.WypElementRow)wypElement).Definicja.Nieobecnosci.Ekwiwalent.Typ != TypPodstawyUrlopu.Brak : ((PlaceModule.WypElementRow)wypElement).Definicja.Nieobecnosci.Urlop.Typ != TypPodstawyUrlopu.Brak;
                                                if (wliczany)
                                                {
                                                    string key = NaliczanieUrlop.AddWgŹródła(wartościWgŹródła, wypElement, (double)wypElement.Wartosc);
                                                    object[] objArray4 = new object[4]
                                                    {
                             (object) wypElement.Definicja.Nazwa,
                             (object) wypElement.Okres,
                             (object) wypElement.Wartosc,
                             (object) key
                                                    };
                                                    this.Log.WriteLine("{0} ({1}): {2} ({3})", objArray4);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The deduction minimum applies only to holiday (not equivalent)
                                // calculations for an absence, with a nominal monthly rate and the
                                // control option on.
                                if (this.Nieobecność != null && !ekwiwalent && this.Element.PracHistoria.Etat.Zaszeregowanie.RodzajStawki == RodzajStawkiZaszeregowania.MiesiecznaNominalna && ((PlaceModule.ConfigNode.NieobecnościNode.UrlopWypoczynkowyLeaf)this.Płace.Config.Nieobecności.UrlopWypoczynkowy).TymczasowiKontrolaPomniejszeń)
                                {
                                    this.Log.WriteLine("Minimalne wartości wg potrąceń za rozliczaną nieobecność");
                                    using (Log.Indent indent = this.Log.IncrementIndent())
                                    {
                                        foreach (WypSkladnik wypSkladnik in (IEnumerable)this.Płace.WypSkladniki.WgNieobecnosc[this.Nieobecność])
                                        {
                                            if (!wypSkladnik.Element.RozliczenieStorna)
                                            {
                                                FromTo okres = this.Element.Okres;
                                                if (okres.Contains(wypSkladnik.Okres.To) && wypSkladnik.Dni != 0 && (wypSkladnik.Czas != Soneta.Types.Time.Zero && ((PlaceModule.DefinicjaElementuRow)wypSkladnik.Element.Definicja).Algorytm.Priorytet < ((PlaceModule.DefinicjaElementuRow)this.Element.Definicja).Algorytm.Priorytet))
                                                {
                                                    // Each qualifying deduction adds its per-day and
                                                    // per-hour rate under its source key. Components
                                                    // with zero days or zero time are skipped, which
                                                    // avoids division by zero.
                                                    NaliczanieUrlop.AddWgŹródła(pomniejszeniaDni, wypSkladnik.Element, (double)wypSkladnik.Wartosc / (double)wypSkladnik.Dni);
                                                    string key = NaliczanieUrlop.AddWgŹródła(pomniejszeniaGodz, wypSkladnik.Element, (double)wypSkladnik.Wartosc / wypSkladnik.Czas.TotalHours);
                                                    object[] objArray4 = new object[9]
                                                    {
                               (object) wypSkladnik.Element.Definicja.Nazwa,
                               (object) wypSkladnik.Okres,
                               (object) (double) -wypSkladnik.Wartosc,
                               (object) -wypSkladnik.Czas,
                               (object) ((double)wypSkladnik.Wartosc / wypSkladnik.Czas.TotalHours),
                               (object) (double) -wypSkladnik.Wartosc,
                               (object) -wypSkladnik.Dni,
                               (object) ((double)wypSkladnik.Wartosc / (double)wypSkladnik.Dni),
                               (object) key
                                                    };
                                                    this.Log.WriteLine("{0} ({1}): {2}/{3}={4}/godz., {5}/{6}={7}/dzień ({8})", objArray4);
                                                }
                                            }
                                        }
                                    }
                                }
                                this.Log.WriteLine("Wyliczanie podstawy wg źródeł(porównanie wartości z poprzednich miesięcy z wartością potrąceń).");
                                using (Log.Indent indent = this.Log.IncrementIndent())
                                {
                                    // Per source: the total over worked days and hours, raised to
                                    // the deduction rate when that is higher. Example: 6000 over
                                    // 60 days and 480 h gives 100/day and 12.5/h, and a deduction
                                    // of 110/day lifts the day rate to 110.
                                    foreach (string key in wartościWgŹródła.Keys)
                                    {
                                        double podstawaDni1 = wartościWgŹródła[key] / (double)praca.Dni;
                                        Soneta.Types.Time czas = praca.Czas;
                                        double podstawaGodz1 = wartościWgŹródła[key] / czas.TotalHours;
                                        object[] objArray4 = new object[7]
                                        {
                                            (object) key,
                                            (object) wartościWgŹródła[key],
                                            (object) praca.Czas,
                                            (object) podstawaGodz1,
                                            (object) wartościWgŹródła[key],
                                            (object) praca.Dni,
                                            (object) podstawaDni1
                                        };
                                        this.Log.WriteLine("{0}, z poprzednich: {1}/{2}={3}/godz., {4}/{5}={6}/dzień", objArray4);
                                        using (Log.Indent indent2 = this.Log.IncrementIndent())
                                        {
                                            if (pomniejszeniaDni.ContainsKey(key))
                                            {
                                                object[] objArray1 = new object[2]
                                                {
                         pomniejszeniaGodz[key],
                         pomniejszeniaDni[key]
                                                };
                                                this.Log.WriteLine("aktualna: {0}/godz., {1}/dzień", objArray1);
                                                // Sources without deductions keep their averages.
                                                // Per-source results are summed into the outputs.
                                                if (podstawaDni1 < pomniejszeniaDni[key])
                                                    podstawaDni1 = pomniejszeniaDni[key];
                                                if (podstawaGodz1 < pomniejszeniaGodz[key])
                                                    podstawaGodz1 = pomniejszeniaGodz[key];
                                                object[] objArray5 = new object[2]
                                                {
                         (object) podstawaGodz1,
                         (object) podstawaDni1
                                                };
                                                this.Log.WriteLine("wyliczona (maksymalna): {0}/godz., {1}/dzień", objArray5);
                                            }
                                        }
                                        podstawaDni += podstawaDni1;
                                        podstawaGodz += podstawaGodz1;
                                    }
                                }
                                object[] objArray6 = new object[1]
                                {
                 (object) podstawaGodz
                                };
                                this.Log.WriteLine("Podstawa: {0}/godz.", objArray6);
                                object[] objArray7 = new object[1]
                                {
                 (object) podstawaDni
                                };
                                this.Log.WriteLine("          {0}/dzień", objArray7);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Temporary-worker base built from up to six months before the start month. It prefers the
        /// last full calendar months and otherwise falls back to the last 90 days of employment,
        /// and produces only an hourly rate.
        /// </summary>
        protected class PracownikTymczasowy2017 : NaliczanieUrlop.PracownikTymczasowyBase
        {
            /// <summary>
            /// Read once in the constructor. When set, a fresh KalkulatorPracy(employee, true) is
            /// used instead of the employee's shared calculator.
            /// </summary>
            private readonly bool cięcieZestawień;

            public PracownikTymczasowy2017(NaliczanieUrlop naliczanie)
              : base(naliczanie)
            {
                this.cięcieZestawień = ((PlaceModule.ConfigNode.NieobecnościNode.UrlopWypoczynkowyLeaf)this.Płace.Config.Nieobecności.UrlopWypoczynkowy).TymczasowiCięcieZestawień;
            }

            /// <summary>
            /// The choice determines which calculator supplies both the total worked time and each
            /// element's proportional share.
            /// </summary>
            private KalkulatorPracy GetKalkulator()
            {
                if (!this.cięcieZestawień)
                    return this.Pracownik.Czasy.KalkPracy;
                return new KalkulatorPracy(this.Pracownik, true);
            }

            /// <summary>
            /// Returns an empty set when there is no client department; otherwise it delegates with
            /// that department's employment periods.
            /// </summary>
            internal Periods GetOkresyPodstawy()
            {
                Soneta.Kadry.Wydzial wydziałKlienta = this.GetWydziałKlienta();
                if ((object)wydziałKlienta == null)
                    return Periods.Empty;
                Periods okresyZatrudnienia = this.GetOkresyZatrudnienia(wydziałKlienta);
                return this.GetOkresyPodstawy(okresyZatrudnienia);
            }

            /// <summary>
            /// Picks the base periods. prev is the month before StartNaliczania, moved one month
            /// earlier in by-payment-date mode when prev has no absence-sourced element dated by
            /// its last day. The window runs from six months back through prev and is optionally
            /// cut at the absence's PodstawaDo.
            /// </summary>
            private Periods GetOkresyPodstawy(Periods okresyZatrudnienia)
            {
                YearMonth prev = (YearMonth)this.Naliczanie.StartNaliczania - 1;
                if (((PlaceModule.ConfigNode.NieobecnościNode.UrlopWypoczynkowyLeaf)this.Płace.Config.Nieobecności.UrlopWypoczynkowy).TymczasowiWgDatyWypłaty)
                {
                    this.Log.WriteLine("Podstawa wyliczana wg daty wypłaty");
                    // Elements are read over prev and checked by source kind and payment date.
                    if (!this.Pracownik.Elementy[(FromTo)prev].Cast<WypElement>().Any<WypElement>((Func<WypElement, bool>)(e => e.RodzajZrodla == RodzajŹródłaWypłaty.ElementNieobecnosci && e.Data <= prev.LastDay)))
                    {
                        this.Log.WriteLine($"W {prev} brak elementów rozliczanych w miesiącu poprzedzającym nieobecność.");
                        prev -= 1;
                    }
                }
                // prev - 5 through prev covers six calendar months inclusive.
                YearMonth yearMonth = prev - 5;
                FromTo b = new FromTo(yearMonth.FirstDay, prev.LastDay);
                Periods other = okresyZatrudnienia * b;
                this.Log.WriteLine($"Zatrudnienie w okresie 6 miesięcy poprzedzających urlop: {other}");
                Soneta.Kalend.Nieobecnosc nieobecność = this.Nieobecność;
                Soneta.Types.Date to;
                if (nieobecność != null)
                    to = nieobecność.Urlop.PodstawaDo;
                else
                    to = Soneta.Types.Date.Empty;
                // An empty PodstawaDo means no cut-off.
                if (to != Soneta.Types.Date.Empty)
                {
                    this.Log.WriteLine($"W nieobecności wprowdzono ograniczenie okresu naliczania podstawy do: {to}");
                    other *= new FromTo(Soneta.Types.Date.MinValue, to);
                    this.Log.WriteLine($"Ograniczony okres zatrudnienia: {other}");
                }
                // With no employment in the window, the current month's employment is used if the
                // configuration allows it; otherwise the result is empty.
                if (other == FromTo.Empty)
                {
                    if (!((PlaceModule.ConfigNode.NieobecnościNode.UrlopWypoczynkowyLeaf)this.Płace.Config.Nieobecności.UrlopWypoczynkowy).TymczasowiUwzględniajBieżącyMiesiąc)
                        return Periods.Empty;
                    other = okresyZatrudnienia * (FromTo)(YearMonth)this.Składnik.Okres.To;
                    this.Log.WriteLine($"Podstawa wyliczana z bieżącego miesiąca: {other}");
                    return other;
                }
                // The employment in the window is split into monthly pieces, and only the last up
                // to three are checked.
                Periods miesiące = other.BreakByMonth();
                int liczbaMiesięcy = System.Math.Min(3, miesiące.Count);
                Periods okresyPodstawy = Periods.Empty;
                int nrMiesiąca = miesiące.Count - liczbaMiesięcy;
                while (nrMiesiąca < miesiące.Count)
                {
                    FromTo fromTo = miesiące[nrMiesiąca];
                    // Any partial month among them discards this option. Example: with employment
                    // from 10 January and prev June, April, May and June are whole months and
                    // become the base.
                    if (fromTo != (FromTo)(YearMonth)fromTo.To)
                    {
                        okresyPodstawy = Periods.Empty;
                        break;
                    }
                    okresyPodstawy += fromTo;
                    ++nrMiesiąca;
                }
                if (okresyPodstawy != Periods.Empty)
                {
                    other = okresyPodstawy.ToFlat();
                    this.Log.WriteLine($"Podstawa wyliczana z ostatnich {okresyPodstawy.Count} miesięcy kalendarzowych: {other}");
                    return other;
                }
                // Fallback: periods are taken from the latest backwards until 90 days are reached.
                // Example: the latest 70-day period is added, then an earlier 40-day period
                // reaches 110, so only its last 20 days are taken, for 90 in total.
                int dni = 0;
                int nrOkresu = other.Count - 1;
                while (nrOkresu >= 0)
                {
                    FromTo fromTo = other[nrOkresu];
                    if (dni + fromTo.Days >= 90)
                    {
                        // To - 90 + dni + 1 through To covers exactly 90 - dni days, counting both
                        // ends.
                        FromTo okres = new FromTo(fromTo.To - 90 + dni + 1, fromTo.To);
                        okresyPodstawy += okres;
                        break;
                    }
                    okresyPodstawy += fromTo;
                    dni += fromTo.Days;
                    --nrOkresu;
                }
                other = okresyPodstawy.ToFlat();
                this.Log.WriteLine($"Podstawa wyliczana z ostatnich {okresyPodstawy.Days} dni: {other}");
                return other;
            }

            /// <summary>
            /// Share of an element's value that falls in okres. The full value is used when its
            /// period lies inside okres, and 0 when the two do not meet. Otherwise the value is
            /// prorated by settled work hours: for example 3000 with 80 h of 160 h inside gives
            /// 1500.
            /// </summary>
            private double GetPodstawa(
              WypElement element,
              KalkulatorPracy kalkulator,
              FromTo okres)
            {
                if (!element.Okres.IsIntersected(okres))
                    return 0.0;
                double wartość = (double)element.Wartosc;
                // Contained elements skip the calculator, so their work time does not affect the
                // value.
                if (okres.Contains(element.Okres))
                {
                    this.Log.WriteLine($"* {element.Definicja} ({element.Okres}) wartość: {wartość}");
                }
                else
                {
                    // Zero work inside the overlap gives 0 without asking for the element's full
                    // work time, so the division below is not reached.
                    Soneta.Types.Time czas = kalkulator.PracaRozliczana(element.Okres * okres).Czas;
                    Soneta.Types.Time czasElementu = Soneta.Types.Time.Empty;
                    if (czas == Soneta.Types.Time.Zero)
                    {
                        wartość = 0.0;
                    }
                    else
                    {
                        czasElementu = kalkulator.PracaRozliczana(element.Okres).Czas;
                        wartość *= czas.TotalHours / czasElementu.TotalHours;
                    }
                    this.Log.WriteLine($"* {element.Definicja} ({element.Okres}) proporcjonalnie: {element.Wartosc} * {czas} / {czasElementu} = {wartość}");
                }
                return wartość;
            }

            /// <summary>
            /// Sums the prorated values of the included elements and divides them by the settled
            /// hours of the base periods. podstawaDni is never computed here and stays 0.
            /// </summary>
            public override void Wylicz_Podstawa(
              bool ekwiwalent,
              out double podstawaDni,
              out double podstawaGodz,
              out CzasDni praca)
            {
                podstawaDni = 0.0;
                podstawaGodz = 0.0;
                praca = CzasDni.Empty;
                Periods okresyPodstawy = this.GetOkresyPodstawy();
                if (!(okresyPodstawy != FromTo.Empty))
                    return;
                KalkulatorPracy kalkulator = this.GetKalkulator();
                praca = kalkulator.PracaRozliczana(okresyPodstawy);
                object[] objArray = new object[2]
                {
           (object) praca.Czas,
           (object) praca.Dni
                };
                this.Log.WriteLine("Czas przepracowany: {0}/{1}", objArray);
                if (praca.Czas == Soneta.Types.Time.Zero)
                    return;
                this.Log.WriteLine("Elementy wliczane do podstawy");
                using (this.Log.IncrementIndent())
                {
                    foreach (FromTo fromTo in okresyPodstawy)
                    {
                        // Elements are looked up through the end of the month containing the
                        // period end, so elements reaching past the period are found and then
                        // prorated.
                        FromTo other = new FromTo(fromTo.From, ((YearMonth)fromTo.To).LastDay);
                        foreach (WypElement wypElement in (IEnumerable)this.Pracownik.Elementy[other])
                        {
                            if (!wypElement.RozliczenieStorna)
                            {
                                TypPodstawyUrlopu podstawyUrlopu = ekwiwalent ? ((PlaceModule.WypElementRow)wypElement).Definicja.Nieobecnosci.Ekwiwalent.Typ : ((PlaceModule.WypElementRow)wypElement).Definicja.Nieobecnosci.Urlop.Typ;
                                if (podstawyUrlopu != TypPodstawyUrlopu.Brak)
                                    podstawaGodz += this.GetPodstawa(wypElement, kalkulator, fromTo);
                            }
                        }
                    }
                }
                // Safe from zero division only because zero hours returned earlier.
                podstawaGodz /= praca.Czas.TotalHours;
                this.Log.WriteLine($"Podstawa: {podstawaGodz}/godz.");
                this.Log.WriteLine($"          {podstawaDni}/dzień");
            }
        }

        /// <summary>
        /// Caches worked time per calendar month for one Wylicz_PodstawaDni run. Wliczany fills the
        /// cache as entries are checked, and LiczbaMies and Praca later sum the most recent months
        /// that have worked days.
        /// </summary>
        private class MiesiąceManager
        {
            private readonly NaliczanieUrlop naliczanie;
            /// <summary>
            /// Filled only by Wliczany, so months never checked are missing from the later sums.
            /// </summary>
            private Dictionary<YearMonth, CzasDni> miesiące = new Dictionary<YearMonth, CzasDni>();
            private readonly FromTo zatrudnienie;
            private readonly int maxmies;
            private readonly bool urlop2004;
            private readonly DefinicjaStrefy defPrzestój;

            public MiesiąceManager(
              NaliczanieUrlop naliczanie,
              FromTo zatrudnienie,
              int maxmies,
              bool urlop2004)
            {
                this.naliczanie = naliczanie;
                this.zatrudnienie = zatrudnienie;
                this.maxmies = maxmies;
                this.urlop2004 = urlop2004;
                this.defPrzestój = this.Session.Get<KalendModule>().DefinicjeStref.WgNazwy["$Przestój"];
            }

            private Soneta.Kadry.Pracownik Pracownik
            {
                get
                {
                    return this.naliczanie.Pracownik;
                }
            }

            private Soneta.Business.Session Session
            {
                get
                {
                    return this.Pracownik.Session;
                }
            }

            /// <summary>
            /// The number of months that LiczPraca would sum for max.
            /// </summary>
            public int LiczbaMies(int max)
            {
                int liczbaMies;
                this.LiczPraca(max, out CzasDni _, out liczbaMies);
                return liczbaMies;
            }

            /// <summary>
            /// Sorts the cached months newest first and sums those with at least one worked day,
            /// until min(max, maxmies) have been taken. Example: March 20 days, February 0, January
            /// 18, December 21 with max 3 takes March, January and December.
            /// </summary>
            private void LiczPraca(int max, out CzasDni czas, out int liczbaMies)
            {
                czas = CzasDni.Empty;
                liczbaMies = 0;
                // The caller's count is bounded by the constructor's limit.
                max = System.Math.Min(max, this.maxmies);
                using (Log.Indent indent = this.Log.IncrementIndent())
                {
                    // A copy of the keys, sorted and then reversed, gives newest-first order.
                    List<YearMonth> objList = new List<YearMonth>((IEnumerable<YearMonth>)this.miesiące.Keys);
                    objList.Sort();
                    objList.Reverse();
                    foreach (YearMonth key in objList)
                    {
                        CzasDni czasDni = this.miesiące[key];
                        if (czasDni.Dni > 0)
                        {
                            object[] objArray = new object[2]
                            {
                 (object) key.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL")),
                 (object) czasDni
                            };
                            this.Log.WriteLine("{0}: {1}", objArray);
                            czas += czasDni;
                            ++liczbaMies;
                            if (liczbaMies == max)
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Summed time and days of the months LiczPraca selects, used as the divisor in
            /// Wylicz_PodstawaDni.
            /// </summary>
            public CzasDni Praca(int max)
            {
                CzasDni czasDni;
                this.LiczPraca(max, out czasDni, out int _);
                return czasDni;
            }

            /// <summary>
            /// Returns whether the entry's month has worked days, computing the month's CzasDni
            /// once and caching it. Later entries of the same month reuse the cached answer.
            /// </summary>
            public bool Wliczany(NaliczanieUrlop.ElementDni element)
            {
                YearMonth key = new YearMonth(element.Okres.To);
                CzasDni czasDni;
                // Cached months answer at once, without logging again.
                if (this.miesiące.TryGetValue(key, out czasDni))
                    return 0 < czasDni.Dni;
                // A saved base record for the month supplies the work time instead of the
                // calendars.
                PodstawaWypoczynkowego wypoczynkowego = (PodstawaWypoczynkowego)PlaceModule.GetInstance((Soneta.Business.ISessionable)this.Pracownik).PodstawyNieobec[this.Pracownik, TypyPodstawNieobecnosci.UrlopWypoczynkowy, key];
                if (wypoczynkowego != null)
                {
                    // The record holds only time, so days is set to 1 whenever time is non-zero.
                    // In a day-based division such a month contributes one day.
                    czasDni = new CzasDni(wypoczynkowego.Praca, wypoczynkowego.Praca == Soneta.Types.Time.Zero ? 0 : 1);
                }
                else
                {
                    // Only the part of the month within employment is counted. The three calendar
                    // measures mirror the ones in WyliczCzasyDoDopełnienia.
                    FromTo okres = key.ToFromTo() * this.zatrudnienie;
                    if (!this.urlop2004)
                        czasDni = this.Pracownik.Czasy.KalkPracy.Praca(okres, Dzien.Pracy);
                    else
                        czasDni = !this.naliczanie.WgCzasuPracy() ? this.Pracownik.Czasy.Norma(okres) - this.Pracownik.Czasy.NormaNie(okres) : ((KalkulatorPracyBase)this.Pracownik.Czasy.KalkPracy).PracaRozliczana(okres);
                    Odchylka odchylki = ((KalkulatorPracyBase)this.Pracownik.Czasy.KalkPracy).Odchylki(okres);
                    // Downtime hours and days are subtracted, so a month spent only in downtime
                    // ends with no worked days and is not counted.
                    czasDni -= new CzasDni(odchylki.Postojowe, odchylki.DniPostojowe);
                    object[] objArray = new object[2]
                    {
             (object) odchylki.Postojowe,
             (object) odchylki.DniPostojowe
                    };
                    this.Log.WriteLine("Przestój:                {0}/{1}", objArray);
                }
                // Add is used because the TryGetValue check above guarantees the key is new.
                this.miesiące.Add(key, czasDni);
                if (czasDni.Dni == 0 && czasDni.Czas != Soneta.Types.Time.Zero)
                {
                    object[] objArray = new object[2]
                    {
             (object) key.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL")),
             (object) czasDni
                    };
                    this.Log.WriteLine("{0} - miesiąc pominięty ze względu na brak informacji o liczbie przepracowanych dni ({1})", objArray);
                }
                else if (czasDni.Dni != 0 && czasDni.Czas == Soneta.Types.Time.Zero)
                {
                    object[] objArray = new object[2]
                    {
             (object) key.ToString((string) null, (IFormatProvider) new CultureInfo("pl-PL")),
             (object) czasDni
                    };
                    this.Log.WriteLine("{0} - uwzględniono miesiąc bez wprowadzonej informacji o czasie pracy ({1})", objArray);
                }
                return 0 < czasDni.Dni;
            }

            private Log Log
            {
                get
                {
                    return this.naliczanie.Log;
                }
            }
        }

        /// <summary>
        /// External source of completion day counts. It must return exactly [norma, praca], both
        /// non-negative, for the element, its employment part of the month, and the full month.
        /// </summary>
        public interface INormaInfo
        {
            int[] WspółczynnikDopełnienia(
              Log log,
              WypElement element,
              FromTo okresZatrudnienia,
              FromTo pełnyMiesiąc);
        }
    }
}
