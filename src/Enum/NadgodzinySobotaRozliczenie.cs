/*
 * Two settlement options; each Caption attribute gives a member's display text.
 */
namespace dorbenor.timetracking.place.Enum
{
    using Soneta.Types;

    public enum NadgodzinySobotaRozliczenie
    {
        [Caption("WgKodeksu")]
        WgKodeksu,
        [Caption("Zawsze 100%")]
        Zawsze100
    }
}
