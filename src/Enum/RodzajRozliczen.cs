/*
 * Two settlement options; the Caption on WgOkresowe reads "WgOkresu", not the member name.
 */
namespace dorbenor.timetracking.place.Enum
{
    using Soneta.Types;

    public enum RodzajRozliczen
    {
        [Caption("WgDaty")]
        WgDaty,
        [Caption("WgOkresu")]
        WgOkresowe
    }
}
