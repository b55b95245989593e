/*
 * Supplies a view of the DodatkiPodstawa rows tied to the current DefinicjaElementu through the
 * ElementWyplaty relation. Session, Login and DefinicjaElementu are filled from the surrounding
 * context through the Context attribute.
 */
using Soneta.Types;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Place;

using Soneta.Kadry;
using dorbenor.timetracking.place.Enum;
using Soneta.Kasa.KB;
using Soneta.Business.Db;
using Soneta.Kasa;

using dorbenor.timetracking.place.Model;

namespace dorbenor.timetracking.place.Extender
{
    public class DefinicjaElementuTimeTracking
    {
        [Context]
        public Session Session { get; set; }

        [Context]
        public Soneta.Business.App.Login Login { get; set; }

        [Context]
        public DefinicjaElementu DefinicjaElementu { get; set; }

        public ViewInfo DodatkiPodstawaView()
        {
            var v = new ViewInfo();
            // The handler reads Session and DefinicjaElementu only when the view is created, not
            // when DodatkiPodstawaView returns.
            v.CreateView += (_, args) =>
            {
                var module = TimeTrackingPlaceModule.GetInstance(this.Session);
                args.View = module.DodatkiPodstawa.WgElementWyplaty[this.DefinicjaElementu].CreateView();
            };
            return v;
        }
    }
}
