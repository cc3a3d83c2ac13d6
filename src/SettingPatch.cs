/*
 * Adds keyboard focus menus to UIWindowPause windows whose WindowId is 14 or 7, titled as the
 * pause menu for 7 and as settings otherwise. OnEnable pushes any active menu onto Plugin.Focus's
 * stack and then builds a menu from the window's three sliders, vibration toggle, quality and
 * offset adjusters, and buttons. OnDisable clears the current menu but leaves the stack as it is.
 * Each item reads its label from the live control when asked and reports through isAlive whether
 * the control is still usable. If no controls are found, the window's hierarchy is dumped to the
 * log instead.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace QuZhongJianAccessibility.Patches
{
    [HarmonyPatch(typeof(UIWindowPause))]
    public static class SettingPatch
    {
        /// <summary>
        /// One slider step is 5 points on the 0–100% label. CalibrationStep is multiplied by the
        /// direction and passed to AdjustDelay.
        /// </summary>
        private const float SliderStep = 0.05f;
        private const float CalibrationStep = 0.01f;

        /// <summary>
        /// Set by OnEnable and reset by OnDisable. OnDisable uses its null state to decide whether
        /// to push the current menu.
        /// </summary>
        private static UIWindowPause _instance;

        private static bool IsSettingOrPause(int windowId)
        {
            // Both postfixes ignore any other UIWindowPause id.
            return windowId == 14 || windowId == 7;
        }

        [HarmonyPatch("OnEnable")]
        [HarmonyPostfix]
        public static void OnEnablePostfix(UIWindowPause __instance)
        {
            if (!IsSettingOrPause(__instance.WindowId)) return;

            _instance = __instance;

            // If parent focus is active (coming from SAVE menu), save it to stack
            if (Plugin.Focus.IsActive)
            {
                Plugin.Focus.Push();
            }

            // SetupFocus replaces the current menu, so without the push above the previous menu
            // would be lost.
            SetupFocus(__instance);
        }

        [HarmonyPatch("OnDisable")]
        [HarmonyPostfix]
        public static void OnDisablePostfix(UIWindowPause __instance)
        {
            if (!IsSettingOrPause(__instance.WindowId)) return;

            // If no window is tracked but a menu is active, that menu is pushed before the Clear
            // below discards it.
            if (_instance == null && Plugin.Focus.IsActive)
            {
                Plugin.Focus.Push();
                DebugLogger.Log($"UIWindowPause opening (id={__instance.WindowId}), saved parent focus to stack");
            }

            _instance = null;
            Plugin.Focus.Clear();

            DebugLogger.Log($"UIWindowPause closed (id={__instance.WindowId}), focus cleared (stack preserved)");
        }

        private static void SetupFocus(UIWindowPause window)
        {
            var items = new List<FocusItem>();

            // Items are appended in the order below, and the list passed to Focus.Setup keeps that
            // order.
            AddSlider(items, window.musicSlider, "音乐");
            AddSlider(items, window.audioSlider, "音效");
            AddSlider(items, window.voSlider, "语音");

            if (window.shockToggle != null && window.shockToggle.gameObject.activeInHierarchy)
            {
                var toggle = window.shockToggle;
                // Activating the toggle and adjusting it in either direction both flip it.
                items.Add(new FocusItem(
                    getLabel: () => "振动 " + (toggle.isOn ? "开" : "关"),
                    onActivate: () => { toggle.isOn = !toggle.isOn; },
                    isAlive: () => toggle != null && toggle.gameObject.activeInHierarchy,
                    onAdjust: (int dir) => { toggle.isOn = !toggle.isOn; }
                ));
            }

            if (window.qualityTexts != null && window.qualityTexts.Length > 0)
            {
                var texts = window.qualityTexts;
                items.Add(new FocusItem(
                    getLabel: () =>
                    {
                        int q = PlayerprefsData.quality;
                        // Falls back to the number when the stored quality lies outside the texts
                        // array. A quality of 5 with three texts reads "画质 5".
                        string val = q >= 0 && q < texts.Length ? texts[q].text : q.ToString();
                        return "画质 " + val;
                    },
                    onActivate: () => { /* no direct activate */ },
                    isAlive: () => texts.Length > 0,
                    onAdjust: (int dir) =>
                    {
                        int cur = PlayerprefsData.quality;
                        // Clamps without wrapping. With three texts, adjusting right at 2 stays at
                        // 2, and SetQuality is not called.
                        int next = Mathf.Clamp(cur + dir, 0, texts.Length - 1);
                        if (next != cur) window.SetQuality(next);
                    }
                ));
            }

            if (window.calibrateVal != null)
            {
                // Each adjust passes the direction times 0.01 to AdjustDelay.
                items.Add(new FocusItem(
                    getLabel: () =>
                    {
                        // The offset is shown in whole milliseconds, so 0.03 reads as "偏移 30毫秒".
                        float ms = PlayerprefsData.MusicOffset * 1000f;
                        return $"偏移 {ms:F0}毫秒";
                    },
                    onActivate: () => { /* no direct activate */ },
                    isAlive: () => window != null && window.calibrateVal != null,
                    onAdjust: (int dir) => { window.AdjustDelay(dir * CalibrationStep); }
                ));
            }

            AddButton(items, window.returnSetting, "关闭");
            AddButton(items, window.resumeButton, "继续游戏");
            AddButton(items, window.restartButton, "再次挑战");
            AddButton(items, window.quitButton, "返回菜单");
            AddButton(items, window.calibrationDelayButton, "偏移校准");

            // Wrapper buttons are looked up by child name, so they appear only if those objects
            // exist and are active.
            AddWrapperButton(items, window.transform, "BtnWrapper");
            AddWrapperButton(items, window.transform, "BtnWrapper (1)");

            // When nothing is found, the hierarchy is logged and a spoken notice is given.
            // Focus.Setup is not called in this case.
            if (items.Count == 0)
            {
                DebugLogger.LogAlways("WARNING: No setting controls found!");
                DumpHierarchy(window.transform, 0);
                TolkBridge.Speak("设置窗口已打开，但未找到控件");
            }
            else
            {
                string title = window.WindowId == 7 ? "暂停" : "设置";
                Plugin.Focus.Setup(title, items);
                Plugin.Focus.AnnounceMenu();
            }
        }

        private static void AddSlider(List<FocusItem> items, Slider slider, string label)
        {
            // Sliders that are hidden when the menu is built are left out. isAlive repeats the
            // same check later.
            if (slider == null || !slider.gameObject.activeInHierarchy) return;
            items.Add(new FocusItem(
                getLabel: () => $"{label} {Mathf.RoundToInt(slider.value * 100f)}%",
                onActivate: () => { /* sliders don't have direct activate */ },
                isAlive: () => slider != null && slider.gameObject.activeInHierarchy,
                onAdjust: (int dir) =>
                {
                    // Each step adds or subtracts 0.05 and clamps to the slider's own range. For
                    // example, 0.98 plus 0.05 gives 1 when the maximum is 1.
                    slider.value = Mathf.Clamp(
                        slider.value + dir * SliderStep,
                        slider.minValue, slider.maxValue);
                }
            ));
            DebugLogger.Log($"Setting item: Slider '{label}' value={slider.value}");
        }

        private static void AddButton(List<FocusItem> items, Button button, string label)
        {
            // Null buttons are skipped. Inactive or non-interactable buttons are still added, but
            // they report as not alive.
            if (button == null) return;
            var fg = button.targetGraphic ?? button.GetComponent<Graphic>();
            items.Add(new FocusItem(
                getLabel: () => label,
                onActivate: () =>
                {
                    // Clicks only when the button is active and interactable, the same test that
                    // isAlive uses.
                    if (button != null && button.gameObject.activeInHierarchy && button.interactable)
                        button.onClick.Invoke();
                },
                isAlive: () => button != null && button.gameObject.activeInHierarchy && button.interactable,
                fallbackGraphic: fg
            ));
            DebugLogger.Log($"Setting item: Button '{label}'");
        }

        private static void AddWrapperButton(List<FocusItem> items, Transform root, string name)
        {
            // Find with a plain name searches only the direct children of the window root.
            Transform wrapper = root.Find(name);
            if (wrapper == null || !wrapper.gameObject.activeInHierarchy) return;

            Transform btnChild = wrapper.Find("btn");
            Button btn = btnChild != null ? btnChild.GetComponent<Button>() : null;
            if (btn == null) return;

            // The label defaults to the object name and is replaced by the child Text's text when
            // that text is non-empty.
            string label = name;
            Transform textChild = wrapper.Find("Text");
            if (textChild != null)
            {
                Text txt = textChild.GetComponent<Text>();
                if (txt != null && !string.IsNullOrEmpty(txt.text))
                    label = txt.text;
            }

            AddButton(items, btn, label);
        }

        private static void DumpHierarchy(Transform t, int depth)
        {
            // Indents two spaces per level. '+' marks an object whose activeSelf is true, and '-'
            // one that is inactive.
            string indent = new string(' ', depth * 2);
            string active = t.gameObject.activeSelf ? "+" : "-";
            string info = "";

            Text txt = t.GetComponent<Text>();
            if (txt != null) info += $" [Text=\"{txt.text}\"]";

            TMPro.TMP_Text tmp = t.GetComponent<TMPro.TMP_Text>();
            if (tmp != null) info += $" [TMP=\"{tmp.text}\"]";

            Button btn = t.GetComponent<Button>();
            if (btn != null) info += " [Button]";

            Slider slider = t.GetComponent<Slider>();
            if (slider != null) info += $" [Slider val={slider.value} min={slider.minValue} max={slider.maxValue}]";

            Toggle toggle = t.GetComponent<Toggle>();
            if (toggle != null) info += $" [Toggle isOn={toggle.isOn}]";

            DebugLogger.LogAlways($"{indent}{active} {t.name}{info}");

            // Recursion stops after depth 6, so at most seven levels are logged, root included.
            if (depth < 6)
            {
                foreach (Transform child in t)
                    DumpHierarchy(child, depth + 1);
            }
        }
    }
}
