/*
 * Chooses the startup scene. A valid custom file is used first, then the newest scene from the
 * folder, and otherwise no scene. It reports which of these paths produced the result.
 */
using System;
using System.IO;

namespace StudioLoadUnfreeze
{
    internal enum StartupSceneSource
    {
        None,
        Latest,
        Custom,
        /// <summary>
        /// The newest scene was used because custom mode was on but its path was invalid.
        /// </summary>
        LatestFallback
    }

    internal sealed class StartupSceneResolution
    {
        internal StartupSceneResolution(StartupSceneSource source, string path)
        {
            Source = source;
            Path = path;
        }

        internal StartupSceneSource Source { get; private set; }

        internal string Path { get; private set; }
    }

    internal static class StartupSceneResolver
    {
        /// <summary>
        /// Custom mode that is on and valid returns the full path as Custom. If either mode is on,
        /// the newest scene is returned, labelled LatestFallback when custom is on and Latest
        /// otherwise. Otherwise the result is None with a null path.
        /// </summary>
        internal static StartupSceneResolution Resolve(string sceneRoot, bool latestEnabled,
            bool customEnabled, string customPath, bool includeAutosaves)
        {
            if (customEnabled && IsValidScene(customPath))
                return new StartupSceneResolution(StartupSceneSource.Custom, Path.GetFullPath(customPath));
            if (latestEnabled || customEnabled)
            {
                var latest = LatestSceneSelector.FindLatest(sceneRoot, includeAutosaves);
                if (latest != null)
                    return new StartupSceneResolution(customEnabled ? StartupSceneSource.LatestFallback :
                        StartupSceneSource.Latest, latest);
            }
            return new StartupSceneResolution(StartupSceneSource.None, null);
        }

        /// <summary>
        /// Accepts only a non-blank path ending in .png, in any letter case, that names an existing
        /// non-empty file. Malformed or inaccessible paths throw the listed exceptions, which are
        /// turned into false.
        /// </summary>
        private static bool IsValidScene(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !string.Equals(Path.GetExtension(path), ".png",
                    StringComparison.OrdinalIgnoreCase)) return false;
                var file = new FileInfo(path);
                return file.Exists && file.Length > 0L;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
            catch (ArgumentException) { return false; }
            catch (NotSupportedException) { return false; }
        }
    }
}
