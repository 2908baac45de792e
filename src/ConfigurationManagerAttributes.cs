namespace GK2FasterDoors;

// How a setting is shown by a settings manager: its display name, its place (higher = higher up),
// and whether it is advanced or shown at all. Unset flags leave the manager's own default.
internal sealed class ConfigurationManagerAttributes
{
    public string DispName;
    public int? Order;
    public bool? IsAdvanced;
    public bool? Browsable;
}
