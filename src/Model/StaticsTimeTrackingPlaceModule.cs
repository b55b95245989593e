using System;
using System.CodeDom.Compiler;
using Soneta.Business;

using dorbenor.timetracking.place.Model;

namespace dorbenor.timetracking.place.Model
{
    /// <summary>
    /// Ta klasa jest klasą pomocniczą.
    /// Zawiera metody, które mogą ułatwić pisanie kodu.
    /// </summary>
    [GeneratedCode("Soneta.CodeGenerators", "4")]
    public static class StaticsTimeTrackingPlaceModule
    {
        /// <summary>
        /// Metoda <c>GetInstance</c> z klasy <c>TimeTrackingPlaceModule</c> zwraca moduł poprzez przekazaną jej sesję.
        /// </summary>
        public static TimeTrackingPlaceModule GetTimeTrackingPlace(this Session session)
        {
            return TimeTrackingPlaceModule.GetInstance(session);
        }

        /// <summary>
        /// Wykonuje akcję na rekordzie wiersza.
        /// </summary>
        /// <param name="row">Wiersz tej tabeli.</param>
        /// <param name="action">Akcja wykonywana na rekordzie.</param>
        public static TResult Record<TResult>(this Soneta.Business.IRecordInvoker<DodatekPodstawa, TResult> row, Action<TimeTrackingPlaceModule.DodatekPodstawaRecord> action)
        {
            return row.InvokeAction(action,
            (rec, act) =>
            {
                ((Action<TimeTrackingPlaceModule.DodatekPodstawaRecord>)act)((TimeTrackingPlaceModule.DodatekPodstawaRecord)rec);
            });
        }

    }
}
