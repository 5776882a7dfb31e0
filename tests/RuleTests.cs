/*
 * Calls the plugin's scene rules directly, with no host: FindLatest on a scene folder, Resolve
 * with two mode flags, a custom path and the autosave flag, and the two Enable methods of the mode
 * policy. GameRoot writes the scene files with exact sizes and write times, so each expected
 * winner can be worked out from minutes ago.
 */
using System.IO;
using Xunit;

namespace StudioLoadUnfreeze.Tests
{
    public sealed class LatestSceneSelectorTests
    {
        [Fact]
        public void NewestNonEmptyPngWinsAndAutosavesCountOnlyWhenAsked()
        {
            using (var game = new GameRoot())
            {
                game.Scene("old.png", 30);
                var newest = game.Scene("new.png", 20);
                game.Scene("empty.png", 10, size: 0);
                game.Scene("other.jpg", 5);
                var autosave = game.Scene("_autosave/auto.png", 1);
                // With the flag off only new.png qualifies, because the jpg, the empty file and
                // the _autosave subfolder are all skipped; with it on, the autosave, written 1
                // minute ago, wins.
                Assert.Equal(newest, LatestSceneSelector.FindLatest(game.SceneRoot, false));
                Assert.Equal(autosave, LatestSceneSelector.FindLatest(game.SceneRoot, true));
            }
        }

        [Fact]
        public void EqualTimesGoToTheOrdinallyGreaterPath()
        {
            using (var game = new GameRoot())
            {
                // Both files are written 5 minutes ago; "a.png" is ordinally greater than "B.png"
                // because 'a' is 0x61 and 'B' is 0x42, while a case-insensitive comparison would
                // order them the other way round.
                game.Scene("B.png", 5);
                var greater = game.Scene("a.png", 5);
                Assert.Equal(greater, LatestSceneSelector.FindLatest(game.SceneRoot, false));
            }
        }

        [Fact]
        public void MissingFolderGivesNull()
        {
            // GameRoot never creates UserData/studio/scene here, so the folder itself is missing.
            using (var game = new GameRoot())
                Assert.Null(LatestSceneSelector.FindLatest(game.SceneRoot, true));
        }
    }

    public sealed class StartupSceneResolverTests
    {
        [Fact]
        public void ValidCustomPathWins()
        {
            using (var game = new GameRoot())
            {
                var custom = game.Scene("custom.png", 60);
                game.Scene("new.png", 1);
                var result = StartupSceneResolver.Resolve(game.SceneRoot, true, true, custom, false);
                Assert.Equal((StartupSceneSource.Custom, custom), (result.Source, result.Path));
            }
        }

        [Theory]
        [InlineData("missing.png", 8)]
        [InlineData("empty.png", 0)]
        [InlineData("scene.jpg", 8)]
        public void InvalidCustomPathFallsBackToTheNewest(string name, int size)
        {
            using (var game = new GameRoot())
            {
                var newest = game.Scene("new.png", 5);
                // missing.png is only a path and is never written; the other two are written 1
                // minute ago, newer than new.png, so they would win if they counted.
                var custom = name == "missing.png" ? Path.Combine(game.SceneRoot, name) : game.Scene(name, 1, size);
                var result = StartupSceneResolver.Resolve(game.SceneRoot, false, true, custom, false);
                Assert.Equal((StartupSceneSource.LatestFallback, newest), (result.Source, result.Path));
            }
        }

        [Fact]
        public void NothingFoundOrNoModeGivesNone()
        {
            using (var game = new GameRoot())
            {
                // An empty custom path on a root with no scenes gives None even with both flags
                // on.
                Assert.Equal(StartupSceneSource.None, StartupSceneResolver.Resolve(game.SceneRoot, true, true, "", false).Source);
                var scene = game.Scene("new.png", 5);
                // The custom path points at a real, non-empty png, yet with both flags off the
                // result is None with a null path.
                var result = StartupSceneResolver.Resolve(game.SceneRoot, false, false, scene, false);
                Assert.Equal((StartupSceneSource.None, (string)null), (result.Source, result.Path));
            }
        }
    }

    public sealed class StartupModePolicyTests
    {
        [Fact]
        public void EnablingOneModeTurnsTheOtherOffAndDisablingLeavesIt()
        {
            // Each Enable call takes the new value of its own mode and the other mode's current
            // value: EnableLatest(true, true) turns Custom off, EnableLatest(false, true) leaves
            // Custom on, and the same holds for EnableCustom.
            Assert.Equal((true, false), Values(StartupModePolicy.EnableLatest(true, true)));
            Assert.Equal((false, true), Values(StartupModePolicy.EnableLatest(false, true)));
            Assert.Equal((false, true), Values(StartupModePolicy.EnableCustom(true, true)));
            Assert.Equal((true, false), Values(StartupModePolicy.EnableCustom(false, true)));
        }

        /// <summary>
        /// The result is turned into a (Latest, Custom) tuple so one Assert.Equal compares both.
        /// </summary>
        private static (bool, bool) Values(StartupModeValues values) => (values.Latest, values.Custom);
    }
}
