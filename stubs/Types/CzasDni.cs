// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A time together with a number of days, e.g. a norm of 176:00 over 22 days.</summary>
    public struct CzasDni : System.IEquatable<CzasDni>
    {
        private readonly Time czas;
        private readonly int dni;

        public CzasDni(Time czas, int dni)
        {
            this.czas = czas;
            this.dni = dni;
        }

        /// <summary>Time.Zero and 0 days.</summary>
        public static readonly CzasDni Empty = new CzasDni(Time.Zero, 0);

        public Time Czas => czas;
        public int Dni => dni;

        public static CzasDni operator +(CzasDni a, CzasDni b) => new CzasDni(a.czas + b.czas, a.dni + b.dni);
        public static CzasDni operator -(CzasDni a, CzasDni b) => new CzasDni(a.czas - b.czas, a.dni - b.dni);

        public bool Equals(CzasDni other) => czas == other.czas && dni == other.dni;
        public override bool Equals(object obj) => obj is CzasDni c && Equals(c);
        public override int GetHashCode() => System.HashCode.Combine(czas, dni);

        public override string ToString() => czas.ToString() + "/" + dni.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
