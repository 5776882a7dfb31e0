/*
 * Runs the example's host code on a temporary game root and checks what it prints and the config
 * file it leaves behind. The facts cover which startup scene is chosen and loaded, and whether
 * runInBackground stays on through the whole startup and returns to False afterwards. They also
 * check that the settings window keeps the two startup modes from being on together. State carries
 * from one run to the next only inside one using block, through the files that game root holds.
 */
using System.IO;
using Xunit;

namespace StudioLoadUnfreeze.Tests
{
    /// <summary>The jobs, run through the example's host code as "dotnet run --project example" runs them.</summary>
    public sealed class HostTests
    {
        /// <summary>
        /// The keys exactly as they appear in the config file and in --settings Key=Value
        /// arguments; Settings writes them under the [Startup Scene] section.
        /// </summary>
        private const string Latest = "Auto Load Latest Scene on Start";
        private const string Custom = "Auto Load Custom Scene on Start";

        [Fact]
        public void LatestLoadsTheNewestTopLevelSceneOrTheAutosaveWhenAsked()
        {
            using (var game = new GameRoot())
            {
                // Times are minutes before a fixed instant, so new.png (20) is newer than old.png
                // (30); empty.png (10) is newer still but has no bytes, and the autosave (1) is
                // newest of all, so expecting new.png means neither of those counts by default.
                game.Scene("old.png", 30);
                var newest = game.Scene("new.png", 20);
                game.Scene("empty.png", 10, size: 0);
                var autosave = game.Scene("_autosave/auto.png", 1);
                var output = game.Run();
                Assert.Contains("Loading startup scene (Latest): " + newest, output);
                Assert.Contains("Studio loaded scene: " + newest, output);
                // Settings rewrites the whole file with just this line under its section, so the
                // next run sees the autosave switch on and nothing else.
                game.Settings("Include Autosaves When Loading Latest = true");
                Assert.Contains("Studio loaded scene: " + autosave, game.Run());
            }
        }

        [Fact]
        public void CustomLoadsItsSceneFallsBackToTheNewestOrLeavesStudioEmpty()
        {
            using (var game = new GameRoot())
            {
                var custom = game.Scene("custom.png", 60);
                game.Settings(Custom + " = true", Latest + " = false", "Custom Scene Path = " + custom);
                Assert.Contains("Loading startup scene (Custom): " + custom, game.Run());
                // Truncating the custom scene to zero bytes makes it invalid; a newer new.png is
                // written inside the same assertion and is expected as the LatestFallback choice.
                File.WriteAllBytes(custom, new byte[0]);
                Assert.Contains("Loading startup scene (LatestFallback): " + game.Scene("new.png", 5), game.Run());
            }
            using (var game = new GameRoot())
            {
                // A relative name that exists nowhere, on a root with no scene files, so the
                // fallback finds nothing either.
                game.Settings(Custom + " = true", Latest + " = false", "Custom Scene Path = missing.png");
                var output = game.Run();
                Assert.Contains("No valid startup scene was found. Studio will remain empty.", output);
                Assert.DoesNotContain("Studio loaded scene", output);
            }
        }

        [Fact]
        public void BackgroundIsKeptDuringStartupAndRestoredAfterIt()
        {
            using (var game = new GameRoot())
            {
                // The first run has no scene folder at all and the second has one scene, so both
                // the empty and the loading startup are checked.
                AssertKeptThenRestored(game.Run());
                game.Scene("new.png", 5);
                AssertKeptThenRestored(game.Run());
            }
        }

        private static void AssertKeptThenRestored(string output)
        {
            // The program forces runInBackground to False before Awake, and "during" is the AND
            // over every frame of the startup loop, so True means it was never off while the
            // coroutine ran.
            Assert.Contains("runInBackground before startup: False", output);
            Assert.Contains("runInBackground during startup: True", output);
            Assert.Contains("runInBackground after startup: False", output);
        }

        [Fact]
        public void BothModesOnUseCustomAndTurnLatestOff()
        {
            using (var game = new GameRoot())
            {
                var custom = game.Scene("custom.png", 60);
                game.Scene("new.png", 1);
                game.Settings(Latest + " = true", Custom + " = true", "Custom Scene Path = " + custom);
                Assert.Contains("Loading startup scene (Custom): " + custom, game.Run());
                // The file holds booleans in lower case, so this checks that the plugin itself
                // wrote Latest back as off.
                Assert.Contains(Latest + " = false", File.ReadAllText(game.ConfigFile));
            }
        }

        [Fact]
        public void SettingsWindowKeepsTheModesExclusive()
        {
            using (var game = new GameRoot())
            {
                var output = game.Run("--settings", Custom + "=true");
                // The window prints BoxedValue through ToString, hence True and False capitalised
                // here, unlike the lower-case file.
                Assert.Contains(Custom + " = True", output);
                Assert.Contains(Latest + " = False", output);
                // This second run starts from the file the first left behind, with Custom on, so
                // turning Latest on must switch Custom off in the file.
                game.Run("--settings", Latest + "=true");
                var file = File.ReadAllText(game.ConfigFile);
                Assert.Contains(Latest + " = true", file);
                Assert.Contains(Custom + " = false", file);
            }
        }

        [Fact]
        public void TypedCustomPathIsStoredAndLoadedAtTheNextStart()
        {
            using (var game = new GameRoot())
            {
                var custom = game.Scene("custom.png", 60);
                game.Scene("new.png", 1);
                // The path goes through the custom drawer's text field as typed text, and the next
                // plain run must read it back from the file.
                Assert.Contains("Custom Scene Path = " + custom, game.Run("--settings", Custom + "=true", "Custom Scene Path=" + custom));
                Assert.Contains("Loading startup scene (Custom): " + custom, game.Run());
            }
        }
    }
}
