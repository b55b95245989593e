/*
 * Computes an employee's paid overtime for a period. The result is split into 50%, 100% and
 * holiday (SW) buckets held in ZestawienieNadgodzin. The public Nadgodziny entry resolves the
 * overtime zone definitions into fields, then splits the period wherever the calendar's overtime
 * settings change. For each sub-period it either reads preset overtime zones (CzytajNadgodziny) or
 * calculates overtime (LiczNadgodziny). Calculation first derives daily overtime by comparing each
 * day's corrected time with a daily norm; unless the mode is TylkoDobowe, it then compares the
 * period's corrected work time with a period norm and settles the excess against the daily
 * buckets. Norms and base time come from the injected IKalkulatorNadgodzinService when it returns
 * something other than Time.Empty, with built-in rules otherwise.
 */
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Types;

namespace dorbenor.timetracking.place.NadgodzinyOkres
{
    /// <summary>
    /// Takes days, plan and employee from the work calculator Praca and holds the service loaded at
    /// construction. TrybRozliczania selects whether daily overtime, periodic overtime or both are
    /// produced.
    /// </summary>
    public class KalkulatorNadgodzin : ModuleBase, ISessionable
    {
        /// <summary>
        /// Cut-off used in NormaTygodniowa2004. Weeks whose part in the period starts before it
        /// have at most one holiday deducted; later weeks have no practical cap.
        /// </summary>
        private static readonly Date ZniesienieLimtuSwiat = new Date(2006, 12, 1);

        /// <summary>
        /// Left unset, this is the first enum member, Pełny, so both daily and periodic overtime
        /// are computed unless a caller changes TrybRozliczania.
        /// </summary>
        private KalkulatorNadgodzin.TrybRozliczaniaNadgodzin _trybRozliczania;

        /// <summary>
        /// _s100, _s50, _sSw and _sPns are looked up at the start of Nadgodziny and reset to null
        /// in its finally block. The day indexer dzien[...] reads a zone's time through them, so
        /// the helpers that use them only work during a Nadgodziny call.
        /// </summary>
        private DefinicjaStrefy _s100;

        private DefinicjaStrefy _s50;

        /// <summary>
        /// Resolved once by LoadService. WyliczNormęDobową, WyliczNormęZaOkresNieobecności and
        /// WyliczPodstawęZaOkres ask it first and fall back to built-in rules when it returns
        /// Time.Empty.
        /// </summary>
        private readonly IKalkulatorNadgodzinService _service;

        /// <summary>
        /// Zone with code PNS. Its time is taken back out of a day's SW overtime, then 100%, then
        /// 50%. FirstOrDefault leaves it null when no definition has that code.
        /// </summary>
        private DefinicjaStrefy _sPns;

        private DefinicjaStrefy _sSw;

        /// <summary>
        /// Plan, Pracownik and Session are all read through Praca, so they always match the work
        /// calculator the constructor received or built.
        /// </summary>
        public KalkulatorPlanu Plan
        {
            get
            {
                return Praca.Plan;
            }
        }

        public KalkulatorPracy Praca
        {
            get;
        }

        public Pracownik Pracownik
        {
            get
            {
                return Praca.Pracownik;
            }
        }

        /// <summary>
        /// Session goes through Praca, which is why both constructors assign Praca before calling
        /// LoadService.
        /// </summary>
        public Soneta.Business.Session Session
        {
            get
            {
                return Praca.Pracownik.Session;
            }
        }

        public KalkulatorNadgodzin.TrybRozliczaniaNadgodzin TrybRozliczania
        {
            get
            {
                return this._trybRozliczania;
            }
            set
            {
                this._trybRozliczania = value;
            }
        }

        /// <summary>
        /// Wraps an existing work calculator and shares its employee and log.
        /// </summary>
        public KalkulatorNadgodzin(KalkulatorPracy pracaKalkulatorPracy) : base(pracaKalkulatorPracy.Pracownik, pracaKalkulatorPracy.Log, "Kalendarz")
        {
            this.Praca = pracaKalkulatorPracy;
            // Must follow the Praca assignment, because LoadService reads Session, which goes
            // through Praca.
            this._service = this.LoadService();
        }

        /// <summary>
        /// Builds its own KalkulatorPracy on the log that the base constructor has already set up.
        /// </summary>
        public KalkulatorNadgodzin(Pracownik pracownik, Log log) : base(pracownik, log, "Kalendarz")
        {
            this.Praca = new KalkulatorPracy(pracownik, base.Log);
            this._service = this.LoadService();
        }

        /// <summary>
        /// Trims the daily buckets named by the calendar's Bilansowanie setting against the
        /// periodic excess doRozliczenia, and passes what is left of the excess back through the
        /// ref. Example with parts 50 then 100, excess 5h, n50 2h and n100 4h: n50 stays 2h,
        /// leaving 3h; n100 is cut to 3h, leaving 0.
        /// </summary>
        private ZestawienieNadgodzin Bilansowanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, ref Time doRozliczenia)
        {
            base.Log.WriteLine("Bilansowanie nadgodzin...");
            Log.Indent indent = base.Log.IncrementIndent();
            try
            {
                base.Log.WriteLine("Algorytm: {0}", new object[] { kalendarz.Nadgodziny.Bilansowanie });
                base.Log.WriteLine("Do rozliczenia: {0}", new object[] { doRozliczenia });
                // The enum name is split on underscores. Only parts equal to 50, 100 or SW act;
                // any other part is skipped. The order of the parts decides which bucket consumes
                // the excess first.
                string[] czesci = kalendarz.Nadgodziny.Bilansowanie.ToString().Split('_');
                for (int i = 0; i < czesci.Length; i++)
                {
                    string czesc = czesci[i];
                    if (czesc == "50")
                    {
                        KalkulatorNadgodzin.Bilansuj(ref dobowe.n50, ref doRozliczenia);
                    }
                    else if (czesc == "100")
                    {
                        KalkulatorNadgodzin.Bilansuj(ref dobowe.n100, ref doRozliczenia);
                        // n100Doba is reset to the trimmed 100% value. Balancing the 50 or SW
                        // parts leaves it untouched.
                        dobowe.n100Doba = dobowe.N100;
                    }
                    else if (czesc == "SW")
                    {
                        KalkulatorNadgodzin.Bilansuj(ref dobowe.nSW, ref doRozliczenia);
                    }
                }
                base.Log.WriteLine("Po bilansowaniu: {0}", new object[] { dobowe });
            }
            finally
            {
                // Disposing the indent restores the log indentation even when balancing throws.
                if (indent != null)
                {
                    ((IDisposable)indent).Dispose();
                }
            }
            return dobowe;
        }

        /// <summary>
        /// Caps nadgodz at limit and lowers limit by whatever nadgodz kept. With nadgodz 3h and
        /// limit 2h, the result is nadgodz 2h and limit 0. With nadgodz 1h and limit 2h, nadgodz
        /// stays 1h and limit becomes 1h.
        /// </summary>
        private static void Bilansuj(ref Time nadgodz, ref Time limit)
        {
            if (nadgodz >= limit)
            {
                nadgodz = limit;
                limit = Time.Zero;
                return;
            }
            else
            {
                limit = limit - nadgodz;
                return;
            }
        }

        /// <summary>
        /// Used when the sub-period's calendar does not calculate overtime. It sums the time
        /// already entered in the 50%, 100% and SW zones on each day of okres. In TylkoOkresowe
        /// mode it returns an empty summary without reading any day.
        /// </summary>
        private ZestawienieNadgodzin CzytajNadgodziny(FromTo okres)
        {
            base.Log.WriteLine("Wyliczanie nadgodzin: wyłączone");
            base.Log.WriteLine("Tylko nadgodziny wg stref 'Nadgodziny 50', 'Nadgodziny 100' i 'Nadgodziny SW'");
            base.Log.WriteLine("Tryb rozliczania: " + this.TrybRozliczania.ToString());
            ZestawienieNadgodzin zestawienie = new ZestawienieNadgodzin();
            if (this.TrybRozliczania == KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe)
            {
                base.Log.WriteLine("W trybie '" + this.TrybRozliczania.ToString() + "' nadgodziny nie są odcztywane ze stref");
                return zestawienie;
            }

            // Loads the period into Praca before the per-day indexer is used.
            this.Praca.LoadOkres(okres);
            foreach (Date date in okres)
            {
                Dzien dzien = this.Praca[date];
                this.Praca.Test(dzien, okres);
                Time czas = dzien[this._s50];
                if (czas != Time.Empty)
                {
                    zestawienie.n50 += czas;
                    Log50(date, czas, "");
                }
                czas = dzien[this._s100];
                if (czas != Time.Empty)
                {
                    zestawienie.n100 += czas;
                    Log100(date, czas, "");
                }
                // SW time is added without a trace entry, unlike the 50% and 100% zones.
                czas = dzien[this._sSw];
                if (czas == Time.Empty)
                {
                    continue;
                }
                zestawienie.nSW += czas;
            }
            return zestawienie;
        }

