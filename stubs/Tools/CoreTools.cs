// Stand-in for the host's Soneta.Tools: plain helpers written from how the add-on uses them.
namespace Soneta.Tools
{
    /// <summary>Text helpers. The stand-in has one language, so texts come back unchanged.</summary>
    public static class CoreTools
    {
        public static string Translate(string text) => text;

        public static string TranslateIgnore(string text) => text;

        public static string TranslateFormat(string format, params object[] args) =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
    }
}
