/*
 * Logs, on every scene load, each non-empty uGUI Text and TextMeshPro text in the scene, with a
 * short hierarchy path and its active state, then starts subtitle watching. Init subscribes the
 * handler to SceneManager.sceneLoaded and Cleanup removes the same handler, so the two calls must
 * be paired.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace QuZhongJianAccessibility.Patches
{
    public static class SceneMonitor
    {
        public static void Init()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public static void Cleanup()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            DebugLogger.LogAlways($"=== Scene Loaded: '{scene.name}' (mode={mode}) ===");
            var roots = scene.GetRootGameObjects();
            foreach (var root in roots)
            {
                // The true argument includes inactive objects, so hidden text is logged as well,
                // with active=False.
                var texts = root.GetComponentsInChildren<Text>(true);
                foreach (var t in texts)
                {
                    if (t != null && !string.IsNullOrEmpty(t.text))
                    {
                        string path = GetHierarchyPath(t.transform);
                        DebugLogger.LogAlways($"  Text '{path}': \"{t.text}\" active={t.gameObject.activeInHierarchy}");
                    }
                }

                var tmpTexts = root.GetComponentsInChildren<TMP_Text>(true);
                foreach (var t in tmpTexts)
                {
                    if (t != null && !string.IsNullOrEmpty(t.text))
                    {
                        string path = GetHierarchyPath(t.transform);
                        DebugLogger.LogAlways($"  TMP '{path}': \"{t.text}\" active={t.gameObject.activeInHierarchy}");
                    }
                }
            }
            DebugLogger.LogAlways($"=== End Scene '{scene.name}' ===");

            // Watching is started again after the dump on each load, but only when the watcher
            // exists.
            if (Plugin.SubtitleWatcher != null)
            {
                Plugin.SubtitleWatcher.StartWatching();
            }
        }

        private static string GetHierarchyPath(Transform t)
        {
            // The path keeps at most three ancestors. For Canvas/Panel/List/Item/Label, the result
            // is Panel/List/Item/Label.
            string path = t.name;
            var parent = t.parent;
            int depth = 0;
            while (parent != null && depth < 3)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
                depth++;
            }
            return path;
        }
    }
}
