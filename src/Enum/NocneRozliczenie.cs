/*
 * Two settlement options; each Caption attribute gives a member's display text.
 */
namespace dorbenor.timetracking.place.Enum
{
    using Soneta.Types;

    public enum NocneRozliczenie
    {
        [Caption("WgZasadniczej")]
        WgZasadniczej,
        [Caption("WgNominalnej")]
        WgNominalnej
    }
}
