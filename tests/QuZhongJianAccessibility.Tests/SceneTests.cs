/*
 * Checks the scene monitor in two ways. When a scene loads, every non-empty Text and TMP_Text is
 * logged with its path, text and active state between start and end markers. After that, changes
 * to subtitle texts are spoken once each.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class SceneTests : HostTest
    {
        public SceneTests(HostFixture host) : base(host) { }

        [Fact]
        public void EveryTextOfALoadedSceneIsLoggedWithAShortPath()
        {
            var canvas = Make("Canvas");
            Text("Title", "曲目", canvas);
            // Hint's parent is inactive, yet Hint is still logged, with active=False.
            Text("Hint", "提示", Make("Panel", canvas, active: false));
            // An empty text is left out of the log.
            Text("Blank", "", canvas);
            Add<TMP_Text>("Tmp", canvas).text = "琴谱";
            // E is four levels below Canvas, and its logged path keeps only the last four names,
            // B/C/D/E.
            var deep = Make("D", Make("C", Make("B", canvas)));
            Text("E", "深处", deep);

            SceneManager.LoadScene("Menu");
            Assert.Contains("=== Scene Loaded: 'Menu' (mode=Single) ===", Output);
            Assert.Contains("Text 'Canvas/Title': \"曲目\" active=True", Output);
            Assert.Contains("Text 'Canvas/Panel/Hint': \"提示\" active=False", Output);
            Assert.Contains("TMP 'Canvas/Tmp': \"琴谱\" active=True", Output);
            Assert.Contains("Text 'B/C/D/E': \"深处\"", Output);
            Assert.DoesNotContain("Blank", Output);
            Assert.Contains("=== End Scene 'Menu' ===", Output);
        }

        [Fact]
        public void ChangedSubtitlesOfTheLoadedSceneAreSpokenOnce()
        {
            var canvas = Make("Canvas");
            var subtitle = Text("SubTitle_Line", "", canvas);
            var hidden = Text("subtitle", "", Make("Off", canvas, active: false));
            var label = Text("Label", "", canvas);
            SceneManager.LoadScene("Story");

            // This frame runs while every text is still empty.
            PlayerLoop.RunFrame();
            subtitle.text = "第一句";
            // The hidden subtitle sits under an inactive object and Label is not a subtitle, so
            // neither is read.
            hidden.text = "隐藏";
            label.text = "标签";
            PlayerLoop.RunFrame();
            // The second frame sees no change and reads nothing again.
            PlayerLoop.RunFrame();
            subtitle.text = "第二句";
            PlayerLoop.RunFrame();
            Assert.Equal(new[] { "第一句", "第二句" }, Spoken);
        }
    }
}
