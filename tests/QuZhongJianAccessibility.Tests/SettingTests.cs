/*
 * Checks the keyboard menu built over the pause window when it serves as settings. Activating a
 * UIWindowPause with WindowId 14 builds a focus menu from its slider, toggle, quality texts,
 * calibration value and buttons. Keys adjust PlayerprefsData and the window's controls, and Return
 * on the close item clicks returnSetting. Other ids are ignored, and a pause window with no
 * controls logs its object tree instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class SettingTests : HostTest
    {
        public SettingTests(HostFixture host) : base(host) { }

        /// <summary>
        /// The window starts inactive so its fields can be set before activation builds the menu.
        /// </summary>
        private UIWindowPause Window(int id)
        {
            var window = Make("UIWindowPause", active: false).AddComponent<UIWindowPause>();
            window.WindowId = id;
            return window;
        }

        [Fact]
        public void SettingsMenuAdjustsSlidersVibrationQualityOffsetAndCloses()
        {
            // These settings are static and outlive earlier tests, so they are reset first.
            PlayerprefsData.quality = 1;
            PlayerprefsData.MusicOffset = 0f;
            var window = Window(14);
            var root = window.gameObject;
            window.musicSlider = Add<Slider>("Music", root);
            // Right moves the slider from 98% to 100% and stops there, so the second Right reads
            // 100% again.
            window.musicSlider.value = 0.98f;
            window.shockToggle = Add<Toggle>("Shock", root);
            window.qualityTexts = new[] { Text("Low", "低", root), Text("Mid", "中", root), Text("High", "高", root) };
            window.calibrateVal = Text("Calibrate", "0", root);
            window.returnSetting = Add<Button>("Return", root);
            window.returnSetting.onClick.AddListener(() => root.SetActive(false));
            // The labelled button inside BtnWrapper is counted among the six items.
            var wrapper = Make("BtnWrapper", root);
            Text("Text", "存档", wrapper);
            Add<Button>("btn", wrapper);

            root.SetActive(true);
            // Down and Return on vibration turn shock on. Quality goes from 1 (中) to 2 (高), where
            // it stops. One Left moves the offset by -0.01, which is read as -10毫秒.
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.LeftArrow);
            Assert.Equal(-0.01f, PlayerprefsData.MusicOffset, 4);
            Assert.Equal(2, PlayerprefsData.quality);
            Assert.True(window.shockToggle.isOn);
            Press(KeyCode.DownArrow);
            // Return on the close item invokes returnSetting, which here hides the window, and
            // hiding ends the menu.
            Press(KeyCode.Return);
            Assert.False(root.activeSelf);
            Assert.False(Plugin.Focus.IsActive);
            Assert.Equal(new[]
            {
                "设置，6个选项，音乐 98%", "音乐 100%", "音乐 100%", "振动 关", "画质 中", "画质 高", "画质 高",
                "偏移 0毫秒", "偏移 -10毫秒", "关闭",
            }, Spoken);
        }

        [Fact]
        public void OtherWindowIdsAreIgnoredAndAnEmptyPauseWindowLogsItsTree()
        {
            // Window 3 is not the settings window, so nothing is spoken or focused even with a
            // slider present.
            var other = Window(3);
            other.musicSlider = Add<Slider>("Music", other.gameObject);
            other.gameObject.SetActive(true);
            Assert.Empty(Spoken);
            Assert.False(Plugin.Focus.IsActive);

            // With no controls, the window logs a warning and its tree, indented two spaces per
            // level and showing each Text's content, then says it found none.
            var pause = Window(7);
            Text("Title", "暂停", Make("Panel", pause.gameObject));
            pause.gameObject.SetActive(true);
            Assert.Contains("WARNING: No setting controls found!", Output);
            Assert.Contains("+ UIWindowPause\n", Output.Replace("\r", ""));
            Assert.Contains("  + Panel\n", Output.Replace("\r", ""));
            Assert.Contains("    + Title [Text=\"暂停\"]", Output);
            Assert.Equal(new[] { "设置窗口已打开，但未找到控件" }, Spoken);
        }
    }
}
