// Stand-in for the host's Soneta.Types: plain value types written from how the add-on uses them.
namespace Soneta.Types
{
    /// <summary>A display caption for an enum member, class or other element.</summary>
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = false)]
    public class CaptionAttribute : System.Attribute
    {
        public CaptionAttribute(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }

        /// <summary>The [Caption] text of the enum member, else the member name.</summary>
        public static string EnumToString(System.Enum value) =>
            EnumToString(value, System.Globalization.CultureInfo.CurrentCulture);

        /// <summary>As <see cref="EnumToString(System.Enum)"/>; the stand-in has one language, so the
        /// culture is not used.</summary>
        public static string EnumToString(System.Enum value, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            string name = value.ToString();
            System.Reflection.FieldInfo field = value.GetType().GetField(name,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (field == null)
                return name;
            var caption = (CaptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(CaptionAttribute));
            return caption != null ? caption.Caption : name;
        }
    }
}
