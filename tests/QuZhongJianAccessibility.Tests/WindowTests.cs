/*
 * Checks two game windows. The game-finish window reads its result when shown and turns its
 * buttons into a focus menu. The calibration window takes Space taps for four beats and sets
 * Offset from them. It then offers nudging and a reset before handing focus back to the menu kept
 * from before it opened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class WindowTests : HostTest
    {
        public WindowTests(HostFixture host) : base(host) { }

        /// <summary>
        /// Adds a button and, when one is given, a click listener so the test can see the click.
        /// </summary>
        private Button Button(string name, GameObject parent, UnityEngine.Events.UnityAction onClick = null)
        {
            var button = Add<Button>(name, parent);
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        [Fact]
        public void ResultIsSpokenWithoutTagsOrEmptyStatsAndItsButtonsBecomeAMenu()
        {
            // The finish window reads the result from the GameFight object, and an empty
            // RatingContent adds nothing.
            Add<GameFight>("GameFight").gameRes = new GameResData { rating = new RatingData { RatingContent = "", gameResult = GameResult.Clear } };
            var window = Add<UIWindowGameFinish>("UIWindowGameFinish");
            var root = window.gameObject;
            // The reading strips the color tag, trims the accuracy and joins title and value with
            // a space. It reads 120 without a title and leaves out 良好 because its count is blank,
            // giving 广陵散，Clear，准确率 98%，120.
            window.levelName = Text("Name", "<color=red>广陵散</color>", root);
            window.AccuracyTitle = Text("AccuracyTitle", "准确率", root);
            window.Accuracy = Text("Accuracy", " 98% ", root);
            window.PerfectCount = Text("Perfect", "120", root);
            window.GoodCountTitle = Text("GoodTitle", "良好", root);
            window.GoodCount = Text("Good", "  ", root);
            bool returned = false;
            window.returnButton = Button("ReturnBtn", root, () => returned = true);
            window.returnButtonText = Text("ReturnText", "返回", root);
            window.restartButton = Button("RestartBtn", root);

            window.OnShow();
            Plugin.Focus.AnnounceMenu();
            // The return button is labelled by returnButtonText and the restart button by its
            // object name, RestartBtn.
            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);
            Press(KeyCode.Return);
            Assert.Equal(new[] { "广陵散，Clear，准确率 98%，120", "结算，2个选项，返回", "RestartBtn", "返回" }, Spoken);
            Assert.True(returned);
        }

        [Fact]
        public void CalibrationAveragesFourTapsThenResetsAndReturnsToTheKeptMenu()
        {
            var window = Add<UIWindowAdjustMusic>("UIWindowAdjustMusic");
            // At 120 bpm a beat lasts 0.5 seconds.
            window.bpm = 120f;
            window.InitBarPos = window.Offset = 1f;
            window.MoveSpeed = 0.01f;
            Text("Desc", "跟随节拍按空格", window.gameObject);
            window.ShowText = Text("Value", "0毫秒", window.gameObject);
            Text("Number", "35", window.gameObject);
            window.ReturnBtn = Button("Return", window.gameObject, () => window.OnHide());
            var sounds = Listen(EventID.PlaySound);
            Plugin.Focus.Setup("设置", new List<FocusItem> { new FocusItem(() => "偏移校准", () => { }) });

            window.OnShow();
            // Each tap sits this far from the nearest half-second beat: +0.02, +0.04, 0 and,
            // below, -0.02. Offset stays 1 until the fourth tap, then the mean of 0.01 makes it
            // 1.01, read as 10毫秒.
            foreach (var timer in new[] { 10.02f, 10.54f, 11f })
            {
                window.TimerValue = timer;
                Press(KeyCode.Space);
            }
            Assert.Equal(1f, window.Offset);
            window.TimerValue = 11.48f;
            Press(KeyCode.Space);
            Assert.Equal(1.01f, window.Offset, 4);

            // Right nudges the offset by another 0.01, reading 20毫秒, and plays exactly one sound.
            Press(KeyCode.RightArrow);
            Assert.Single(sounds);
            // Return on 重置校准 puts Offset back to 1 and reads 0毫秒.
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.Equal(1f, window.Offset);
            // Escape leaves the window, and the 设置 menu kept from before is announced again.
            Press(KeyCode.Escape);
            Assert.Equal(new[]
            {
                "校准，当前偏移 0毫秒，跟随节拍按空格，空格键跟节拍打击校准，连续4拍后自动计算，3个选项",
                "第1拍", "第2拍", "第3拍", "校准完成，偏移 10毫秒", "偏移 20毫秒", "重置校准", "已重置，偏移 0毫秒",
                "设置，1个选项，偏移校准",
            }, Spoken);
        }
    }
}