        /// <summary>
        /// Calculates overtime for one sub-period. Daily overtime comes first. Unless the mode is
        /// TylkoDobowe, the corrected work time is then compared with the period norm, and the
        /// excess is balanced against the daily buckets, reduced and distributed by Rozliczanie. A
        /// true b2003 removes the split at the 50% limit for both daily and settled excess.
        /// </summary>
        private ZestawienieNadgodzin LiczNadgodziny(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            base.Log.WriteLine("Wyliczanie nadgodzin: włączone");
            base.Log.WriteLine("Okres: {0}", new object[] { okres });
            base.Log.WriteLine("100% tylko w nocy i w święta: {0}", new object[] { b2003 });
            base.Log.WriteLine("Tryb rozliczania: " + this.TrybRozliczania.ToString());
            base.Log.WriteLine("Dobowe miesięcznie: " + kalendarz.Nadgodziny.DoboweMiesiecznie.ToString());
            base.Log.WriteLine("Świąteczne miesięcznie: " + kalendarz.Nadgodziny.SwiateczneMiesiecznie.ToString());
            base.Log.WriteLine("Nieujemne bilansowanie okresowe: " + kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe.ToString());
            // Daily overtime is always computed, because every branch below starts from it.
            ZestawienieNadgodzin dobowe = this.NadgodzinyDobowe(ph, kalendarz, okres, b2003);
            if (this.TrybRozliczania != KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoDobowe)
            {
                Time norma = this.Norma(ph, kalendarz, okres);
                Time bezdoplaty = Time.Zero;
                // bezdoplaty receives the work time that earns no overtime supplement. It is taken
                // off the excess after balancing.
                Time podstawa = this.Podstawa(ph, kalendarz, okres, dobowe, out bezdoplaty);
                Time np = Time.Zero;
                // NP zone time across the period is collected as a negative sum and then added to
                // podstawa, so it lowers the corrected work time.
                foreach (Date date in okres)
                {
                    Dzien dzien = this.Praca[date];
                    this.Praca.Test(dzien, okres);
                    if (dzien.Count<IStrefaExt>((x) => x.Definicja.Kod.Equals("NP", StringComparison.Ordinal)) <= 0)
                    {
                        continue;
                    }

                    np -= dzien.Where<IStrefaExt>((x) => x.Definicja.Kod.Equals("NP", StringComparison.Ordinal)).Aggregate<IStrefaExt, Time>(Time.Zero, (Time z, IStrefaExt zwp) => z + zwp.Czas);
                }
                podstawa = podstawa + np;
                ZestawienieNadgodzin wynik = dobowe;
                // Time.Empty from Norma means no weekly algorithm applies. No periodic settlement
                // happens, and wynik stays the daily summary.
                if (norma != Time.Empty)
                {
                    // Excess of corrected work time over the norm, never below zero. Example:
                    // podstawa 176h and norma 168h give 8h.
                    Time doRozliczenia = (podstawa > norma ? podstawa - norma : Time.Zero);
                    wynik = this.Bilansowanie(kalendarz, wynik, ref doRozliczenia);
                    // Time without a supplement is taken off after balancing, clamped at zero.
                    // Example: 3h left and bezdoplaty 5h give 0.
                    doRozliczenia = (doRozliczenia > bezdoplaty ? doRozliczenia - bezdoplaty : Time.Zero);
                    // Both helpers cap their sums at the same incoming doRozliczenia, so this
                    // result can fall below zero. Rozliczanie only adds time when the value is
                    // positive.
                    doRozliczenia = doRozliczenia - this.DoRozliczenia(okres, doRozliczenia) - this.DoWDniaWolena(okres, doRozliczenia);
                    wynik = this.Rozliczanie(kalendarz, wynik, doRozliczenia, b2003);
                }
                // Pełny mode returns daily plus settled periodic overtime here.
                if (this.TrybRozliczania != KalkulatorNadgodzin.TrybRozliczaniaNadgodzin.TylkoOkresowe)
                {
                    return wynik;
                }
                // The remaining lines handle TylkoOkresowe: the daily summary is subtracted from
                // the result, so only the periodic share is returned. Daily SW is zeroed first
                // unless SwiateczneMiesiecznie is set.
                if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
                {
                    dobowe.nSW = Time.Zero;
                }
                wynik = wynik - dobowe;
                // With NieujemneBilansowanieOkresowe set, each bucket that went negative in the
                // subtraction, n100Doba included, is raised to zero. Otherwise negative values are
                // returned as they are.
                if (!kalendarz.Nadgodziny.NieujemneBilansowanieOkresowe)
                {
                    return wynik;
                }
                if (wynik.N50 < Time.Zero)
                {
                    wynik.n50 = Time.Zero;
                }
                if (wynik.N100 < Time.Zero)
                {
                    wynik.n100 = Time.Zero;
                }
                if (wynik.n100Doba < Time.Zero)
                {
                    wynik.n100Doba = Time.Zero;
                }
                if (wynik.NSW < Time.Zero)
                {
                    wynik.nSW = Time.Zero;
                }
                return wynik;
            }

            // TylkoDobowe mode: daily SW overtime is dropped unless SwiateczneMiesiecznie is set.
            if (!kalendarz.Nadgodziny.SwiateczneMiesiecznie)
            {
                dobowe.nSW = Time.Zero;
            }
            return dobowe;
        }

        /// <summary>
        /// Sums the per-day NP settlement time from Tools over okres and caps it at doRozliczenia.
        /// Example: days summing to 6h with doRozliczenia 4h return 4h; days summing to 2h return
        /// 2h.
        /// </summary>
        private Time DoRozliczenia(FromTo okres, Time doRozliczenia)
        {
            Time suma = Time.Zero;
            this.Praca.LoadOkres(okres);
            foreach (Date date in okres)
            {
                Dzien dzien = this.Praca[date];
                suma = suma + Tools.GetNPTimeRozliczeniaDobowe(dzien, this.Praca.Pracownik.Session);
            }
            if (!(suma > doRozliczenia))
            {
                return suma;
            }

            return doRozliczenia;
        }

        /// <summary>
        /// On days that are not working days in Praca, sums the time of zones marked Wchodzi other
        /// than NP, capped at doRozliczenia. Days without a DzienPracy record add nothing.
        /// </summary>
        private Time DoWDniaWolena(FromTo okres, Time doRozliczenia)
        {
            Time suma = Time.Zero;
            this.Praca.LoadOkres(okres);
            foreach (Date date in okres)
            {
                if (this.Praca[date].Definicja.Typ == TypDnia.Pracy)
                {
                    continue;
                }
                DzienPracy dzienPracy = this.Praca.Pracownik.DniPracy[date];
                if (dzienPracy == null)
                {
                    continue;
                }
                foreach (StrefaPracy strefa in dzienPracy.Strefy)
                {
                    if (strefa.Definicja.Kod.Equals("NP", StringComparison.Ordinal) || !strefa.Definicja.Wchodzi)
                    {
                        continue;
                    }
                    suma = suma + strefa.Czas;
                }
            }
            if (!(suma > doRozliczenia))
            {
                return suma;
            }

            return doRozliczenia;
        }

        /// <summary>
        /// GetRequiredService throws when the session's provider has no IKalkulatorNadgodzinService
        /// registered. Construction therefore fails rather than leaving _service unset.
        /// </summary>
        private IKalkulatorNadgodzinService LoadService()
        {
            IKalkulatorNadgodzinService requiredService = (IKalkulatorNadgodzinService)Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService(this.Session, typeof(IKalkulatorNadgodzinService));
            // Logs the concrete service type, so the log shows which implementation supplied the
            // norms.
            base.Log.WriteLine("Załadowano serwis: {0}", new object[] { requiredService.GetType().AssemblyQualifiedName });
            return requiredService;
        }

