/*
 * When a UIWindowDialog is enabled, this logs debug detail about it: its window id, its transform
 * tree and the persistent click listeners of its three buttons. It then reads the title and body
 * text into one spoken line and hands its buttons to the focus system as a new context. The
 * current focus context is pushed before Setup, so the Pop in OnDisablePostfix can bring it back
 * when the dialog closes. Dialogs with window id 0 get none of this, but the disable handler has
 * no such check.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuZhongJianAccessibility.Patches
{
    /// <summary>
    /// Patch UIWindowDialog.OnEnable to announce dialog content
    /// and set up focus items for 1-3 buttons.
    /// </summary>
    [HarmonyPatch(typeof(UIWindowDialog))]
    public static class DialogPatch
    {
        /// <summary>
        /// Runs after the game's own OnEnable, so the dialog's fields and texts are read as that
        /// method left them.
        /// </summary>
        [HarmonyPatch("OnEnable")]
        [HarmonyPostfix]
        public static void OnEnablePostfix(UIWindowDialog __instance)
        {
            // WindowId=0 is skipped
            int windowId = __instance.WindowId;
            // Returning here skips logging, the focus change and speech alike.
            if (windowId == 0)
            {
                return;
            }

            // Ids with no name in UIWindowId are labelled by number, e.g. 999 becomes
            // "Unknown(999)".
            string idName = System.Enum.IsDefined(typeof(UIWindowId), windowId)
                ? ((UIWindowId)windowId).ToString()
                : $"Unknown({windowId})";

            DebugLogger.LogAlways($"Dialog opened: {idName} (id={windowId})");

            // Dump full hierarchy
            DebugLogger.LogAlways("=== Dialog Full Hierarchy ===");
            DumpTransform(__instance.transform, 0);
            DebugLogger.LogAlways("=== End Hierarchy ===");

            // Dump onClick listeners for all buttons
            DumpOnClick("btn1", __instance.btn1);
            DumpOnClick("btn2", __instance.btn2);
            DumpOnClick("btn3", __instance.btn3);

            // Read dialog content
            string titleText = __instance.title != null ? __instance.title.text : "";
            string dialogText = __instance.dialog != null ? __instance.dialog.text : "";
            string tmpDialogText = __instance.TMP_dialog != null ? __instance.TMP_dialog.text : "";

            // Legacy Text wins, and the TMP text is used only when the legacy one is empty or
            // missing.
            if (string.IsNullOrEmpty(dialogText) && !string.IsNullOrEmpty(tmpDialogText))
                dialogText = tmpDialogText;

            // Title and body are joined with a full-width comma, e.g. "A" and "B" give "A，B". With
            // no title the body stands alone, and with neither the result is "".
            string announce = "";
            if (!string.IsNullOrEmpty(titleText))
                announce = titleText;
            if (!string.IsNullOrEmpty(dialogText))
                announce += string.IsNullOrEmpty(announce) ? dialogText : "，" + dialogText;

            // Collect visible buttons and create focus items
            var items = new List<FocusItem>();

            // Buttons are added in the order btn1, btn2, btn3, which gives zero to three items.
            // Only null buttons are skipped, so inactive ones are still listed, and their isAlive
            // returns false.
            AddDialogButton(items, __instance.btn1);
            AddDialogButton(items, __instance.btn2);
            AddDialogButton(items, __instance.btn3);

            // Falls back to the window id name, so a dialog without a title still gets a topic.
            string topic = !string.IsNullOrEmpty(titleText) ? titleText : idName;

            // Push current context before setting up dialog focus
            if (Plugin.Focus.IsActive)
                Plugin.Focus.Push();

            // Setup follows the Push, so the context that was active is saved before being
            // replaced.
            Plugin.Focus.Setup(topic, items);

            // Nothing is spoken when both title and body are empty, although focus has already
            // been set up.
            if (!string.IsNullOrEmpty(announce))
            {
                TolkBridge.Speak(announce);
            }
        }

        /// <summary>
        /// When the dialog is closed, restore the previous focus context.
        /// </summary>
        [HarmonyPatch("OnDisable")]
        [HarmonyPostfix]
        public static void OnDisablePostfix()
        {
            // Runs on every dialog disable, including id 0 dialogs that returned early on enable.
            Plugin.Focus.Pop();
        }

        /// <summary>
        /// Logs one line per object, then recurses only while depth &lt; 4, so the root and four
        /// levels under it are written (depths 0 to 4).
        /// </summary>
        private static void DumpTransform(Transform t, int depth)
        {
            string indent = new string(' ', depth * 2);
            // activeSelf shows the object's own flag, so a "+" child can still be hidden by an
            // inactive parent.
            string active = t.gameObject.activeSelf ? "+" : "-";
            string info = "";

            var txt = t.GetComponent<Text>();
            if (txt != null) info += $" [Text=\"{txt.text}\"]";

            var tmp = t.GetComponent<TMP_Text>();
            if (tmp != null) info += $" [TMP=\"{tmp.text}\"]";

            var btn = t.GetComponent<Button>();
            if (btn != null) info += " [Button]";

            var img = t.GetComponent<Image>();
            if (img != null && img.sprite != null) info += $" [Img={img.sprite.name}]";

            DebugLogger.LogAlways($"{indent}{active} {t.name}{info}");

            if (depth < 4)
            {
                foreach (Transform child in t)
                {
                    DumpTransform(child, depth + 1);
                }
            }
        }

        /// <summary>
        /// GetPersistentEventCount counts only listeners serialized on the event, not ones added
        /// with AddListener at runtime, so a button can log 0 and still do something.
        /// </summary>
        private static void DumpOnClick(string fieldName, Button button)
        {
            if (button == null) return;

            int count = button.onClick.GetPersistentEventCount();
            DebugLogger.LogAlways($"  {fieldName} onClick: {count} persistent listeners");
            for (int i = 0; i < count; i++)
            {
                // A missing target is printed as "null" instead of throwing.
                string targetName = button.onClick.GetPersistentTarget(i)?.GetType().Name ?? "null";
                string methodName = button.onClick.GetPersistentMethodName(i);
                DebugLogger.LogAlways($"    [{i}] {targetName}.{methodName}()");
            }
        }

        /// <summary>
        /// The lambdas capture the button, so the label and state are read each time they are
        /// queried, not frozen at setup.
        /// </summary>
        private static void AddDialogButton(List<FocusItem> items, Button button)
        {
            if (button == null) return;

            // The fallback graphic is the button's targetGraphic, or else any Graphic on the same
            // object, and may be null.
            var graphic = button.targetGraphic ?? button.GetComponent<Graphic>();

            items.Add(new FocusItem(
                getLabel: () => GetDialogButtonText(button),
                onActivate: () =>
                {
                    // Checks the same conditions as isAlive, so a button hidden or disabled after
                    // setup is not clicked.
                    if (button != null && button.gameObject.activeInHierarchy && button.interactable)
                    {
                        button.onClick.Invoke();
                    }
                },
                isAlive: () => button != null && button.gameObject.activeInHierarchy && button.interactable,
                fallbackGraphic: graphic));
        }

        /// <summary>
        /// Looks for a label in three places in turn: a sibling under the same parent, then text
        /// inside the button, then the GameObject's name.
        /// </summary>
        private static string GetDialogButtonText(Button button)
        {
            if (button == null) return "";

            var parent = button.transform.parent;
            if (parent != null)
            {
                // The first sibling with non-empty text wins, in hierarchy order. On each sibling,
                // legacy Text is tried before TMP.
                foreach (Transform sibling in parent)
                {
                    if (sibling == button.transform) continue;
                    var txt = sibling.GetComponent<Text>();
                    if (txt != null && !string.IsNullOrEmpty(txt.text)) return txt.text;
                    var tmp = sibling.GetComponent<TMP_Text>();
                    if (tmp != null && !string.IsNullOrEmpty(tmp.text)) return tmp.text;
                }
            }

            // The true argument includes inactive children, so a hidden label can still be read.
            var innerText = button.GetComponentInChildren<Text>(true);
            if (innerText != null && !string.IsNullOrEmpty(innerText.text)) return innerText.text;

            var innerTmp = button.GetComponentInChildren<TMP_Text>(true);
            if (innerTmp != null && !string.IsNullOrEmpty(innerTmp.text)) return innerTmp.text;

            return button.gameObject.name;
        }
    }
}
