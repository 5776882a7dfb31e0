/*
 * Runs as a Studio plugin that loads a startup scene once Studio is ready. Awake forces the
 * application to keep running in the background, binds four settings, makes the two mode switches
 * mutually exclusive and subscribes to their changes. The Start coroutine waits for Studio, asks
 * StartupSceneResolver for a path and loads that scene. Its finally block restores the saved
 * background setting, and Update keeps forcing the setting on until that happens.
 */
using System;
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using Studio;
using UnityEngine;

namespace StudioLoadUnfreeze
{
    [BepInPlugin("norvefen.kks.autoloader", PluginName, Version)]
    [BepInProcess("CharaStudio")]
    [BepInDependency(GraphicsSettingsGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class KoikatuAutoLoaderPlugin : BaseUnityPlugin
    {
        public const string PluginName = "AutoLoader";
        public const string Version = "2.0.0";
        internal const string GraphicsSettingsGuid = "keelhauled.graphicssettings";

        private ConfigEntry<bool> _autoLoadLatest;
        private ConfigEntry<bool> _autoLoadCustom;
        private ConfigEntry<string> _customScenePath;
        private ConfigEntry<bool> _includeAutosaves;
        /// <summary>
        /// Re-entrancy guard, because each mode handler sets the other entry, which raises that
        /// entry's own change event.
        /// </summary>
        private bool _syncingModes;
        /// <summary>
        /// Set once by ReleaseWakeLock; Update and OnDestroy stop touching the background setting
        /// after that.
        /// </summary>
        private bool _startupComplete;
        /// <summary>
        /// The application's background setting as it was before Awake, restored when startup ends.
        /// </summary>
        private bool _restoreRunInBackground;

        private void Awake()
        {
            // Saved before it is overwritten so the prior value can be restored later.
            _restoreRunInBackground = Application.runInBackground;
            Application.runInBackground = true;
            BindConfiguration();
            // Runs before the handlers are subscribed, so a stored state with both modes on is
            // corrected without triggering the sync logic.
            NormalizeStartupModes();
            _autoLoadLatest.SettingChanged += OnLatestModeChanged;
            _autoLoadCustom.SettingChanged += OnCustomModeChanged;
            Logger.LogInfo("Keeping Studio active in the background until startup scene loading finishes.");
        }

        private void BindConfiguration()
        {
            _autoLoadLatest = Config.Bind("Startup Scene", "Auto Load Latest Scene on Start", true,
                new ConfigDescription("Load the newest valid Studio scene when Studio starts.",
                    tags: new ConfigurationManagerAttributes { Order = 100 }));
            _autoLoadCustom = Config.Bind("Startup Scene", "Auto Load Custom Scene on Start", false,
                new ConfigDescription("Load the scene selected below. Enabling this disables latest-scene mode.",
                    tags: new ConfigurationManagerAttributes { Order = 90 }));
            _customScenePath = Config.Bind("Startup Scene", "Custom Scene Path", string.Empty,
                new ConfigDescription("Choose a Studio scene. If it is missing, the newest valid scene is loaded instead.",
                    tags: new ConfigurationManagerAttributes
                    {
                        Order = 80,
                        HideDefaultButton = true,
                        CustomDrawer = DrawCustomScenePath
                    }));
            _includeAutosaves = Config.Bind("Startup Scene", "Include Autosaves When Loading Latest", false,
                new ConfigDescription("Also consider the Studio scene _autosave folder when choosing the newest scene.",
                    tags: new ConfigurationManagerAttributes { Order = 70 }));
        }

        /// <summary>
        /// Unity runs this as a coroutine. The finally block runs when the iterator ends, whether
        /// it finishes normally, leaves early through yield break, or throws.
        /// </summary>
        private IEnumerator Start()
        {
            try
            {
                // Polls once per frame until the Studio instance and its root button control both
                // exist.
                while (!IsStudioReady()) { yield return null; }
                var sceneRoot = GetSceneRoot();
                var scene = StartupSceneResolver.Resolve(sceneRoot, _autoLoadLatest.Value,
                    _autoLoadCustom.Value, _customScenePath.Value, _includeAutosaves.Value);
                // A null path means neither mode produced a scene. The warning is logged only if a
                // mode was on, so the case where both modes are off stays silent.
                if (scene.Path == null)
                {
                    if (_autoLoadLatest.Value || _autoLoadCustom.Value)
                        Logger.LogWarning("No valid startup scene was found. Studio will remain empty.");
                    yield break;
                }
                if (scene.Source == StartupSceneSource.LatestFallback)
                    Logger.LogWarning("The custom startup scene is missing or invalid; loading the newest valid scene instead.");
                // Waits one extra frame after readiness before starting the load.
                yield return null;
                Logger.LogInfo("Loading startup scene (" + scene.Source + "): " + scene.Path);
                // Yielding the load coroutine suspends this one until the scene load completes.
                yield return Studio.Studio.Instance.LoadSceneCoroutine(scene.Path);
                // Waits four more frames before declaring startup finished and releasing the
                // background setting.
                for (var i = 0; i < 4; i++) { yield return null; }
                Logger.LogInfo("Startup scene pipeline finished.");
            }
            finally
            {
                ReleaseWakeLock();
            }
        }

        private void Update()
        {
            // Re-applies the forced background setting every frame, so anything that resets it
            // during startup is overridden on the next frame.
            if (!_startupComplete) Application.runInBackground = true;
        }

        private void NormalizeStartupModes()
        {
            // Custom wins when both are stored as on. For example, Latest true and Custom true
            // become Latest false.
            if (_autoLoadLatest.Value && _autoLoadCustom.Value) _autoLoadLatest.Value = false;
        }

        private void OnLatestModeChanged(object sender, EventArgs eventArgs)
        {
            if (_syncingModes) return;
            _syncingModes = true;
            try
            {
                // Turning Latest on clears Custom. Turning Latest off leaves Custom as it is.
                var values = StartupModePolicy.EnableLatest(_autoLoadLatest.Value, _autoLoadCustom.Value);
                _autoLoadCustom.Value = values.Custom;
            }
            finally { _syncingModes = false; }
        }

        private void OnCustomModeChanged(object sender, EventArgs eventArgs)
        {
            if (_syncingModes) return;
            _syncingModes = true;
            try
            {
                // Turning Custom on clears Latest. For example, EnableCustom(true, true) gives
                // Latest false.
                var values = StartupModePolicy.EnableCustom(_autoLoadCustom.Value, _autoLoadLatest.Value);
                _autoLoadLatest.Value = values.Latest;
            }
            finally { _syncingModes = false; }
        }

        /// <summary>
        /// Draws a text field and a Browse button on one row for the scene path setting.
        /// </summary>
        private void DrawCustomScenePath(ConfigEntryBase entry)
        {
            // The row is closed in finally so begin and end layout calls stay paired even if
            // drawing throws.
            GUILayout.BeginHorizontal();
            try
            {
                var value = entry.BoxedValue as string ?? string.Empty;
                var edited = GUILayout.TextField(value, GUILayout.ExpandWidth(true));
                // Writes back only on an actual edit, so redrawing does not reassign the value
                // every frame.
                if (!string.Equals(value, edited, StringComparison.Ordinal)) entry.BoxedValue = edited;
                if (GUILayout.Button("Browse...", GUILayout.Width(90f)))
                {
                    var selected = CrossGameNativeSceneFilePicker.SelectScene(GetSceneRoot());
                    if (!string.IsNullOrEmpty(selected))
                    {
                        entry.BoxedValue = selected;
                        // A picked file also switches to custom mode, and through
                        // OnCustomModeChanged that turns latest mode off.
                        _autoLoadCustom.Value = true;
                    }
                }
            }
            finally { GUILayout.EndHorizontal(); }
        }

        /// <summary>
        /// Converts the relative folder to the platform separator and combines it with the game
        /// root path.
        /// </summary>
        private static string GetSceneRoot()
        {
            var relative = GameSceneRootPolicy.RelativePath(GameVariant.KoikatsuSunshine)
                               .Replace('/', System.IO.Path.DirectorySeparatorChar);
            return System.IO.Path.Combine(Paths.GameRootPath, relative);
        }

        private static bool IsStudioReady()
        {
            return Studio.Studio.Instance != null && Studio.Studio.Instance.rootButtonCtrl != null;
        }

        private void ReleaseWakeLock()
        {
            // Makes the release idempotent, so later calls do nothing.
            if (_startupComplete) return;
            _startupComplete = true;
            Application.runInBackground = _restoreRunInBackground;
            Logger.LogInfo("Studio startup is complete; the prior background setting has been restored.");
        }

        private void OnDestroy()
        {
            if (!_startupComplete) Application.runInBackground = _restoreRunInBackground;
        }
    }
}