        /// <summary>
        /// Entry point. It uses the calendar at the end of okres for logging and for the Dobowe100
        /// setting, splits okres at calendar changes, computes each sub-period and adds up the
        /// results. The zone fields are cleared in finally, including when an exception escapes.
        /// </summary>
        public ZestawienieNadgodzin Nadgodziny(FromTo okres)
        {
            try
            {
                base.Log.WriteLine("-----------------------------------------------------------------------");
                base.Log.WriteLine("Dopłaty do nadgodzin za okres: {0}", new object[] { okres });
                using (base.Log.IncrementIndent())
                {
                    // The history row in force on the last day of okres supplies this calendar.
                    // Its Dobowe100 setting is used for every sub-period.
                    Kalendarz kalendarz = this.Pracownik.Historia[okres.To].Etat.Kalendarz;
                    base.Log.WriteLine("Kalendarz: {0}", new object[] { kalendarz.Nazwa });
                    // DefinicjeStref is indexed with the module's fixed definitions for the three
                    // overtime zones. The PNS zone is found by its code instead.
                    this._s50 = base.Module.DefinicjeStref[DefinicjaStrefy.N50];
                    this._s100 = base.Module.DefinicjeStref[DefinicjaStrefy.N100];
                    this._sSw = base.Module.DefinicjeStref[DefinicjaStrefy.NSW];
                    this._sPns = base.Module.DefinicjeStref.WgKodu["PNS"].FirstOrDefault();
                    Periods podokresy = this.OkresyNaliczania(okres);
                    ZestawienieNadgodzin razem = ZestawienieNadgodzin.Zero;
                    foreach (FromTo podokres in podokresy)
                    {
                        base.Log.WriteLine("Nadgodziny za podokres: {0} -------------------------", new object[] { podokres });
                        using (base.Log.IncrementIndent())
                        {
                            // Each sub-period uses the history row and calendar in force on its
                            // own last day.
                            PracHistoria historia = this.Pracownik[podokres.To];
                            Kalendarz kalendarzPodokresu = historia.Etat.Kalendarz;
                            base.Log.WriteLine("Kalendarz: {0}", new object[] { kalendarzPodokresu });
                            bool dobowe100 = KalendModule.GetInstance(kalendarz).Config.Nadgodziny.Dobowe100;
                            // b2003 is true only for sub-periods ending on or after the cut-off,
                            // and only when Dobowe100 is off. When true, daily excess is not split
                            // at the 50% limit.
                            bool b2003 = (podokres.To >= new Date(2003, 1, 1) ? !dobowe100 : false);
                            // Rozliczaj on the sub-period's calendar chooses between calculating
                            // overtime and reading preset zones.
                            ZestawienieNadgodzin nadgodziny = (kalendarzPodokresu.Nadgodziny.Rozliczaj ? this.LiczNadgodziny(historia, kalendarzPodokresu, podokres, b2003) : this.CzytajNadgodziny(podokres));
                            razem = razem + nadgodziny;
                            base.Log.WriteLine("Nadgodziny: {0}", new object[] { nadgodziny });
                        }
                    }
                    base.Log.WriteLine("Razem nadgodziny: {0}", new object[] { razem });
                    return razem;
                }
            }
            finally
            {
                this._s50 = null;
                this._s100 = null;
                this._sSw = null;
                this._sPns = null;
            }
        }

        public ZestawienieNadgodzin Nadgodziny(FromTo okres, Time przeniesienie)
        {
            return this.Nadgodziny(okres);
        }

        /// <summary>
        /// Gets the night overtime on date for prac from NocneWylicz, capped at n50 so that no more
        /// than the 50% bucket can move to 100%. Example: 3h at night with n50 2h returns 2h. Empty
        /// or zero night time returns zero.
        /// </summary>
        private static Time NocneNadgodziny(Date date, Time n50, Pracownik prac)
        {
            Time nocne = NocneWylicz.NocneNadgodziny(new FromTo(date, date), prac);
            if (Time.ZeroOrEmpty(nocne))
            {
                return Time.Zero;
            }

            if (!(nocne > n50))
            {
                return nocne;
            }
            return n50;
        }

