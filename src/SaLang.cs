using System.Runtime.CompilerServices;
namespace GK2FasterDoors {
/// <summary>
/// The game's language, as GK2.Framework reports it.
/// </summary>
internal static class SaLang {
    /// <summary>The language code, or "en" when the framework is missing or fails.</summary>
    public static string Code() {
        try {
            var code = FrameworkLanguage();
            return string.IsNullOrEmpty(code) ? "en" : code;
        }
        catch { return "en"; }
    }

    // On its own and not inlined, so a missing framework fails inside Code's try.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string FrameworkLanguage() {
        return GK2.Framework.FrameworkLocalization.CurrentLanguage;
    }
}
}
