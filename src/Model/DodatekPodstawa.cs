/*
 * Defines a row for a table of base bonuses, each created from a pay element definition.
 * GetListElementWliczany returns a view of pay element definitions whose source kind is either of
 * two absence kinds.
 */
using Soneta.Business;
using Soneta.Place;

namespace dorbenor.timetracking.place.Model
{
    public class DodatekPodstawa : TimeTrackingPlaceModule.DodatekPodstawaRow
    {
        public DodatekPodstawa(RowCreator creator) : base(creator) { }

        public DodatekPodstawa([Required] DefinicjaElementu elementwyplaty) : base(elementwyplaty) { }

        public object GetListElementWliczany()
        {
            // The two equality conditions are OR-ed, so a definition matches when RodzajZrodla
            // equals either value.
            RowCondition e0 = new FieldCondition.Equal("RodzajZrodla", RodzajŹródłaWypłaty.NieobecnośćKlęsk);
            e0 |= new FieldCondition.Equal("RodzajZrodla", RodzajŹródłaWypłaty.NieobecnośćMedyczna100);
            return PlaceModule.GetInstance(Session).DefElementow.WgKodu[e0].CreateView();
        }


    }

    public class DodatkiPodstawa: TimeTrackingPlaceModule.DodatekPodstawaTable { }

}
