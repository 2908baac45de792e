namespace GK2FasterDoors {
/// <summary>
/// The game's language, as GK2.Framework reports it.
/// </summary>
internal static class SaLang {
    /// <summary>The language code, or "en" when the framework is missing or fails.</summary>
    public static string Code() {
        try {
            var code = FwText.FrameworkLanguage();
            return string.IsNullOrEmpty(code) ? "en" : code;
        }
        catch { return "en"; }
    }
}
}
