/*
 * Finds the most recently written non-empty PNG in a scene folder, optionally also in its
 * _autosave subfolder, and returns its full path or null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace StudioLoadUnfreeze
{
    internal static class LatestSceneSelector
    {
        internal static string FindLatest(string sceneRoot, bool includeAutosaves)
        {
            // A null, empty or missing root yields null without scanning.
            if (string.IsNullOrEmpty(sceneRoot) || !Directory.Exists(sceneRoot)) return null;
            var candidates = new List<string>();
            AddSceneFiles(sceneRoot, candidates);
            if (includeAutosaves) AddSceneFiles(Path.Combine(sceneRoot, "_autosave"), candidates);
            FileInfo latest = null;
            foreach (var candidate in candidates)
            {
                try
                {
                    var file = new FileInfo(candidate);
                    // Files that have vanished or have zero length are skipped.
                    if (!file.Exists || file.Length == 0L) continue;
                    // The newest write time wins. On equal times the ordinally greater full path
                    // wins, so for the same timestamp b.png beats a.png and the result is
                    // deterministic.
                    if (latest == null || file.LastWriteTimeUtc > latest.LastWriteTimeUtc ||
                        (file.LastWriteTimeUtc == latest.LastWriteTimeUtc &&
                         string.CompareOrdinal(file.FullName, latest.FullName) > 0)) latest = file;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return latest == null ? null : latest.FullName;
        }

        /// <summary>
        /// Adds top-level PNG paths only. A missing folder or a listing error adds nothing and is
        /// ignored.
        /// </summary>
        private static void AddSceneFiles(string directory, ICollection<string> destination)
        {
            if (!Directory.Exists(directory)) return;
            try
            {
                foreach (var file in Directory.GetFiles(directory, "*.png", SearchOption.TopDirectoryOnly))
                    destination.Add(file);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