        /// <summary>
        /// Per-day overtime. Days that carry 50%, 100% or SW zone time contribute those zones as
        /// they are. Other days, unless their Tag is a ZestawieniePracy, have their time corrected
        /// for ZWP, NP and transfers and then compared with a daily norm. When AlgorytmDobowa is
        /// Nie, an empty summary is returned.
        /// </summary>
        private ZestawienieNadgodzin NadgodzinyDobowe(PracHistoria ph, Kalendarz kalendarz, FromTo okres, bool b2003)
        {
            base.Log.WriteLine("Wyliczanie nadgodzin dobowych...");
            Log.Indent indent = base.Log.IncrementIndent();
            try
            {
                // Holds NadgodzinySobotaRozliczenie, which decides how NP_ time on non-working
                // days is split.
                TimeTrackinPlaceConfig config = new TimeTrackinPlaceConfig(ph.Session);
                bool nocne100 = base.Module.Config.Nadgodziny.Nocne100;
                // PriorytetDobowychWDniWolne changes how transfers are applied on days whose type
                // is Wolny.
                bool priorytetDobowych = base.Module.Config.Nadgodziny.PriorytetDobowychWDniWolne;
                Time limit50 = kalendarz.Nadgodziny.Nadgodz50;
                base.Log.WriteLine("Algorytm: {0}", new object[] { kalendarz.Nadgodziny.AlgorytmDobowa });
                base.Log.WriteLine("Norma dobowa: {0}", new object[] { ph.Etat.NormaDobowa });
                // limit50 is logged only when it applies; with b2003 the daily excess is not split
                // at it.
                if (!b2003)
                {
                    base.Log.WriteLine("Limit nadgodzin 50%: {0}", new object[] { limit50 });
                }
                base.Log.WriteLine("Nocne zawsze 100%: {0}", new object[] { nocne100 });
                ZestawienieNadgodzin razem = new ZestawienieNadgodzin();
                if (kalendarz.Nadgodziny.AlgorytmDobowa != AlgorytmNorma.Nie)
                {
                    this.Praca.LoadOkres(okres);
                    foreach (Date date in okres)
                    {
                        Dzien dzien = this.Praca[date];
                        this.Praca.Test(dzien, okres);
                        Time strefa50 = dzien[this._s50];
                        if (strefa50 != Time.Empty)
                        {
                            razem.n50 += strefa50;
                            Log50(date, strefa50, "");
                        }
                        Time strefa100 = dzien[this._s100];
                        if (strefa100 != Time.Empty)
                        {
                            razem.n100 += strefa100;
                            Log100(date, strefa100, "");
                        }
                        Time strefaSw = dzien[this._sSw];
                        if (strefaSw != Time.Empty)
                        {
                            razem.nSW += strefaSw;
                            LogSW(date, strefaSw, "");
                        }
                        // Only days without preset overtime zones are calculated, so a day never
                        // counts both preset and calculated overtime.
                        if (!(dzien.Tag is ZestawieniePracy) && strefa50 == Time.Empty && strefa100 == Time.Empty && strefaSw == Time.Empty)
                        {
                            // NDO time is used further down. On working days it is added to work
                            // time; on Saturday-type days it is added to NP_ time for the 8-hour
                            // test.
                            Time ndoTime = ToolsNdo.GetNdoTime(dzien, this.Praca.Pracownik.Session);
                            Time czas = dzien.Czas;
                            // ZWP zone time is added to the day's time, and NP zone time is taken
                            // off below.
                            if (dzien.Count<IStrefaExt>((IStrefaExt x) => x.Definicja.Kod.Equals("ZWP", StringComparison.Ordinal)) > 0)
                            {
                                czas = czas + dzien.Where<IStrefaExt>((IStrefaExt x) => x.Definicja.Kod.Equals("ZWP", StringComparison.Ordinal)).Aggregate<IStrefaExt, Time>(Time.Zero, (Time z, IStrefaExt zwp) => z + zwp.Czas);
                            }

                            if (dzien.Count<IStrefaExt>((IStrefaExt x) => x.Definicja.Kod.Equals("NP", StringComparison.Ordinal)) > 0)
                            {
                                czas = czas - dzien.Where<IStrefaExt>((IStrefaExt x) => x.Definicja.Kod.Equals("NP", StringComparison.Ordinal)).Aggregate<IStrefaExt, Time>(Time.Zero, (Time z, IStrefaExt zwp) => z + zwp.Czas);
                            }

                            // Net transfer: incoming minus outgoing, minus time not counted for
                            // overtime, minus time without a supplement.
                            Time przeniesienia = dzien.ZPrzeniesienia - dzien.DoPrzeniesienia - dzien.NiewliczaneDoNadgodzin - dzien.BezDopłatyDoNadgodzin;
                            Time normaDobowa = Time.Empty;
                            // On a Wolny day with priorytetDobowych set, outgoing transfers lower
                            // the time only by the part beyond the daily norm. Example:
                            // przeniesienia -10h with an 8h norm adds -2h; przeniesienia -6h
                            // leaves czas unchanged.
                            if (dzien.Definicja.Typ != TypDnia.Wolny || !priorytetDobowych)
                            {
                                czas = czas + przeniesienia;
                            }
                            else
                            {
                                normaDobowa = this.WyliczNormęDobową(ph, kalendarz, date, dzien);
                                if (-przeniesienia > normaDobowa)
                                {
                                    czas = czas + normaDobowa + przeniesienia;
                                }
                            }
                            // A day whose time is negative after transfers stops the whole
                            // calculation with BilansowanieCzasuDzieńException.
                            if (czas < Time.Zero)
                            {
                                throw new KalkulatorNadgodzin.BilansowanieCzasuDzieńException(date, this.Praca.Pracownik);
                            }
                            ZestawienieNadgodzin zestawienieNadgodzin = new ZestawienieNadgodzin();
                            // On non-working days the overtime is the time in NP_ zones of the
                            // employee's DzienPracy, not the corrected time above. A missing
                            // DzienPracy record yields no overtime.
                            if (dzien.Definicja.Typ != TypDnia.Pracy)
                            {
                                czas = Time.Zero;
                                DzienPracy dzienPracy = ph.Pracownik.DniPracy[date];
                                if (dzienPracy != null)
                                {
                                    foreach (StrefaPracy strefa in dzienPracy.Strefy)
                                    {
                                        if (!strefa.Definicja.Kod.Equals("NP_", StringComparison.Ordinal))
                                        {
                                            continue;
                                        }
                                        czas = czas + strefa.Czas;
                                    }
                                    // With Zawsze100, every NP_ hour counts at 100%.
                                    if (config.NadgodzinySobotaRozliczenie == Enum.NadgodzinySobotaRozliczenie.Zawsze100)
                                    {
                                        zestawienieNadgodzin.n100 += czas;
                                        Log100(date, czas, "");
                                    }
                                    else if (date.DayOfWeek == DayOfWeek.Saturday || dzien.Definicja.Kod == "DW-5")
                                    {
                                        // On Saturdays and DW-5 days, NP_ plus NDO time up to 8h
                                        // counts at 100%. Beyond 8h, the excess becomes 50% and
                                        // the rest of the NP_ time 100%. Example: NP_ 6h and NDO
                                        // 4h give 10h, so ponadOsiem is 2h: 2h at 50% and 4h at
                                        // 100%, before night hours move.
                                        Time zNdo = czas + ndoTime;
                                        if (zNdo < new Time(8, 0))
                                        {
                                            zestawienieNadgodzin.n100 += czas;
                                            Log100(date, czas, "");
                                        }
                                        else
                                        {
                                            Time ponadOsiem = zNdo - new Time(8, 0);
                                            // For the calendar with this Guid, only czas minus the
                                            // excess over 8h goes to 100%, and the excess itself
                                            // is added to no bucket.
                                            if (this.Pracownik[date].Etat.Kalendarz.Guid == new Guid("a9691129-b672-47c8-b895-9a8fbcfc6692"))
                                            {
                                                if (ponadOsiem > Time.Zero)
                                                {
                                                    zestawienieNadgodzin.n100 += czas - ponadOsiem;
                                                    Log100(date, czas - ponadOsiem, "");
                                                }
                                                else
                                                {
                                                    zestawienieNadgodzin.n100 += czas;
                                                    Log100(date, czas, "");
                                                }
                                            }
                                            else if (ponadOsiem <= Time.Zero)
                                            {
                                                zestawienieNadgodzin.n100 += czas;
                                                Log100(date, czas, "");
                                            }
                                            else
                                            {
                                                // The excess goes to 50%, then its night part moves
                                                // to 100% through NocneNadgodziny. This happens
                                                // whether or not nocne100 is set.
                                                zestawienieNadgodzin.n50 += ponadOsiem;
                                                Time nocne = KalkulatorNadgodzin.NocneNadgodziny(date, zestawienieNadgodzin.n50, ph.Pracownik);
                                                zestawienieNadgodzin.n50 -= nocne;
                                                Log50(date, nocne, "-");
                                                zestawienieNadgodzin.n100 += nocne;
                                                if (czas - ponadOsiem > Time.Zero)
                                                {
                                                    zestawienieNadgodzin.n100 += czas - ponadOsiem;
                                                    // The trace entry logs the moved night time and the
                                                    // remaining NP_ time together.
                                                    Log100(date, nocne + czas - ponadOsiem, "");
                                                }
                                                else if (nocne > Time.Zero)
                                                {
                                                    Log100(date, nocne, "");
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other non-working days count all NP_ time at 100%.
                                        zestawienieNadgodzin.n100 += czas;
                                        Log100(date, czas, "");
                                    }
                                }
                            }
                            else
                            {
                                // Working day: reuses the norm if the transfer step already
                                // computed it, otherwise computes it now.
                                if (normaDobowa == Time.Empty)
                                {
                                    normaDobowa = this.WyliczNormęDobową(ph, kalendarz, date, dzien);
                                }
                                // When NDO time reaches the daily norm, NDO is added to work time
                                // and the excess over the norm is split. When NDO is positive but
                                // below the norm, the day yields no overtime.
                                if (ndoTime > Time.Zero)
                                {
                                    if (ndoTime >= normaDobowa)
                                    {
                                        if (dzien.Definicja.Typ == TypDnia.Wolny)
                                        {
                                            zestawienieNadgodzin.n50 = czas;
                                            Log50(date, czas, "");
                                            if (zestawienieNadgodzin.n50 > Time.Zero && nocne100)
                                            {
                                                Time nocne = KalkulatorNadgodzin.NocneNadgodziny(date, zestawienieNadgodzin.n50, ph.Pracownik);
                                                zestawienieNadgodzin.n50 -= nocne;
                                                Log50(date, nocne, "-");
                                                zestawienieNadgodzin.n100 += nocne;
                                                Log100(date, nocne, "");
                                            }
                                        }
                                        else if (dzien.Definicja.Typ == TypDnia.Święto)
                                        {
                                            zestawienieNadgodzin.n100 = czas;
                                            Log100(date, czas, "");
                                            if (zestawienieNadgodzin.n50 > Time.Zero && nocne100)
                                            {
                                                Time nocne = KalkulatorNadgodzin.NocneNadgodziny(date, zestawienieNadgodzin.n50, ph.Pracownik);
                                                zestawienieNadgodzin.n50 -= nocne;
                                                Log50(date, nocne, "-");
                                                zestawienieNadgodzin.n100 += nocne;
                                                Log100(date, nocne, "");
                                            }
                                        }
                                        else if (dzien.Definicja.Typ == TypDnia.Pracy)
                                        {
                                            // NDO time counts as work here. Example: czas 2h,
                                            // ndoTime 8h and an 8h norm give 10h, which is 2h of
                                            // excess.
                                            czas = czas + ndoTime;
                                            if (czas > normaDobowa)
                                            {
                                                czas = czas - normaDobowa;
                                                // The non-short-circuit | evaluates both operands.
                                                // With b2003 the whole excess is 50%; otherwise only
                                                // up to limit50. Example: 3h excess with limit50 2h
                                                // gives 2h at 50% and 1h at 100%.
                                                if (czas <= limit50 | b2003)
                                                {
                                                    zestawienieNadgodzin.n50 = czas;
                                                    Log50(date, czas, "");
                                                }
                                                else
                                                {
                                                    zestawienieNadgodzin.n50 = limit50;
                                                    Log50(date, limit50, "");
                                                    zestawienieNadgodzin.n100 = czas - limit50;
                                                    Log100(date, czas - limit50, "");
                                                }
                                            }
                                            // With nocne100 set, night hours inside the 50% share
                                            // move to 100%.
                                            if (zestawienieNadgodzin.n50 > Time.Zero && nocne100)
                                            {
                                                Time nocne = KalkulatorNadgodzin.NocneNadgodziny(date, zestawienieNadgodzin.n50, ph.Pracownik);
                                                zestawienieNadgodzin.n50 -= nocne;
                                                Log50(date, nocne, "-");
                                                zestawienieNadgodzin.n100 += nocne;
                                                Log100(date, nocne, "");
                                            }
                                        }
                                    }
                                }
                                else if (czas > normaDobowa && normaDobowa > Time.Zero)
                                {
                                    // Without NDO, overtime exists only when work time exceeds a
                                    // positive daily norm; a zero norm yields none.
                                    czas = czas - normaDobowa;
                                    if (czas <= limit50 | b2003)
                                    {
                                        zestawienieNadgodzin.n50 = czas;
                                        Log50(date, czas, "");
                                    }
                                    else
                                    {
                                        zestawienieNadgodzin.n50 = limit50;
                                        Log50(date, limit50, "");
                                        zestawienieNadgodzin.n100 = czas - limit50;
                                        Log100(date, czas - limit50, "");
                                    }
                                    if (zestawienieNadgodzin.n50 > Time.Zero && nocne100)
                                    {
                                        Time nocne = KalkulatorNadgodzin.NocneNadgodziny(date, zestawienieNadgodzin.n50, ph.Pracownik);
                                        zestawienieNadgodzin.n50 -= nocne;
                                        Log50(date, nocne, "-");
                                        zestawienieNadgodzin.n100 += nocne;
                                        Log100(date, nocne, "");
                                    }
                                }
                            }
                            // PNS zone time is taken back out of SW first, then 100%, then 50%.
                            // Any PNS time left after the three buckets is dropped. Example: PNS
                            // 3h, SW 1h, n100 1h and n50 4h end with SW 0, n100 0 and n50 3h.
                            Time strefaPns = dzien[this._sPns];
                            if (strefaPns != Time.Empty)
                            {
                                this.PopTime(ref zestawienieNadgodzin.nSW, ref strefaPns);
                                this.PopTime(ref zestawienieNadgodzin.n100, ref strefaPns);
                                this.PopTime(ref zestawienieNadgodzin.n50, ref strefaPns);
                            }
                            // n100Doba records the day's 100% overtime before periodic balancing
                            // may trim n100.
                            zestawienieNadgodzin.n100Doba = zestawienieNadgodzin.N100;
                            razem = razem + zestawienieNadgodzin;
                        }
                    }
                }
                base.Log.WriteLine("Dobowe: {0}", new object[] { razem });
                return razem;
            }
            finally
            {
                if (indent != null)
                {
                    ((IDisposable)indent).Dispose();
                }
            }
        }

        /// <summary>
        /// Moves night hours from 50% to 100% only when 50% is positive and nocne100 is set.
        /// Otherwise the value comes back unchanged.
        /// </summary>
        private static ZestawienieNadgodzin Dodaj100(PracHistoria ph, Date date, ZestawienieNadgodzin nadgodzin, bool nocne100)
        {
            if (!(nadgodzin.n50 > Time.Zero & nocne100))
            {
                return nadgodzin;
            }
            // Follows the same night-move steps as NadgodzinyDobowe: the capped night time leaves
            // 50% and is added to 100%.
            Time noc = KalkulatorNadgodzin.NocneNadgodziny(date, nadgodzin.n50, ph.Pracownik);
            nadgodzin.n50 -= noc;
            Log50(date, noc, "-");
            nadgodzin.n100 += noc;
            Log100(date, noc, "");
            return nadgodzin;
        }

        /// <summary>
        /// Period norm for the weekly algorithm. NT uses the plan's norm for okres, TNDO the
        /// week-by-week norm; both subtract the norm of absences and clamp at zero. Any other
        /// algorithm returns Time.Empty, which LiczNadgodziny treats as no periodic settlement.
        /// Example: plan 168h with 16h of absence norm gives 152h.
        /// </summary>
        private Time Norma(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            base.Log.WriteLine("Wyliczanie normy dla nadgodzin okresowych...");
            using (base.Log.IncrementIndent())
            {
                base.Log.WriteLine("Algorytm: {0}", new object[] { kalendarz.Nadgodziny.AlgorytmTygodniowa });
                Time norma;
                AlgorytmNorma algorytmTygodniowa = kalendarz.Nadgodziny.AlgorytmTygodniowa;
                if (algorytmTygodniowa == AlgorytmNorma.NT)
                {
                    Time normaPlanu = this.Plan.Norma(okres).Czas;
                    base.Log.WriteLine("Norma: {0}", new object[] { normaPlanu });
                    Time normaNieobecnosci = this.WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                    base.Log.WriteLine("Norma w okresie nieobecności: {0}", new object[] { normaNieobecnosci });
                    norma = (normaPlanu > normaNieobecnosci ? normaPlanu - normaNieobecnosci : Time.Zero);
                }
                else if (algorytmTygodniowa != AlgorytmNorma.TNDO)
                {
                    norma = Time.Empty;
                }
                else
                {
                    Time normaTygodniowa = this.NormaTygodniowa(ph, okres);
                    base.Log.WriteLine("Norma: {0}", new object[] { normaTygodniowa });
                    Time normaNieobecnosci = this.WyliczNormęZaOkresNieobecności(ph, kalendarz, okres);
                    base.Log.WriteLine("Norma w okresie nieobecności: {0}", new object[] { normaNieobecnosci });
                    norma = (normaTygodniowa > normaNieobecnosci ? normaTygodniowa - normaNieobecnosci : Time.Zero);
                }
                base.Log.WriteLine("Norma średniotygodniowa: {0}", norma);
                return norma;
            }
        }

        /// <summary>
        /// Week-by-week norm for periods that end before the cut-off year; later periods go to
        /// NormaTygodniowa2004. Seven-day chunks start at okres.From, or at the first day of its
        /// week when PrzesunięcieTygodnia is set, in which case the first chunk is partial.
        /// </summary>
        private Time NormaTygodniowa(PracHistoria ph, FromTo okres)
        {
            Time normaTygodnia;
            if (okres.To.Year >= 2004)
            {
                return this.NormaTygodniowa2004(ph, okres);
            }
            Time normaDobowaTygodniowa = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            base.Log.WriteLine("Norma dobowa: {0}", new object[] { normaDobowaTygodniowa });
            base.Log.WriteLine("Norma tygodniowa: {0}", new object[] { normaTygodniowa });
            bool przesuniecie = base.Module.Config.Nadgodziny.PrzesunięcieTygodnia;
            base.Log.WriteLine("Przesunięcie tygodnia: {0}", new object[] { przesuniecie });
            Date from = (przesuniecie ? okres.From.FirstWeekDay : okres.From);
            Time suma = Time.Zero;
            while (from <= okres.To)
            {
                FromTo tydzien = new FromTo(from, from + 6);
                FromTo czesc = tydzien.Intersection(okres);
                // A partial chunk earns the daily norm for each day the plan marks as a working
                // day.
                if (czesc.Days != 7)
                {
                    double dniPracy = 0;
                    foreach (Date date in czesc)
                    {
                        if (this.Plan[date].Definicja.Typ != TypDnia.Pracy)
                        {
                            continue;
                        }
                        dniPracy = dniPracy + 1;
                    }
                    normaTygodnia = normaDobowaTygodniowa * dniPracy;
                    base.Log.WriteLine("{0}, brzegowy, dni pracy: {1}, norma: {2}", new object[] { czesc, dniPracy, normaTygodnia });
                }
                else
                {
                    double swieta = 0;
                    foreach (Date date in czesc)
                    {
                        if (this.Plan[date].Definicja.Typ != TypDnia.Święto)
                        {
                            continue;
                        }
                        swieta = swieta + 1;
                    }
                    // A full week keeps the weekly norm when it has at most one holiday. Each
                    // further holiday removes one daily norm, never going below zero. Example: 40h
                    // weekly, 8h daily and 3 holidays give 40h minus 16h, 24h.
                    if (swieta <= 1)
                    {
                        normaTygodnia = normaTygodniowa;
                        base.Log.WriteLine("{0}, pełny, norma: {1}", new object[] { czesc, normaTygodnia });
                    }
                    else
                    {
                        normaTygodnia = normaDobowaTygodniowa * (swieta - 1);
                        normaTygodnia = (normaTygodnia >= normaTygodniowa ? Time.Zero : normaTygodniowa - normaTygodnia);
                        base.Log.WriteLine("{0}, niepełny, święta: {1}, norma: {2}", new object[] { czesc, swieta, normaTygodnia });
                    }
                }
                suma = suma + normaTygodnia;
                from = from + 7;
            }
            base.Log.WriteLine("Norma średniotygodniowa: {0}", new object[] { suma });
            return suma;
        }

        /// <summary>
        /// Builds the norm from full seven-day chunks starting at okres.From, plus the
        /// Monday-to-Friday days of partial chunks. It then deducts one daily norm per holiday
        /// counted from the standard calendar, not the employee's plan. Example: 31 days ending in
        /// a Monday–Wednesday tail, with 40h weekly and 8h daily, give 4×40h plus 3×8h, 184h,
        /// before holidays.
        /// </summary>
        private Time NormaTygodniowa2004(PracHistoria ph, FromTo okres)
        {
            // Holidays are read from the standard calendar, loaded for okres.
            KalkulatorKalendarza kalkulatorKalendarza = new KalkulatorKalendarza(KalendModule.GetInstance(Pracownik).Kalendarze.Standard);
            kalkulatorKalendarza.LoadOkres(okres);
            Time normaDobowaTygodniowa = ph.Etat.NormaDobowaTygodniowa;
            Time normaTygodniowa = ph.Etat.NormaTygodniowa;
            base.Log.WriteLine("Norma dobowa: {0}", new object[] { normaDobowaTygodniowa });
            base.Log.WriteLine("Norma tygodniowa: {0}", new object[] { normaTygodniowa });
            Time norma = Time.Zero;
            base.Log.WriteLine("Wyliczenie normy bez świąt");
            Log.Indent indent = base.Log.IncrementIndent();
            try
            {
                int pelneTygodnie = 0;
                int dniBrzegowe = 0;
                for (Date poczatek = okres.From; poczatek <= okres.To; poczatek = poczatek + 7)
                {
                    FromTo intersection = new FromTo(poczatek, poczatek + 6).Intersection(okres);
                    if (intersection.Days == 7)
                    {
                        pelneTygodnie = pelneTygodnie + 1;
                        norma = norma + normaTygodniowa;
                        base.Log.WriteLine("{0}, pełny", new object[] { intersection });
                    }
                    else
                    {
                        foreach (Date date in intersection)
                        {
                            if (date.DayOfWeek == DayOfWeek.Sunday)
                            {
                                continue;
                            }
                            if (date.DayOfWeek == DayOfWeek.Saturday)
                            {
                                continue;
                            }
                            dniBrzegowe = dniBrzegowe + 1;
                            norma = norma + normaDobowaTygodniowa;
                        }
                        // dniBrzegowe accumulates over all partial chunks, so the log shows a
                        // running total.
                        base.Log.WriteLine("{0}, brzegowy dni: {1}", new object[] { intersection, dniBrzegowe });
                    }
                }
                base.Log.WriteLine("Norma: {0} * {1} + {2} * {3} = {4}", new object[] { pelneTygodnie, normaTygodniowa, dniBrzegowe, normaDobowaTygodniowa, norma });
            }
            finally
            {
                if (indent != null)
                {
                    ((IDisposable)indent).Dispose();
                }
            }
            // From the later cut-off year, holidays are counted over the whole period with no
            // weekly cap. Sundays are skipped, and so are Saturdays, except on dates that the year
            // and date checks let through.
            if (okres.To.Year >= 2011)
            {
                base.Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt (wersja 2011)");
                indent = base.Log.IncrementIndent();
                try
                {
                    double swieta = 0;
                    foreach (Date date in okres)
                    {
                        if (date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            continue;
                        }
                        if (date.DayOfWeek == DayOfWeek.Saturday && date.Year != 2010 && date < new Date(2012, 11, 1))
                        {
                            continue;
                        }
                        if (kalkulatorKalendarza[date].Definicja.Typ != TypDnia.Święto)
                        {
                            continue;
                        }
                        swieta = swieta + 1;
                    }
                    // Example: 2 counted holidays with an 8h daily norm remove 16h.
                    Time odchylka = normaDobowaTygodniowa * swieta;
                    norma = norma - odchylka;
                    // odchylka + norma rebuilds the value before the deduction, for the log only.
                    base.Log.WriteLine("Norma: {0} - {1} * {2} = {3}", new object[] { odchylka + norma, swieta, normaDobowaTygodniowa, norma });
                    return norma;
                }
                finally
                {
                    if (indent != null)
                    {
                        ((IDisposable)indent).Dispose();
                    }
                }
            }
            base.Log.WriteLine("Wyliczenie odchyłki z tytułu dodatkowych świąt");
            indent = base.Log.IncrementIndent();
            try
            {
                double swietaRazem = 0;
                Time odchylkaRazem = Time.Zero;
                // Older rule: calendar weeks start at the first week day. Sunday holidays are
                // ignored, Saturday holidays count, and each week's deduction is capped by limit.
                for (Date poczatek = okres.From.FirstWeekDay; poczatek <= okres.To; poczatek = poczatek + 7)
                {
                    FromTo tydzien = new FromTo(poczatek, poczatek + 6);
                    FromTo czesc = tydzien.Intersection(okres);
                    int swietaTygodnia = 0;
                    foreach (Date date in czesc)
                    {
                        if (date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            continue;
                        }
                        if (kalkulatorKalendarza[date].Definicja.Typ != TypDnia.Święto)
                        {
                            continue;
                        }
                        swietaTygodnia = swietaTygodnia + 1;
                    }
                    // Weeks whose part starts before ZniesienieLimtuSwiat deduct at most one
                    // holiday. The value 999 acts as no cap and is logged as brak.
                    int limit = (czesc.From < KalkulatorNadgodzin.ZniesienieLimtuSwiat ? 1 : 999);
                    double doLimitu = System.Math.Min(limit, swietaTygodnia);
                    base.Log.WriteLine("{0}, święta: {1}, do limitu: {2} (limit: {3})", new object[] { czesc, swietaTygodnia, doLimitu, (limit == 999 ? "brak" : limit.ToString()) });
                    if (doLimitu <= 0)
                    {
                        continue;
                    }

                    // Example: a week with 2 holidays under the cap of 1 deducts one 8h daily
                    // norm.
                    odchylkaRazem = odchylkaRazem + normaDobowaTygodniowa * doLimitu;
                    swietaRazem = swietaRazem + doLimitu;
                }
                norma = norma - odchylkaRazem;
                base.Log.WriteLine("Norma: {0} - {1} * {2} = {3}", new object[] { odchylkaRazem + norma, swietaRazem, normaDobowaTygodniowa, norma });
            }
            finally
            {
                if (indent != null)
                {
                    ((IDisposable)indent).Dispose();
                }
            }
            return norma;
        }

        /// <summary>
        /// Returns the periodic settlement period that contains okres.To, using the calendar
        /// settings and employment period of the history row in force on that day.
        /// </summary>
        public static FromTo OkresRozliczaniaOkresowych(Pracownik pracownik, FromTo okres)
        {
            KalendarzBase kalendarz = pracownik[okres.To].Etat.Kalendarz;
            return KalkulatorNadgodzin.OkresRozliczeniowyOkresowych(pracownik[okres.To].Etat.OkresZatrudnienia, okres, kalendarz.Nadgodziny.OdDnia, kalendarz.Nadgodziny.Rocznie, kalendarz.Nadgodziny.Okres);
        }

        /// <summary>
        /// Finds the block of miesiące months, counted from the month of początek, that contains
        /// dobowe.To. An empty początek starts the count at a fixed early month; cięcieRoczne
        /// restarts it in January of dobowe.To's year. Example: start month M, miesiące 3 and
        /// dobowe.To in M+7 give 7/3+1 = 3 blocks, koniec M+8, so the period runs from M+6 to M+8.
        /// miesiące must be non-zero, since it divides.
        /// </summary>
        internal static FromTo OkresRozliczeniowyOkresowych(FromTo okresZatrudnienia, FromTo dobowe, Date początek, bool cięcieRoczne, int miesiące)
        {
            YearMonth pierwszyMiesiac = (początek == Date.Empty ? new YearMonth(1900, 1) : new YearMonth(początek));
            if (cięcieRoczne && pierwszyMiesiac.Year < dobowe.To.Year)
            {
                pierwszyMiesiac = new YearMonth(dobowe.To.Year, 1);
            }
            int liczbaOkresow = (new YearMonth(dobowe.To) - pierwszyMiesiac) / miesiące + 1;
            YearMonth koniec = pierwszyMiesiac + liczbaOkresow * miesiące - 1;
            // The block is narrowed by okresZatrudnienia through the * operator, and with
            // cięcieRoczne by the calendar year of dobowe.To as well.
            FromTo wynik = new FromTo((koniec - miesiące + 1).FirstDay, koniec.LastDay) * okresZatrudnienia;
            if (cięcieRoczne)
            {
                wynik = wynik * FromTo.Year(dobowe.To);
            }
            return wynik;
        }

        /// <summary>
        /// Splits okres at the start of each history row whose calendar differs from the previous
        /// row's and whose overtime settings are not the same according to the calendar's
        /// non-public ToSamo method. Consecutive rows with the same calendar never cause a split.
        /// </summary>
        private Periods OkresyNaliczania(FromTo okres)
        {
            Periods podokresy = Periods.New(okres);
            PracHistoria poprzednia = null;
            foreach (PracHistoria historia in this.Pracownik.Historia.GetIntersectedRows(okres))
            {
                if (poprzednia != null && poprzednia.Etat.Kalendarz != historia.Etat.Kalendarz && !(bool)KalkulatorNadgodzin.InvokeMethod(poprzednia.Etat.Kalendarz.Nadgodziny, "ToSamo", new object[] { historia.Etat.Kalendarz.Nadgodziny }))
                {
                    podokresy = podokresy.Add(historia.Aktualnosc.From);
                }
                poprzednia = historia;
            }
            return podokresy;
        }

        /// <summary>
        /// Calls a non-public instance method by reflection. The lookup uses typeof(T), the static
        /// type argument, not obj's runtime type, and the result is null when no such method
        /// exists. An exception thrown by the method reaches the caller wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static object InvokeMethod<T>(T obj, string methodName, params object[] args)
        {
            object wynik;
            System.Reflection.MethodInfo method = typeof(T).GetMethod(methodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (method != null)
            {
                wynik = method.Invoke(obj, args);
            }
            else
            {
                wynik = null;
            }
            return wynik;
        }

        /// <summary>
        /// Corrected work time for the period. A negative base throws
        /// BilansowanieCzasuOkresException. Otherwise the daily overtime of each bucket the
        /// Bilansowanie name does not mention is subtracted, so only balanced buckets stay inside
        /// the base. bezdopłaty is passed through from WyliczPodstawęZaOkres.
        /// </summary>
        private Time Podstawa(PracHistoria ph, Kalendarz kalendarz, FromTo okres, ZestawienieNadgodzin dobowe, out Time bezdopłaty)
        {
            base.Log.WriteLine("Wyliczanie podstawy (korygowanego czasu pracy)...");
            Log.Indent indent = base.Log.IncrementIndent();
            try
            {
                Time podstawa = this.WyliczPodstawęZaOkres(ph, kalendarz, okres, out bezdopłaty);
                if (podstawa < Time.Zero)
                {
                    throw new KalkulatorNadgodzin.BilansowanieCzasuOkresException(okres, this.Praca.Pracownik);
                }
                Time niepomniejszane = Time.Zero;
                string bilansowanie = kalendarz.Nadgodziny.Bilansowanie.ToString();
                // The checks search the enum name for _50, _100 and _SW. A bucket missing from the
                // name is not trimmed in Bilansowanie, so its daily overtime is subtracted here.
                if (-1 == bilansowanie.IndexOf("_50", System.StringComparison.Ordinal))
                {
                    niepomniejszane = niepomniejszane + dobowe.n50;
                }
                if (-1 == bilansowanie.IndexOf("_100", System.StringComparison.Ordinal))
                {
                    niepomniejszane = niepomniejszane + dobowe.n100;
                }
                if (-1 == bilansowanie.IndexOf("_SW", System.StringComparison.Ordinal))
                {
                    niepomniejszane = niepomniejszane + dobowe.nSW;
                }
                base.Log.WriteLine("Nadgodziny niepomniejszane: {0}", new object[] { niepomniejszane });
                podstawa = podstawa - niepomniejszane;
                base.Log.WriteLine("Korygowany czas pracy: {0}", new object[] { podstawa });
                base.Log.WriteLine("W tym czas pracy bez dopłaty do nadgodzin: {0}", new object[] { bezdopłaty });
                return podstawa;
            }
            finally
            {
                if (indent != null)
                {
                    ((IDisposable)indent).Dispose();
                }
            }
        }

        /// <summary>
        /// Takes doOdjecia out of nadgodz as far as nadgodz reaches and keeps what is left of
        /// doOdjecia for the next bucket. Example: nadgodz 2h, doOdjecia 3h gives nadgodz 0 and
        /// doOdjecia 1h.
        /// </summary>
        private void PopTime(ref Time nadgodz, ref Time doOdjecia)
        {
            // When the two amounts are equal, the second path runs and leaves both at zero.
            if (nadgodz < doOdjecia)
            {
                doOdjecia = doOdjecia - nadgodz;
                nadgodz = Time.Zero;
                return;
            }
            nadgodz = nadgodz - doOdjecia;
            doOdjecia = Time.Zero;
        }

        /// <summary>
        /// Adds the remaining periodic excess to the buckets chosen by the Rozliczanie setting.
        /// Dopłata50 sends all of it to 50% and Dopłata100 all to 100%. Odbiór50NaOsobnymLimicie
        /// sends up to Nadgodz50 to 50% and the rest to 100%, or all to 50% when b2003. Example: 5h
        /// excess with a 2h limit gives 2h at 50% and 3h at 100%.
        /// </summary>
        private ZestawienieNadgodzin Rozliczanie(Kalendarz kalendarz, ZestawienieNadgodzin dobowe, Time doRozliczenia, bool b2003)
        {
            base.Log.WriteLine("Rozliczanie nadgodzin...");
            Log.Indent indent = base.Log.IncrementIndent();
            try
            {
                base.Log.WriteLine("Algorytm: {0}", new object[] { kalendarz.Nadgodziny.Rozliczanie });
                base.Log.WriteLine("Do rozliczenia: {0}", new object[] { doRozliczenia });
                // A zero or negative excess, or any other Rozliczanie value, leaves dobowe
                // unchanged.
                if (doRozliczenia > Time.Zero)
                {
                    RozliczanieNadgodzin rozliczanie = kalendarz.Nadgodziny.Rozliczanie;
                    if (rozliczanie == RozliczanieNadgodzin.Dopłata50)
                    {
                        dobowe.n50 += doRozliczenia;
                    }
                    else if (rozliczanie == RozliczanieNadgodzin.Odbiór50NaOsobnymLimicie)
                    {
                        if (!b2003)
                        {
                            Time nadgodz = kalendarz.Nadgodziny.Nadgodz50;
                            base.Log.WriteLine("Limit nadgodzin 50%: {0}", new object[] { nadgodz });
                            if (doRozliczenia > nadgodz)
                            {
                                dobowe.n50 += nadgodz;
                                dobowe.n100 += doRozliczenia - nadgodz;
                            }
                            else
                            {
                                dobowe.n50 += doRozliczenia;
                            }
                        }
                        else
                        {
                            dobowe.n50 += doRozliczenia;
                        }
                    }
                    else if (rozliczanie == RozliczanieNadgodzin.Dopłata100)
                    {
                        dobowe.n100 += doRozliczenia;
                    }
                }
                base.Log.WriteLine("Po rozliczeniu: {0}", new object[] { dobowe });
            }
            finally
            {
                if (indent != null)
                {
                    ((IDisposable)indent).Dispose();
                }
            }
            return dobowe;
        }

        /// <summary>
        /// The service's value is used unless it is Time.Empty. Fallbacks: Nie takes the day's
        /// planned time, or the daily norm when a working day is planned at zero, minus each
        /// absence's time; TNDO takes the employee's daily norm; NT takes the planned time but at
        /// least the daily norm. Other values throw NormaDobowaException. Example with Nie: 8h
        /// planned and a 3h absence give 5h.
        /// </summary>
        private Time WyliczNormęDobową(PracHistoria ph, Kalendarz kalendarz, Date data, Dzien dzien)
        {
            Time time;
            if (this._service != null)
            {
                time = this._service.WyliczNormęDobową(ph, kalendarz, this.Plan, data);
                if (time != Time.Empty)
                {
                    return time;
                }
            }
            AlgorytmNorma algorytmDobowa = kalendarz.Nadgodziny.AlgorytmDobowa;
            switch (algorytmDobowa)
            {
                case AlgorytmNorma.Nie:
                    {
                        time = this.Plan[data].Czas;
                        if (time == Time.Zero && this.Plan[data].Definicja?.Typ == TypDnia.Pracy)
                        {
                            time = ph.Etat.NormaDobowa;
                        }
                        // Without a day or its absence list, the planned time is returned
                        // unreduced. Null entries in the list are skipped.
                        if (dzien == null || dzien.Nieobecności == null)
                        {
                            return time;
                        }
                        Nieobecnosc[] nieobecnosci = dzien.Nieobecności.ToArray();
                        for (int i = 0; i < nieobecnosci.Length; i++)
                        {
                            Nieobecnosc nieobecnosc = nieobecnosci[i];
                            if (nieobecnosc == null)
                            {
                                continue;
                            }
                            time = time - nieobecnosc.Czas;
                        }
                        return time;
                    }
                case AlgorytmNorma.TNDO:
                    {
                        return ph.Etat.NormaDobowa;
                    }
                case AlgorytmNorma.NT:
                    {
                        time = this.Plan[data].Czas;
                        if (time < ph.Etat.NormaDobowa)
                        {
                            time = ph.Etat.NormaDobowa;
                        }
                        return time;
                    }
                default:
                    {
                        throw new KalkulatorNadgodzin.NormaDobowaException();
                    }
            }
        }

        /// <summary>
        /// Absence norm for okres from the service, or from Praca.NormaNie when there is no service
        /// or it returns Time.Empty.
        /// </summary>
        private Time WyliczNormęZaOkresNieobecności(PracHistoria ph, Kalendarz kalendarz, FromTo okres)
        {
            if (this._service == null)
            {
                return this.Praca.NormaNie(okres).Czas;
            }
            Time normaNieobecnosci = this._service.WyliczNormęZaOkresNieobecności(ph, kalendarz, this.Praca, okres);
            if (!(normaNieobecnosci != Time.Empty))
            {
                return this.Praca.NormaNie(okres).Czas;
            }
            return normaNieobecnosci;
        }

        /// <summary>
        /// Base work time. An optional IKalkulatorNadgodzinService2 can supply it; otherwise it is
        /// actual work time plus incoming transfers, minus outgoing transfers and time not counted
        /// for overtime, plus ZWP zone time. Example: 170h worked, 4h in, 2h out, 1h not counted
        /// and 3h ZWP give 174h.
        /// </summary>
        private Time WyliczPodstawęZaOkres(PracHistoria ph, Kalendarz kalendarz, FromTo okres, out Time bezdopłaty)
        {
            Time podstawa = Time.Empty;
            // bezdopłaty is filled only on the fallback path; when the service supplies the base,
            // it stays zero.
            bezdopłaty = Time.Zero;
            IKalkulatorNadgodzinService2 service2 = this._service as IKalkulatorNadgodzinService2;
            if (service2 != null)
            {
                podstawa = service2.WyliczPodstawęZaOkres(ph, kalendarz, this.Praca, okres);
            }
            // ZWP time is summed over every day of okres before the branch, but only the fallback
            // path adds it.
            Time strefyZwp = Time.Zero;
            foreach (Dzien dzien in this.Praca[okres])
            {
                if (dzien.Count<IStrefaExt>((x) => x.Definicja.Kod.Equals("ZWP", StringComparison.Ordinal)) <= 0)
                {
                    continue;
                }
                strefyZwp = strefyZwp + dzien.Where<IStrefaExt>((x) => x.Definicja.Kod.Equals("ZWP", StringComparison.Ordinal)).Aggregate<IStrefaExt, Time>(Time.Zero, (Time z, IStrefaExt zwp) => z + zwp.Czas);
            }
            if (podstawa == Time.Empty)
            {
                podstawa = this.Praca.Praca(okres).Czas;
                Odchylka odchylka = this.Praca.Odchylki(okres);
                base.Log.WriteLine("Rzeczywisty czas pracy:       {0}", podstawa);
                base.Log.WriteLine("W tym:");
                base.Log.WriteLine(" * niewliczany do nadgodzin:  {0}", new object[] { odchylka.NiewliczaneDoNadgodzin });
                base.Log.WriteLine(" * bez dopłaty do nadgodzin:  {0}", new object[] { odchylka.BezDopłatyDoNadgodzin });
                base.Log.WriteLine("Przeniesienia z poprzedniego: {0}", new object[] { odchylka.ZPrzeniesienia });
                base.Log.WriteLine("Przeniesienia na następny:    {0}", new object[] { odchylka.DoPrzeniesienia });
                base.Log.WriteLine("Strefy ZWP, NDO:    {0}", new object[] { strefyZwp });
                podstawa = podstawa + odchylka.ZPrzeniesienia - odchylka.DoPrzeniesienia - odchylka.NiewliczaneDoNadgodzin + strefyZwp;
                bezdopłaty = odchylka.BezDopłatyDoNadgodzin;
            }
            base.Log.WriteLine("Całkowity czas pracy: {0}", podstawa);
            return podstawa;
        }

        /// <summary>
        /// Trace helpers write a line under a fixed category, and only for positive time. znak is
        /// printed before the value; a minus marks time taken out of a bucket.
        /// </summary>
        public static void Log100(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
            {
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas 100: {znak}{czas}", "Naliczenie 100");
            }
        }

        /// <summary>
        /// Writes a separator line under the given category.
        /// </summary>
        public static void LogStartEnd(string loger)
        {
            System.Diagnostics.Trace.WriteLine("*******************", loger);
        }

        public static void Log50(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
            {
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas 50: {znak}{czas}", "Naliczenie 50");
            }
        }

        public static void LogSW(Date data, Time czas, string znak = "")
        {
            if (czas > Time.Zero)
            {
                System.Diagnostics.Trace.WriteLine($"Dzień - {data}, Czas SW: {znak}{czas}", "Naliczenie SW");
            }
        }

        /// <summary>
        /// Raised by NadgodzinyDobowe when a day's time is negative after transfers. The message
        /// names the employee and the day.
        /// </summary>
        private class BilansowanieCzasuDzieńException : BusException
        {
            public BilansowanieCzasuDzieńException(Date data, Pracownik pracownik) : base(string.Format("Pracownik {0} w dniu {1} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)", pracownik, data))
            {
            }
        }

        /// <summary>
        /// Raised by Podstawa when the period's base time is negative.
        /// </summary>
        private class BilansowanieCzasuOkresException : BusException
        {
            public BilansowanieCzasuOkresException(FromTo okres, Pracownik pracownik) : base(string.Format("Pracownik {0} w okresie {1} ma wprowadzony ujemny czas pracy (po uwzględnieniu przeniesień)", pracownik, okres))
            {
            }
        }

        /// <summary>
        /// Raised by WyliczNormęDobową for an AlgorytmDobowa value it does not handle.
        /// </summary>
        private class NormaDobowaException : BusException
        {
            public NormaDobowaException() : base("Niedopuszczalna wartość pola 'Norma dobowa'")
            {
            }
        }

        /// <summary>
        /// Pełny returns daily plus settled periodic overtime. TylkoDobowe stops after daily
        /// overtime. TylkoOkresowe returns only the periodic share and reads no preset zones when
        /// calculation is off.
        /// </summary>
        public enum TrybRozliczaniaNadgodzin
        {
            Pełny,
            TylkoDobowe,
            TylkoOkresowe
        }
    }
}
