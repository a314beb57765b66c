namespace BelsaLor.Utils
{
    using System.Globalization;

    /// <summary>
    /// The user's language and region, as two-letter codes.
    /// </summary>
    public static class LocaleUtil
    {
        /// <summary>
        /// The language of the installed UI: "ko", "en", ...
        /// </summary>
        public static string GetInstalledLocale() => CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

        public static string GetIsoTwoLetterLanguageName() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public static string GetIsoTwoLetterRegionName()
        {
            var culture = CultureInfo.CurrentCulture;
            return culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID ? "US" : new RegionInfo(culture.LCID).TwoLetterISORegionName;
        }
    }
}
