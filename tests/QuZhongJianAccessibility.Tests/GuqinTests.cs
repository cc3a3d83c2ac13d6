/*
 * Exercises the keyboard layer over the guqin minigame: keys pick a technique, a hui and a slide
 * direction, and these must be in place when PlayGuqin runs. Each test builds a GuqinManager with
 * only two hui keys and runs one frame so the instrument is announced. It then presses keys and
 * calls the game's own methods, checking manager state and the spoken lines in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class GuqinTests : HostTest
    {
        public GuqinTests(HostFixture host) : base(host) { }

        /// <summary>
        /// Hui keys 7 and 8 sit at an x equal to their number, so currLeftHandPos shows which key
        /// the hand was placed on. The result text and director are children, so they are destroyed
        /// along with the manager.
        /// </summary>
        private GuqinManager Guqin()
        {
            var manager = Add<GuqinManager>("GuqinManager");
            manager.active = true;
            manager.guqinPic = Make("guqinPic", manager.gameObject);
            foreach (int hui in new[] { 7, 8 })
            {
                var key = Add<HuiKey>("Hui" + hui, manager.gameObject);
                key.hui = hui;
                key.transform.position = new Vector3(hui, 0f, 0f);
                manager.huiKeys.Add(key);
            }
            manager.resultText = Text("Result", "", manager.gameObject);
            manager.currDirector = Add<PlayableDirector>("Director", manager.gameObject);
            return manager;
        }

        [Fact]
        public void KeysChooseTheTechniqueAndHuiSetBeforePlayingAndFunctionKeysAct()
        {
            var manager = Guqin();
            Add<GuqinEasyManager>("GuqinEasyManager");
            Add<GuqinEasyHardSwitch>("GuqinEasyHardSwitch");
            // The first frame announces the instrument, 古琴.
            PlayerLoop.RunFrame();
            // X chooses 按音 and Right moves from the 7th to the 8th hui, so PlayGuqin presses at x
            // = 8.
            Press(KeyCode.X);
            Press(KeyCode.RightArrow);
            manager.PlayGuqin();
            Assert.True(manager.leftHandPressing);
            Assert.Equal(new Vector3(8f, 0f, 0f), manager.currLeftHandPos);

            // W sets an upward slide, which replaces pressing.
            Press(KeyCode.W);
            manager.PlayGuqin();
            Assert.True(manager.leftHandSlided && !manager.leftHandPressing);
            Assert.Equal(SwipeDir.Up, manager.currSwipeDir);

            // F1 reads technique, hui and difficulty. F2 switches to hard, F3 starts the tutorial
            // and F4 starts the performance.
            Press(KeyCode.F1);
            Press(KeyCode.F2);
            Press(KeyCode.F1);
            Press(KeyCode.F3);
            Press(KeyCode.F4);
            // With the director playing, Escape reads 跳过. Backspace reads 返回菜单, and the log must
            // show the 'Adjust' scene loading.
            manager.currDirector.state = PlayState.Playing;
            Press(KeyCode.Escape);
            Press(KeyCode.Backspace);
            Assert.Contains("=== Scene Loaded: 'Adjust'", Output);
            Assert.Equal(new[]
            {
                "古琴", "按音", "第8徽", "上滑", "上滑 第8徽 简单模式", "困难模式", "上滑 第8徽 困难模式", "开始教程", "开始演奏",
                "跳过", "返回菜单",
            }, Spoken);
        }

        [Fact]
        public void QuizPromptsAnswersHuiLimitsAndResultsAreSpoken()
        {
            var manager = Guqin();
            PlayerLoop.RunFrame();
            // Right before any technique is chosen speaks nothing, so C's 泛音 is the second line.
            // The seven Rights run 8 to 13 and stop there, so the last two read 第13徽. Twelve of
            // the thirteen Lefts reach 第1徽 and the last one repeats it.
            Press(KeyCode.RightArrow);
            Press(KeyCode.C);
            for (int i = 0; i < 7; i++) Press(KeyCode.RightArrow);
            for (int i = 0; i < 13; i++) Press(KeyCode.LeftArrow);
            manager.PlayGuqin();
            // A harmonic is played as press-and-release.
            Assert.True(manager.leftHandPressedAndReleased);
            Assert.Equal(new Vector3(7f, 0f, 0f), manager.currLeftHandPos);

            // None entries are skipped and the rest are joined with 或, and a hui of -1 adds
            // nothing, giving 请弹奏：按音或泛音 第3弦. The second call has no techniques, so only a space is
            // left before 第5或9徽.
            manager.HandleGuqinQuiz(new List<GuqinNoteType> { GuqinNoteType.按音, GuqinNoteType.None, GuqinNoteType.泛音 }, new List<int> { 3 }, new List<int> { -1 });
            manager.HandleGuqinQuiz(new List<GuqinNoteType>(), new List<int> { 2, -1 }, new List<int> { 5, 9 });
            // These three calls yield only one 错误 and one 正确 in the asserted lines.
            manager.HandleQuizWrong();
            manager.HandleQuizCorrect();
            manager.HandleQuizWrong();
            // The result text is read once, although two frames pass.
            manager.resultText.text = "完美";
            PlayerLoop.RunFrame();
            PlayerLoop.RunFrame();

            var spoken = new List<string>(Spoken);
            Assert.Equal(new[] { "古琴", "泛音" }, spoken.GetRange(0, 2));
            Assert.Equal(new[] { "第13徽", "第13徽" }, spoken.GetRange(7, 2));
            Assert.Equal(new[] { "第1徽", "第1徽", "请弹奏：按音或泛音 第3弦", "请弹奏： 第5或9徽", "错误", "正确", "完美" }, spoken.GetRange(spoken.Count - 7, 7));
        }
    }
}
