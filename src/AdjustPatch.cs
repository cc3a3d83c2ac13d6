/*
 * Gives the music calibration window keyboard and speech access through Harmony postfixes on its
 * show and hide methods. The stored window reference marks calibration as active. While it is set,
 * HandleInput, called from outside, records Space taps as signed distances from the nearest beat
 * and, after four taps, writes their average into the window's Offset. SetupFocus builds a focus
 * list for nudging the offset, toggling the move bar, resetting and returning. It then speaks a
 * summary that includes the window's own descriptive labels. OnHide logs the saved offset, clears
 * the tap state and hands focus back to the previous menu.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace QuZhongJianAccessibility.Patches
{
    [HarmonyPatch(typeof(UIWindowAdjustMusic))]
    public static class AdjustPatch
    {
        /// <summary>
        /// Non-null only between OnShow and OnHide; IsActive and HandleInput both depend on it.
        /// </summary>
        private static UIWindowAdjustMusic _instance;
        /// <summary>
        /// Tap offsets in seconds, negative for early and positive for late, cleared on show, hide,
        /// reset and after every completed calibration.
        /// </summary>
        private static readonly List<float> _tapSamples = new List<float>();
        private const int RequiredSamples = 4;

        public static bool IsActive => _instance != null;

        [HarmonyPatch("OnShow")]
        [HarmonyPostfix]
        public static void OnShowPostfix(UIWindowAdjustMusic __instance)
        {
            _instance = __instance;
            // Clearing here keeps taps from an earlier visit from counting toward the next
            // average.
            _tapSamples.Clear();
            // The current focus context is saved only when one exists, so it can be restored when
            // the window hides.
            if (Plugin.Focus.IsActive)
            {
                Plugin.Focus.Push();
            }
            SetupFocus(__instance);
            DebugLogger.Log("AdjustPatch: calibration screen opened");
        }

        [HarmonyPatch("OnHide")]
        [HarmonyPostfix]
        public static void OnHidePostfix(UIWindowAdjustMusic __instance)
        {
            // MusicOffset is held in seconds; it is converted to milliseconds only for the log
            // line.
            float ms = PlayerprefsData.MusicOffset * 1000f;
            DebugLogger.Log($"AdjustPatch: calibration closed, saved offset={ms:F0}ms");
            _instance = null;
            _tapSamples.Clear();
            // Restores the focus context saved in OnShow and announces it so the user knows where
            // focus landed.
            Plugin.Focus.Pop();
            Plugin.Focus.AnnounceMenu();
        }

        public static void HandleInput()
        {
            if (_instance == null) return;

            // Space: calibration tap
            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Example: bpm 120 gives a 0.5 s beat; a tap at timer 10.45 has phase 0.45, which
                // exceeds 0.25, so diff becomes -0.05 (50 ms early); a tap at 10.10 gives +0.10
                // (100 ms late).
                float beatInterval = 60f / _instance.bpm;
                float timer = _instance.TimerValue;
                float phase = timer % beatInterval;
                float diff = phase;
                // Folds the phase into the range (-half beat, +half beat] so each tap is measured
                // against the closest beat, not always the previous one.
                if (diff > beatInterval / 2f) diff -= beatInterval;
                _tapSamples.Add(diff);

                DebugLogger.Log($"AdjustPatch: tap #{_tapSamples.Count}, timer={timer:F3}, phase={phase:F3}, diff={diff * 1000:F1}ms");

                if (_tapSamples.Count < RequiredSamples)
                {
                    TolkBridge.Speak($"第{_tapSamples.Count}拍");
                }
                else
                {
                    float avg = 0f;
                    foreach (float s in _tapSamples) avg += s;
                    avg /= _tapSamples.Count;
                    // Offset is stored relative to InitBarPos, which the offset label subtracts
                    // back out; samples 0.02, 0.04, -0.01, 0.03 average 0.02, so Offset becomes
                    // InitBarPos + 0.02 and "20毫秒" is spoken.
                    _instance.Offset = _instance.InitBarPos + avg;
                    // A fifth tap therefore starts a fresh set of four instead of extending this
                    // one.
                    _tapSamples.Clear();
                    float ms = avg * 1000f;
                    TolkBridge.Speak($"校准完成，偏移 {ms:F0}毫秒");
                    DebugLogger.Log($"AdjustPatch: calibration done, avg={ms:F1}ms, applied offset={_instance.Offset:F3}");
                }
                return;
            }
        }

        private static void SetupFocus(UIWindowAdjustMusic window)
        {
            var items = new List<FocusItem>();

            // 1. Offset display（可调节：左右键微调偏移值）
            items.Add(new FocusItem(
                () =>
                {
                    // Shown relative to InitBarPos, so 0 ms means no adjustment from the window's
                    // starting bar position.
                    float ms = (window.Offset - window.InitBarPos) * 1000f;
                    return $"偏移 {ms:F0}毫秒";
                },
                () => { },
                () => window != null,
                (int dir) =>
                {
                    // Each left or right press moves the offset by one MoveSpeed step in the sign
                    // of dir, with a UI sound as feedback.
                    window.Offset += dir * window.MoveSpeed;
                    EventPool.Handle(EventID.PlaySound, "Play_snd_UI_Hall_play", window.gameObject);
                }
            ));

            // 2. ShowToggle - move bar visibility
            if (window.ShowToggle != null)
            {
                var tog = window.ShowToggle;
                // Falls back to a Graphic on the toggle itself when no target graphic is assigned.
                Graphic graphic = tog.targetGraphic ?? tog.GetComponent<Graphic>();
                // Both activation and left/right adjustment flip the toggle, so any of those keys
                // switches the bar on or off.
                items.Add(new FocusItem(
                    () => "显示移动条 " + (tog.isOn ? "开" : "关"),
                    () => { tog.isOn = !tog.isOn; },
                    () => tog != null && tog.gameObject.activeInHierarchy,
                    (int dir) => { tog.isOn = !tog.isOn; },
                    graphic
                ));
            }

            // 3. Reset calibration
            items.Add(new FocusItem(
                () => _tapSamples.Count > 0
                    ? $"重置校准（已收集{_tapSamples.Count}拍）"
                    : "重置校准",
                () =>
                {
                    _tapSamples.Clear();
                    // Returns the offset to the window's starting bar position, which the label
                    // reads as 0 ms.
                    window.Offset = window.InitBarPos;
                    TolkBridge.Speak("已重置，偏移 0毫秒");
                },
                () => window != null
            ));

            // 4. Return button
            if (window.ReturnBtn != null)
            {
                Graphic btnGraphic = window.ReturnBtn.targetGraphic ?? window.ReturnBtn.GetComponent<Graphic>();
                items.Add(new FocusItem(
                    () => "返回",
                    () => {
                        if (window != null && window.ReturnBtn != null) window.ReturnBtn.onClick.Invoke();
                    },
                    () => window != null && window.ReturnBtn != null,
                    null,
                    btnGraphic
                ));
            }

            // The callback clicks the same return button as the Return item.
            Plugin.Focus.Setup("校准", items, () =>
            {
                if (window != null && window.ReturnBtn != null)
                    window.ReturnBtn.onClick.Invoke();
            });

            // Announce current offset, description + instructions
            string descText = CollectDescriptionText(window);
            float currentMs = (window.Offset - window.InitBarPos) * 1000f;
            var sb = new System.Text.StringBuilder();
            sb.Append($"校准，当前偏移 {currentMs:F0}毫秒");
            if (!string.IsNullOrEmpty(descText))
            {
                sb.Append("，" + descText);
            }
            // The option count is between two and four, because the toggle and Return items are
            // added only when those controls exist.
            sb.Append($"，空格键跟节拍打击校准，连续{RequiredSamples}拍后自动计算，{items.Count}个选项");
            string announce = sb.ToString();
            TolkBridge.Speak(announce);
            DebugLogger.Log("AdjustPatch: " + announce);
        }

        // Collect readable text from the window that isn't the offset display
        private static string CollectDescriptionText(UIWindowAdjustMusic window)
        {
            // Passing true also collects text on inactive children.
            Text[] texts = window.GetComponentsInChildren<Text>(true);
            List<string> parts = new List<string>();
            foreach (var t in texts)
            {
                // Skip the offset ms display
                if (t == window.ShowText) continue;
                // Only include text with meaningful content (longer than a number/symbol)
                if (string.IsNullOrEmpty(t.text) || t.text.Trim().Length < 2) continue;
                // Skip pure numbers / pure ms
                string trimmed = t.text.Trim();
                // Skips labels that are plain numbers such as "12.5".
                if (float.TryParse(trimmed, out _)) continue;
                if (trimmed.EndsWith("毫秒")) continue;
                // Repeated labels are spoken once, in order of first appearance.
                if (!parts.Contains(trimmed))
                {
                    parts.Add(trimmed);
                    DebugLogger.Log($"AdjustPatch: found text '{trimmed}'");
                }
            }
            // Returns null rather than an empty string when nothing qualifies; the caller handles
            // both.
            return parts.Count > 0 ? string.Join("，", parts.ToArray()) : null;
        }
    }
}
