/*
 * Exposes an always-visible page and a settings object bound to the context session, built anew on
 * each read.
 */
using Soneta.Business;

namespace dorbenor.timetracking.place
{
    public class TimeTrackingPlaceExtender
    {
        public bool PageVisible => true;

        public TimeTrackinPlaceConfig TimeTrackinPlaceConfig => new TimeTrackinPlaceConfig(Session);

        [Context]
        public Session Session { get; set; }
    }
}
