using System;
using System.IO;
using System.Linq;
using Xunit;

// The plugin and the stand-ins keep static state (game root, runInBackground, Studio, console).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StudioLoadUnfreeze.Tests
{
    /// <summary>A game root in a temporary folder, and runs of the example on it.</summary>
    public sealed class GameRoot : IDisposable
    {
        public readonly string Path = Directory.CreateTempSubdirectory().FullName;

        public string SceneRoot => System.IO.Path.Combine(Path, "UserData", "studio", "scene");

        public string ConfigFile => System.IO.Path.Combine(Path, "BepInEx", "config", "norvefen.kks.autoloader.cfg");

        /// <summary>A scene file of the given size, written the given minutes ago.</summary>
        public string Scene(string name, int minutesAgo, int size = 8)
        {
            var path = System.IO.Path.Combine(SceneRoot, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
            File.SetLastWriteTimeUtc(path, new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc).AddMinutes(-minutesAgo));
            return path;
        }

        public void Settings(params string[] lines)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ConfigFile));
            File.WriteAllLines(ConfigFile, new[] { "[Startup Scene]" }.Concat(lines));
        }

        /// <summary>Runs the example on this game root and returns what it printed.</summary>
        public string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Assert.Equal(0, Program.Main(new[] { Path }.Concat(args).ToArray())); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        public void Dispose() => Directory.Delete(Path, true);
    }
}
