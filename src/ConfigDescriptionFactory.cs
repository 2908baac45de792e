/*
 * Builds a ConfigDescription whose Configuration Manager tag carries the display name, an inverted
 * order, and advanced or hidden flags only when requested.
 */
using BepInEx.Configuration;

namespace GK2FasterDoors;

// Describes a config entry for the Configuration Manager.
internal static class ConfigDescriptionFactory
{
    public static ConfigDescription MakeDescription(string description, string name, int order,
        bool advanced = false, AcceptableValueBase range = null, bool browsable = true)
    {
        var attrs = new ConfigurationManagerAttributes
        {
            DispName = name,
            Order = 1000 - order,     // higher = higher up
        };
        if (advanced) attrs.IsAdvanced = true;
        if (!browsable) attrs.Browsable = false;
        return new ConfigDescription(description, range, attrs);
    }
}
