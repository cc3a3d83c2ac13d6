/*
 * When the game-finish window is shown, this speaks a one-line result summary and then gives the
 * window's buttons to the focus system. The summary joins, with full-width commas, the level name
 * without rich-text tags, the rating from GameFight.Single and up to five stat lines. Stats with
 * an empty value are left out. Focus is set under the topic "结算" with no Push beforehand, so it
 * replaces whatever context was active.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace QuZhongJianAccessibility.Patches
{
    /// <summary>
    /// Patch UIWindowGameFinish.OnShow to announce song result,
    /// then populate the focus system with navigation buttons.
    /// </summary>
    [HarmonyPatch(typeof(UIWindowGameFinish))]
    public static class GameFinishPatch
    {
        [HarmonyPatch("OnShow")]
        [HarmonyPostfix]
        public static void OnShowPostfix(UIWindowGameFinish __instance)
        {
            // The result is spoken before the focus items are built.
            AnnounceResult(__instance);
            SetupFocus(__instance);
        }

        // ── Result announcement ──

        private static void AnnounceResult(UIWindowGameFinish instance)
        {
            var parts = new List<string>();

            // Level name - rich text tags may contain extra chars
            string levelName = ReadText(instance.levelName);
            // ReadText gives null for missing or empty text, so an absent level name is left out
            // of the summary.
            if (!string.IsNullOrEmpty(levelName))
            {
                levelName = StripRichText(levelName);
                parts.Add(levelName);
            }

            // Rating
            var resData = GameFight.Single?.GetGameRes();
            if (resData?.rating != null)
            {
                string rating = resData.rating.RatingContent;
                // An empty RatingContent falls back to the name of gameResult.
                if (string.IsNullOrEmpty(rating))
                {
                    rating = resData.rating.gameResult.ToString();
                }
                parts.Add(rating);
            }

            // Stats are spoken in the order accuracy, perfect, good, bad, BatterCount.
            AddStat(parts, instance.AccuracyTitle, instance.Accuracy);
            AddStat(parts, instance.PerfectCountTitle, instance.PerfectCount);
            AddStat(parts, instance.GoodCountTitle, instance.GoodCount);
            AddStat(parts, instance.BadTitle, instance.Bad);
            AddStat(parts, instance.BatterCountTitle, instance.BatterCount);

            // E.g. parts ["曲", "S", "Perfect 120"] give "曲，S，Perfect 120". If every part is
            // missing, an empty string is passed to Speak.
            string announcement = string.Join("，", parts);
            DebugLogger.Log("GameFinish result: " + announcement);
            TolkBridge.Speak(announcement);
        }

        // ── Focus setup ──

        private static void SetupFocus(UIWindowGameFinish instance)
        {
            var items = new List<FocusItem>();

            // Only the return button has an explicit label component. The other three look up
            // their text on their own.
            AddButtonItem(items, instance.returnButton, instance.returnButtonText);
            AddButtonItem(items, instance.restartButton);
            AddButtonItem(items, instance.shareButton);
            AddButtonItem(items, instance.MemoryButton);

            Plugin.Focus.Setup("结算", items);
        }

        /// <summary>
        /// A label is taken from the given labelText first, then from the first legacy Text in the
        /// button's children (inactive ones too), and finally from the GameObject name. TMP text is
        /// not searched.
        /// </summary>
        private static void AddButtonItem(List<FocusItem> items, Button button, Text labelText = null)
        {
            if (button == null) return;

            var graphic = button.targetGraphic ?? button.GetComponent<Graphic>();

            items.Add(new FocusItem(
                getLabel: () =>
                {
                    if (labelText != null && !string.IsNullOrEmpty(labelText.text))
                        return labelText.text;

                    var txt = button.GetComponentInChildren<Text>(true);
                    if (txt != null && !string.IsNullOrEmpty(txt.text))
                        return txt.text;
                    return button.gameObject.name;
                },
                onActivate: () =>
                {
                    // Checks the same conditions as isAlive, so a button hidden or disabled since
                    // setup is not clicked.
                    if (button != null && button.gameObject.activeInHierarchy && button.interactable)
                        button.onClick.Invoke();
                },
                isAlive: () => button != null && button.gameObject.activeInHierarchy && button.interactable,
                fallbackGraphic: graphic));
        }

        // ── Stat helpers ──

        private static void AddStat(List<string> parts, Text title, Text value)
        {
            // E.g. title "Perfect" and value "120" give "Perfect 120". A value with no title is
            // added alone, and a title with no value adds nothing.
            string t = ReadText(title);
            string v = ReadText(value);
            if (!string.IsNullOrEmpty(v))
            {
                if (!string.IsNullOrEmpty(t))
                    parts.Add(t + " " + v);
                else
                    parts.Add(v);
            }
        }

        private static string ReadText(Text text)
        {
            // Text that is only whitespace trims to "", and callers drop it through their
            // IsNullOrEmpty checks.
            if (text == null) return null;
            string v = text.text;
            return string.IsNullOrEmpty(v) ? null : v.Trim();
        }

        /// <summary>Remove Unity rich text tags like &lt;color=...&gt; and &lt;/color&gt;.</summary>
        internal static string StripRichText(string input)
        {
            // Everything from "<" to the next ">" is removed, whatever the tag. E.g.
            // "<color=#f00>曲</color>" becomes "曲", while a lone "<" with no closing ">" is kept.
            if (string.IsNullOrEmpty(input)) return input;
            // Match <tag=...> or </tag>
            return System.Text.RegularExpressions.Regex.Replace(input, @"<[^>]+>", "");
        }
    }
}
