/*
 * Keeps the latest and custom startup modes mutually exclusive. Turning one on turns the other
 * off, and turning one off leaves the other unchanged.
 */
namespace StudioLoadUnfreeze
{
    /// <summary>
    /// The resulting pair of mode flags after a toggle.
    /// </summary>
    internal struct StartupModeValues
    {
        internal StartupModeValues(bool latest, bool custom)
        {
            Latest = latest;
            Custom = custom;
        }

        internal bool Latest { get; private set; }

        internal bool Custom { get; private set; }
    }

    internal static class StartupModePolicy
    {
        internal static StartupModeValues EnableLatest(bool enabled, bool customCurrent)
        {
            return new StartupModeValues(enabled, enabled ? false : customCurrent);
        }

        internal static StartupModeValues EnableCustom(bool enabled, bool latestCurrent)
        {
            return new StartupModeValues(enabled ? false : latestCurrent, enabled);
        }
    }
}
