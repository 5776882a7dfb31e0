// The host's part, done here as BepInEx, Unity and the Configuration Manager do it in the game:
// BepInEx creates the plugin, Unity calls its messages and runs its startup coroutine frame by frame,
// and the Configuration Manager draws its settings window.
// Usage: Example <game root> [--settings [Key=Value ...] [--browse]]
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using StudioLoadUnfreeze;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Paths.GameRootPath = args[0];
        Application.runInBackground = false;
        Studio.Studio.Instance = null;
        var plugin = new KoikatuAutoLoaderPlugin();
        Console.WriteLine("runInBackground before startup: " + Application.runInBackground);
        Send(plugin, "Awake");
        if (args.Length > 1 && args[1] == "--settings") DrawSettings(plugin, args.Skip(2).ToList());
        else RunStartup(plugin);
        return 0;
    }

    private static object Send(KoikatuAutoLoaderPlugin plugin, string message)
    {
        return typeof(KoikatuAutoLoaderPlugin).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(plugin, null);
    }

    /// <summary>
    /// Start runs to its first yield at once, then each frame calls Update and resumes the coroutine;
    /// Studio becomes ready a few frames in. runInBackground is checked between frames.
    /// </summary>
    private static void RunStartup(KoikatuAutoLoaderPlugin plugin)
    {
        var coroutine = new Stack<IEnumerator>();
        coroutine.Push((IEnumerator)Send(plugin, "Start"));
        var backgroundThroughout = Application.runInBackground;
        var running = Resume(coroutine);
        for (var frame = 1; running; frame++)
        {
            backgroundThroughout &= Application.runInBackground;
            if (frame == 3) Studio.Studio.Instance = new Studio.Studio();
            if (frame == 5) Studio.Studio.Instance.rootButtonCtrl = new object();
            Send(plugin, "Update");
            running = Resume(coroutine);
        }
        Console.WriteLine("runInBackground during startup: " + backgroundThroughout);
        Console.WriteLine("runInBackground after startup: " + Application.runInBackground);
        Send(plugin, "OnDestroy");
    }

    /// <summary>
    /// Runs the coroutine to its next "yield return null"; a yielded IEnumerator runs to its end
    /// before the one that yielded it goes on. False once the coroutine has ended.
    /// </summary>
    private static bool Resume(Stack<IEnumerator> coroutine)
    {
        while (coroutine.Count > 0)
        {
            var current = coroutine.Peek();
            if (!current.MoveNext()) coroutine.Pop();
            else if (current.Current is IEnumerator nested) coroutine.Push(nested);
            else return true;
        }
        return false;
    }

    /// <summary>
    /// Draws the window once, entries by their tags' Order, highest first: a Key=Value argument is
    /// typed into a custom drawer's text field or set on a plain entry; --browse clicks Browse....
    /// </summary>
    private static void DrawSettings(KoikatuAutoLoaderPlugin plugin, List<string> args)
    {
        var browse = args.Remove("--browse");
        var values = args.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        var entries = plugin.Config.Select(pair => pair.Value).OrderByDescending(e => (int?)Tag(e, "Order") ?? 0).ToList();
        foreach (var entry in entries)
        {
            values.TryGetValue(entry.Definition.Key, out var value);
            if (Tag(entry, "CustomDrawer") is Action<ConfigEntryBase> drawer)
            {
                GUILayout.TypedText = value;
                GUILayout.ClickedButton = browse ? "Browse..." : null;
                drawer(entry);
                GUILayout.TypedText = GUILayout.ClickedButton = null;
            }
            else if (value != null)
                entry.BoxedValue = TypeDescriptor.GetConverter(entry.SettingType).ConvertFromInvariantString(value);
        }
        foreach (var entry in entries) Console.WriteLine(entry.Definition.Key + " = " + entry.BoxedValue);
    }

    /// <summary>A field of the entry's ConfigurationManagerAttributes tag, read by name.</summary>
    private static object Tag(ConfigEntryBase entry, string field)
    {
        var tag = entry.Description.Tags.FirstOrDefault(t => t.GetType().Name == "ConfigurationManagerAttributes");
        return tag?.GetType().GetField(field)?.GetValue(tag);
    }
}
