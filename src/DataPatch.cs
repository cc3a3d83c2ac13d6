/*
 * Makes the data window usable by keyboard and speech through postfixes on its lifecycle methods.
 * Awake caches the window and its private entry list. Start waits 0.6 s and then builds a focus
 * list of entries, where locked entries answer with a spoken notice. ShowDetailDirectly saves the
 * list focus and, after 0.1 s, builds a detail menu of four content tabs, a play/stop item and a
 * back item. Left/right on the tabs and the play item switches entries through SwitchEntry, and
 * ShowDetail then speaks the new entry. CloseDetail clicks the window's close-detail button and
 * returns to the list, and OnDestroy drops all cached state.
 */
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace QuZhongJianAccessibility.Patches
{
    [HarmonyPatch(typeof(UIWindowData))]
    public static class DataPatch
    {
        /// <summary>
        /// Set in Awake; every other postfix compares against it and ignores any other UIWindowData
        /// instance.
        /// </summary>
        private static UIWindowData _instance;
        private static UIWindowDataItem[] _listItems;
        /// <summary>
        /// True from ShowDetailDirectly until CloseDetail or OnDestroy; it gates ShowDetail
        /// announcements and stops the delayed list setup from replacing an open detail menu.
        /// </summary>
        private static bool _inDetail;

        [HarmonyPatch("Awake")]
        [HarmonyPostfix]
        public static void AwakePostfix(UIWindowData __instance)
        {
            _instance = __instance;
            _inDetail = false;
            // Private field read through Traverse; null when absent, which later makes
            // SetupListFocus do nothing.
            _listItems = Traverse.Create(__instance).Field("List").GetValue<UIWindowDataItem[]>();
            if (_listItems == null || _listItems.Length == 0)
            {
                DebugLogger.Log("DataPatch: no list items found");
            }
            else
            {
                DebugLogger.Log($"DataPatch: Awake, {_listItems.Length} items cached");
            }
        }

        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        public static void StartPostfix(UIWindowData __instance)
        {
            if (_instance != __instance) return;
            // The coroutine runs on the window itself, so it stops if the window is destroyed
            // during the wait.
            __instance.StartCoroutine(SetupListFocusDelayed(__instance));
        }

        private static IEnumerator SetupListFocusDelayed(UIWindowData instance)
        {
            // After the wait, the list is built only if this window is still current and no detail
            // view was opened meanwhile.
            yield return new WaitForSeconds(0.6f);
            if (_instance == instance && !_inDetail)
                SetupListFocus();
        }

        private static void SetupListFocus()
        {
            if (_instance == null || _listItems == null) return;

            var items = new List<FocusItem>();
            // Entries at indices up to UnLockMaxIndex inclusive are unlocked; a value of 2 unlocks
            // the first three.
            int unlockMaxIndex = Traverse.Create(_instance).Field("UnLockMaxIndex").GetValue<int>();

            for (int i = 0; i < _listItems.Length; i++)
            {
                var dataItem = _listItems[i];
                // Copied per iteration so each closure keeps its own index.
                int index = i;
                // Evaluated once when the list is built, so a later unlock is not reflected until
                // the list is rebuilt.
                bool unlocked = index <= unlockMaxIndex;

                Graphic graphic = (dataItem != null && dataItem.button != null)
                    ? (dataItem.button.targetGraphic ?? dataItem.button.GetComponent<Graphic>())
                    : null;

                items.Add(new FocusItem(
                    () =>
                    {
                        if (dataItem == null || dataItem.text == null) return "";
                        string name = dataItem.text.text;
                        // Entries are spoken numbered from 1, as in "1. name".
                        return $"{index + 1}. {name}";
                    },
                    () =>
                    {
                        if (!unlocked)
                        {
                            TolkBridge.Speak("尚未解锁");
                            return;
                        }
                        if (dataItem != null && dataItem.button != null)
                            dataItem.button.onClick.Invoke();
                    },
                    () => dataItem != null,
                    null,
                    graphic
                ));
            }

            // The back action clicks the window's Close button.
            Plugin.Focus.Setup("资料", items, () =>
            {
                if (_instance != null && _instance.Close != null)
                    _instance.Close.onClick.Invoke();
            });

            Plugin.Focus.AnnounceMenu();
        }

        [HarmonyPatch("ShowDetailDirectly")]
        [HarmonyPostfix]
        public static void ShowDetailDirectlyPostfix(UIWindowData __instance, int Index)
        {
            if (_instance != __instance) return;
            _inDetail = true;
            // Saves the list focus so CloseDetail's Pop returns to it.
            Plugin.Focus.Push();
            __instance.StartCoroutine(SetupDetailFocusDelayed(__instance));
        }

        private static IEnumerator SetupDetailFocusDelayed(UIWindowData instance)
        {
            yield return new WaitForSeconds(0.1f);
            if (_instance == instance)
                SetupDetailFocus();
        }

        private static void SetupDetailFocus()
        {
            if (_instance == null) return;

            var traverse = Traverse.Create(_instance);

            // Without a current message no detail menu is built and nothing is spoken.
            var msg = traverse.Field("curMessage").GetValue<UIMsg>();
            if (msg == null)
            {
                DebugLogger.Log("DataPatch: curMessage is null");
                return;
            }

            string name = (_instance.NameText != null) ? _instance.NameText.text : "";

            var items = new List<FocusItem>();

            // 4 tab items（曲/人/琴/编）
            AddTabItem(items, _instance.MusicToggle, _instance.MusicToggleText, "曲",
                () => TrimText(traverse.Field("curMessage").GetValue<UIMsg>()?.Description),
                delta => SwitchEntry(delta));

            // Each content getter re-reads curMessage when used instead of reusing msg, so the
            // text follows entries switched with left/right.
            AddTabItem(items, _instance.PeopleToggle, _instance.PeopleToggleText, "人",
                () => TrimText(traverse.Field("curMessage").GetValue<UIMsg>()?.People),
                delta => SwitchEntry(delta));

            AddTabItem(items, _instance.QinToggle, _instance.QinToggleText, "琴",
                () => TrimText(traverse.Field("curMessage").GetValue<UIMsg>()?.Qin),
                delta => SwitchEntry(delta));

            AddTabItem(items, _instance.BianToggle, _instance.BianToggleText, "编",
                () => TrimText(traverse.Field("curMessage").GetValue<UIMsg>()?.Bian),
                delta => SwitchEntry(delta));

            // 播放原曲按钮
            Graphic playBtnGraphic = (_instance.PlayMusicBG != null)
                ? (_instance.PlayMusicBG.targetGraphic ?? _instance.PlayMusicBG.GetComponent<Graphic>())
                : null;
            // The label is recomputed each time it is read; a visible StopMusic object means the
            // piece is playing, so the item offers to stop it.
            items.Add(new FocusItem(
                () => {
                    if (_instance == null) return "";
                    // 如果原曲正在播放（StopMusic 可见），显示停止
                    // 否则显示播放
                    return (_instance.StopMusic != null && _instance.StopMusic.activeSelf)
                        ? "停止原曲" : "播放原曲";
                },
                () => {
                    if (_instance != null && _instance.PlayMusicBG != null)
                        _instance.PlayMusicBG.onClick.Invoke();
                },
                null,
                delta => SwitchEntry(delta),
                playBtnGraphic
            ));

            // 返回列表
            items.Add(new FocusItem(
                () => "返回列表",
                () => CloseDetail(),
                null,
                null,
                null
            ));

            // The menu title is the entry name at open time; switching entries does not change it.
            Plugin.Focus.Setup(name, items, () => CloseDetail());

            // Only the description is spoken on opening; the other tabs speak when activated.
            string desc = TrimText(msg.Description);
            TolkBridge.Speak(name + "，" + desc);
            DebugLogger.Log($"DataPatch: detail opened for '{name}'");
        }

        /// <summary>
        /// Adds nothing when the toggle is missing; the label uses the toggle's own text when
        /// non-empty, otherwise the fallback.
        /// </summary>
        private static void AddTabItem(List<FocusItem> items, Toggle toggle, Text toggleText,
            string fallbackLabel, System.Func<string> contentGetter, System.Action<int> onAdjust = null)
        {
            if (toggle == null) return;
            Graphic graphic = toggle.targetGraphic ?? toggle.GetComponent<Graphic>();
            items.Add(new FocusItem(
                () => (toggleText != null && !string.IsNullOrEmpty(toggleText.text)) ? toggleText.text : fallbackLabel,
                () =>
                {
                    if (toggle != null)
                    {
                        // The tab is switched on first, then its content is read and spoken if
                        // non-empty.
                        toggle.isOn = true;
                        string desc = contentGetter();
                        if (!string.IsNullOrEmpty(desc)) TolkBridge.Speak(desc);
                    }
                },
                null,
                onAdjust,
                graphic
            ));
        }

        /// <summary>
        /// Clicks the window's Left or Right arrow only when that arrow is active; otherwise
        /// announces the list edge, and a direction of 0 also announces the last entry.
        /// </summary>
        private static void SwitchEntry(int direction)
        {
            if (_instance == null) return;
            if (direction < 0 && _instance.Left != null && _instance.Left.gameObject.activeSelf)
            {
                _instance.Left.onClick.Invoke();
            }
            else if (direction > 0 && _instance.Right != null && _instance.Right.gameObject.activeSelf)
            {
                _instance.Right.onClick.Invoke();
            }
            else
            {
                TolkBridge.Speak(direction < 0 ? "已是第一首" : "已是最后一首");
            }
        }

        private static string TrimText(string str)
        {
            if (string.IsNullOrEmpty(str)) return "";
            // Drops the first and last character, so "xabcx" becomes "abc"; a one-character string
            // is kept whole.
            if (str.Length >= 2) str = str.Substring(1, str.Length - 2);
            return GameFinishPatch.StripRichText(str);
        }

        private static void CloseDetail()
        {
            // The window's own close-detail click runs first, then focus returns to the list saved
            // in ShowDetailDirectly and is announced.
            if (_instance != null && _instance.CloseDetail != null)
            {
                _instance.CloseDetail.onClick.Invoke();
            }
            _inDetail = false;
            Plugin.Focus.Pop();
            Plugin.Focus.AnnounceMenu();
        }

        [HarmonyPatch("ShowDetail")]
        [HarmonyPostfix]
        public static void ShowDetailPostfix(UIWindowData __instance, int Index)
        {
            // Speaks only while the detail view is open, which covers entries switched with the
            // Left and Right arrows.
            if (_instance != __instance || !_inDetail) return;

            var msg = Traverse.Create(__instance).Field("curMessage").GetValue<UIMsg>();
            if (msg != null)
            {
                string name = (__instance.NameText != null) ? __instance.NameText.text : "";
                string desc = TrimText(msg.Description);
                TolkBridge.Speak(name + "，" + desc);
                DebugLogger.Log($"DataPatch: switched to '{name}'");
            }
        }

        [HarmonyPatch("OnDestroy")]
        [HarmonyPostfix]
        public static void OnDestroyPostfix(UIWindowData __instance)
        {
            if (_instance != __instance) return;
            DebugLogger.Log("DataPatch: OnDestroy, cleaning up");
            _instance = null;
            _listItems = null;
            _inDetail = false;
            // Focus is cleared only when it is active, so a destroyed window leaves no stale menu
            // behind.
            if (Plugin.Focus.IsActive)
            {
                Plugin.Focus.Clear();
            }
        }
    }
}
