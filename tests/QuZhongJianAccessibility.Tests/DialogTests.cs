/*
 * Checks how an open dialog window is spoken and how its buttons become a menu that ends when the
 * dialog closes. Dialog builds the window inactive, with its id, an optional title and body, and
 * one wrapper per button that holds the button beside a Text label. Each button's click
 * deactivates the whole window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class DialogTests : HostTest
    {
        public DialogTests(HostFixture host) : base(host) { }

        private UIWindowDialog Dialog(string title, string body, params string[] buttons)
        {
            var root = Make("UIWindowDialog", active: false);
            var dialog = root.AddComponent<UIWindowDialog>();
            dialog.WindowId = (int)UIWindowId.Dialog;
            if (title != null) dialog.title = Text("Title", title, root);
            if (body != null) dialog.dialog = Text("Content", body, root);
            for (int i = 0; i < buttons.Length; i++)
            {
                var wrapper = Make("Btn" + (i + 1), root);
                Text("Text", buttons[i], wrapper);
                var button = Add<Button>("btn", wrapper);
                button.onClick.AddListener(() => root.SetActive(false));
                // Only btn1 and btn2 are wired here, so callers pass at most two labels; a third
                // label would replace btn2.
                if (i == 0) dialog.btn1 = button; else dialog.btn2 = button;
            }
            return dialog;
        }

        [Fact]
        public void OpenDialogIsSpokenAndItsButtonsBecomeAMenuUntilItCloses()
        {
            var dialog = Dialog("提示", "确定退出？", "确定", "取消");
            dialog.gameObject.SetActive(true);

            Assert.Equal(new[] { "提示，确定退出？" }, Spoken);
            Plugin.Focus.AnnounceMenu();
            Assert.Equal("提示，2个选项，确定", Spoken[1]);

            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.Equal("取消", Spoken[2]);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.False(Plugin.Focus.IsActive);
        }

        [Fact]
        public void BodyFallsBackToTmpAndButtonLabelsComeFromSiblingsThenChildrenThenNames()
        {
            var ignored = Dialog("忽略", null);
            // This is set after Dialog, because Dialog always gives the dialog id; a window with
            // id 0 must produce no output at all.
            ignored.WindowId = 0;
            ignored.gameObject.SetActive(true);
            Assert.Empty(Output);

            // The body is an empty string rather than null, so the TMP fallback is used for a Text
            // that is present but empty.
            var dialog = Dialog(null, "", "甲");
            var root = dialog.gameObject;
            dialog.TMP_dialog = Add<TMP_Text>("TmpContent", root);
            dialog.TMP_dialog.text = "正文";
            // btn2's label sits in a child of the button and btn3 has no label, so the menu is
            // expected to read 乙 and then the object name Named.
            dialog.btn2 = Add<Button>("Inner", Make("Btn2", root));
            Add<TMP_Text>("Label", dialog.btn2.gameObject).text = "乙";
            dialog.btn3 = Add<Button>("Named", Make("Btn3", root));
            root.SetActive(true);
            Plugin.Focus.AnnounceMenu();
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Assert.Equal(new[] { "正文", "Dialog，3个选项，甲", "乙", "Named" }, Spoken);
        }
    }
}
