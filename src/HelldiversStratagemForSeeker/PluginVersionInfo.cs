/*
 * Holds the mod's version as a constant string.
 */
namespace HelldiversStratagemForSeeker
{
    /// <summary>The mod's version.</summary>
    internal static class PluginVersionInfo
    {
        public const string Version = "1.0.0";
    }
}
