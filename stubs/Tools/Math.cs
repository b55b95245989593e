// Stand-in for the host's Soneta.Tools: plain helpers written from how the add-on uses them.
namespace Soneta.Tools
{
    /// <summary>Rounding helper.</summary>
    public static class Math
    {
        /// <summary>Rounds to the given number of decimals, midpoints away from zero.</summary>
        public static double Round(double value, int digits) =>
            System.Math.Round(value, digits, System.MidpointRounding.AwayFromZero);
    }
}
