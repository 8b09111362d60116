// Stand-in for Java.Util.Locale (Mono.Android): the phone's locale, which the device sets.
namespace Java.Util
{
    public class Locale
    {
        public Locale(string language, string country = "")
        {
            Language = language ?? "";
            Country = country ?? "";
        }

        public static Locale Default { get; set; } = new Locale("en", "US");

        public string Language { get; }
        public string Country { get; }

        public static Locale ForLanguageTag(string tag)
        {
            // Underscores act as hyphens here, unlike Java's forLanguageTag, which reads tags
            // strictly as BCP 47.
            var parts = (tag ?? "").Replace('_', '-').Split('-');
            return new Locale(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1].ToUpperInvariant() : "");
        }

        public string ToLanguageTag() => Country.Length == 0 ? Language : Language + "-" + Country;
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
