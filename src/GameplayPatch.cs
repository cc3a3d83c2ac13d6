/*
 * After GraphicPlayer.OnText, this logs the attack's texts and speaks at most one combo label. If
 * the player text, or the boss text when the player text is empty, exactly equals one of the
 * listed combo strings, that string is spoken. Otherwise "连打" is spoken when the player click type
 * is MultipleClick.
 */
using HarmonyLib;
using UnityEngine;

namespace QuZhongJianAccessibility.Patches
{
    /// <summary>
    /// Patch GraphicPlayer.OnText to announce combo action language
    /// (二连, 三连, 四连, 五连, 六连, 九连, 连打).
    /// </summary>
    [HarmonyPatch(typeof(GraphicPlayer))]
    public static class GameplayPatch
    {
        // Combo/action texts that indicate pattern completion
        static readonly string[] ComboTexts = new string[]
        {
            "二连", "三连", "四连", "五连", "六连", "九连",
        };

        [HarmonyPatch("OnText")]
        [HarmonyPostfix]
        public static void OnTextPostfix(BossAttack attack)
        {
            // Null texts become "" so the log line and the comparisons below need no null checks.
            string playerText = attack.bossConfig.playerText ?? "";
            string bossText = attack.bossConfig.bossText ?? "";

            DebugLogger.Log($"OnText: playerText=\"{playerText}\" bossText=\"{bossText}\" clickType={attack.playerConfig.playerClickType} actionType={attack.playerConfig.actionType}");

            // Check for combo texts first
            string text = !string.IsNullOrEmpty(playerText) ? playerText : bossText;
            // The player text takes priority. The boss text is checked only when the player text
            // is empty.
            if (!string.IsNullOrEmpty(text))
            {
                foreach (var combo in ComboTexts)
                {
                    // Matching is exact, so text with anything around a combo string does not
                    // count.
                    if (text == combo)
                    {
                        TolkBridge.Speak(text);
                        DebugLogger.Log($"Combo text announced: {text}");
                        return;
                    }
                }
            }

            // Check for MultipleClick (连打)
            if (attack.playerConfig.playerClickType == PlayerClickType.MultipleClick)
            {
                // Reached only when no combo text matched, because a match returns early.
                TolkBridge.Speak("连打");
                DebugLogger.Log("Combo text announced: 连打 (MultipleClick)");
            }
        }
    }
}
