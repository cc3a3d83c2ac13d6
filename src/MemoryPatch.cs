/*
 * Adds keyboard focus navigation to the UIWindowMemory window. Awake caches the window's two
 * private item arrays. OnEnable waits 0.6 s and then SetupFocus builds one focus item per entry of
 * whichever tab is on, plus a close item, and hands them to Plugin.Focus. Adjusting an entry
 * switches tabs and rebuilds the menu, and Escape closes a playing timeline before it closes the
 * window. The static fields track a single window, and the timeline and OnDisable postfixes ignore
 * any other instance.
 */
using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace QuZhongJianAccessibility.Patches
{
    [HarmonyPatch(typeof(UIWindowMemory))]
    public static class MemoryPatch
    {
        /// <summary>
        /// Every handler acts on this window. Postfixes for any other UIWindowMemory return early,
        /// and OnDisable sets it back to null.
        /// </summary>
        private static UIWindowMemory _instance;
        private static UIWindowMemoryItem[] _thinkList;
        private static UIWindowMemoryItem[] _mangaList;
        /// <summary>
        /// Set by the PlayTimeline postfix and cleared by CloseTimeline. While it is true, the
        /// delayed setup skips building focus and Escape tries to close the timeline first.
        /// </summary>
        private static bool _timelinePlaying;
        /// <summary>
        /// Lets OnDisable clear state only after OnEnable has run for the tracked window.
        /// </summary>
        private static bool _enabled;

        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        public static void AwakePostfix(UIWindowMemory __instance)
        {
            _instance = __instance;
            _timelinePlaying = false;
            _enabled = false;

            // The arrays are read by reflection, with the field names given as strings. If an
            // array comes back null, SetupFocus adds only the close item.
            var tr = Traverse.Create(__instance);
            _thinkList = tr.Field("ThinkList").GetValue<UIWindowMemoryItem[]>();
            _mangaList = tr.Field("MangaList").GetValue<UIWindowMemoryItem[]>();

            DebugLogger.Log($"MemoryPatch: Awake, Think={_thinkList?.Length ?? 0}, Manga={_mangaList?.Length ?? 0}");
        }

        [HarmonyPatch("OnEnable")]
        [HarmonyPostfix]
        public static void OnEnablePostfix(UIWindowMemory __instance)
        {
            _instance = __instance;
            _enabled = true;
            // The coroutine is started on the window itself, so it is tied to that window's
            // lifetime.
            __instance.StartCoroutine(SetupFocusDelayed(__instance));
        }

        private static IEnumerator SetupFocusDelayed(UIWindowMemory instance)
        {
            yield return new WaitForSeconds(0.6f);
            // After the delay, setup is skipped if another window has become the tracked one, if
            // OnDisable has cleared it, or if a timeline started in the meantime.
            if (_instance == instance && !_timelinePlaying)
                SetupFocus();
        }

        private static void SetupFocus()
        {
            if (_instance == null) return;

            // The manga tab is used when its toggle is on and the think tab otherwise. The visible
            // toggle label text becomes the tab label, with a fixed string if the label is
            // missing.
            bool isManga = _instance.ToggleManga.isOn;
            var list = isManga ? _mangaList : _thinkList;
            string tabLabel = isManga
                ? (_instance.ToggleMangaLabel != null ? _instance.ToggleMangaLabel.text : "漫画")
                : (_instance.ToggleThinkLabel != null ? _instance.ToggleThinkLabel.text : "思绪");

            var items = new System.Collections.Generic.List<FocusItem>();

            if (list != null)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    var memItem = list[i];
                    // Copies the loop counter so each closure keeps its own position. A captured i
                    // would read list.Length in every label once the loop has ended.
                    int index = i;
                    var btn = memItem != null ? memItem.GetComponentInChildren<UnityEngine.UI.Button>() : null;
                    var fg = btn != null ? (btn.targetGraphic ?? btn.GetComponent<UnityEngine.UI.Graphic>()) : null;
                    // Adjusting any entry left or right goes to SwitchTab. fallbackGraphic is the
                    // button's target graphic, or failing that a Graphic on the button.
                    items.Add(new FocusItem(
                        getLabel: () =>
                        {
                            if (memItem == null || memItem.text == null) return "";
                            // Labels are 1-based: the entry at index 0 with text "A" reads "1. A".
                            // A visible Lock1 appends the locked suffix.
                            string t = $"{index + 1}. {memItem.text.text}";
                            if (memItem.Lock1 != null && memItem.Lock1.gameObject.activeSelf)
                                t += "，未解锁";
                            return t;
                        },
                        onActivate: () =>
                        {
                            if (memItem == null) return;
                            // A locked entry only speaks a notice, and its button is not clicked.
                            if (memItem.Lock1 != null && memItem.Lock1.gameObject.activeSelf)
                            {
                                TolkBridge.Speak("未解锁");
                            }
                            else if (btn != null)
                            {
                                btn.onClick.Invoke();
                            }
                        },
                        isAlive: () => memItem != null,
                        onAdjust: SwitchTab,
                        fallbackGraphic: fg
                    ));
                }
            }

            // The close item is always appended last, so the menu has at least one item even when
            // the list is null.
            items.Add(new FocusItem(
                getLabel: () => "关闭",
                onActivate: () =>
                {
                    if (_instance != null && _instance.Close != null)
                        _instance.Close.onClick.Invoke();
                }
            ));

            // OnEscape is registered as this menu's Escape handler.
            Plugin.Focus.Setup(tabLabel, items, OnEscape);
            Plugin.Focus.AnnounceMenu();
        }

        private static void SwitchTab(int direction)
        {
            if (_instance == null) return;
            bool isManga = _instance.ToggleManga.isOn;
            // Moves between the two tabs without wrapping. A negative direction goes from manga to
            // think, a positive one from think to manga, and any other case does nothing. Focus is
            // rebuilt because the shown list changes.
            if (direction < 0 && isManga)
            {
                _instance.ToggleThink.isOn = true;
                SetupFocus();
            }
            else if (direction > 0 && !isManga)
            {
                _instance.ToggleManga.isOn = true;
                SetupFocus();
            }
        }

        private static void OnEscape()
        {
            if (_instance == null) return;

            // Escape closes only the timeline when one is playing and the memory object is shown.
            // Otherwise, including when the flag is set but that object is hidden, it clicks
            // Close.
            if (_timelinePlaying)
            {
                if (_instance.memory != null && _instance.memory.activeSelf)
                {
                    _instance.CloseTimeline();
                    return;
                }
            }

            if (_instance.Close != null)
                _instance.Close.onClick.Invoke();
        }

        [HarmonyPatch("PlayTimeline")]
        [HarmonyPostfix]
        public static void PlayTimelinePostfix(UIWindowMemory __instance)
        {
            if (_instance != __instance) return;
            _timelinePlaying = true;
            TolkBridge.Speak("播放中");
            DebugLogger.Log("MemoryPatch: Timeline started");
        }

        [HarmonyPatch("CloseTimeline")]
        [HarmonyPostfix]
        public static void CloseTimelinePostfix(UIWindowMemory __instance)
        {
            if (_instance != __instance) return;
            _timelinePlaying = false;
            DebugLogger.Log("MemoryPatch: Timeline closed, restoring focus");
            // Focus is rebuilt at once here, with none of the delay used after OnEnable.
            SetupFocus();
        }

        [HarmonyPatch("OnDisable")]
        [HarmonyPostfix]
        public static void OnDisablePostfix(UIWindowMemory __instance)
        {
            // Makes a second OnDisable, or one that follows Awake without an OnEnable, do nothing.
            if (!_enabled || _instance != __instance) return;
            DebugLogger.Log("MemoryPatch: OnDisable");
            _instance = null;
            _enabled = false;
        }
    }
}
