using BepInEx;
using HarmonyLib;
using QuZhongJianAccessibility.Patches;

namespace QuZhongJianAccessibility
{
    /// <summary>
    /// The plug-in's start: BepInEx creates it on its manager object. Awake patches the game,
    /// Update drives the keyboard focus and calibration keys, OnDestroy saves and unloads.
    /// </summary>
    [BepInPlugin(Id, "QuZhongJian Accessibility", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Id = "quzhongjian.accessibility";

        public static FocusManager Focus;
        public static SubtitleWatcher SubtitleWatcher;

        private void Awake()
        {
            DebugLogger.Init(Logger);
            PlayerPrefsPatch.Init();
            TolkBridge.Load();
            Focus = new FocusManager();
            SubtitleWatcher = gameObject.AddComponent<SubtitleWatcher>();
            new Harmony(Id).PatchAll();
            SceneMonitor.Init();
            DebugLogger.LogAlways("Plugin loaded");
        }

        private void Update()
        {
            Focus.HandleInput();
            AdjustPatch.HandleInput();
        }

        private void OnDestroy()
        {
            SceneMonitor.Cleanup();
            PlayerPrefsPatch.Flush();
            TolkBridge.Unload();
        }
    }
}
