/*
 * Drives the lore archive and memory windows with arrow, Return and Escape presses, and checks the
 * spoken lines, which tabs end up on and which objects open and close. Each window is built on an
 * inactive root, with its private list and state set through Traverse, and is only then activated.
 * Awake and OnEnable of a component added to an inactive object are held back until that object
 * becomes active, so they see every field already filled.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class ArchiveTests : HostTest
    {
        public ArchiveTests(HostFixture host) : base(host) { }

        /// <summary>
        /// Joins the new toggle to the shared group, so turning one tab on turns the others off.
        /// </summary>
        private Toggle Tab(GameObject parent, ToggleGroup group, string name)
        {
            var toggle = Add<Toggle>(name, parent);
            toggle.group = group;
            return toggle;
        }

        [Fact]
        public void LoreArchiveListsEntriesAndOpensTheirDetailWithTabsMusicAndSwitching()
        {
            var root = Make("UIWindowData", active: false);
            var window = root.AddComponent<UIWindowData>();
            var state = Traverse.Create(window);
            var entries = new[] { "广陵散", "流水", "潇湘水云" };
            var list = new UIWindowDataItem[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                // Each listener needs its own copy: a for loop shares one i, so capturing i
                // directly would make every button call ShowDetailDirectly(3).
                int index = i;
                list[i] = Add<UIWindowDataItem>("Item" + i, root);
                list[i].text = Text("Text", entries[i], list[i].gameObject);
                list[i].button = Add<Button>("Button", list[i].gameObject);
                list[i].button.onClick.AddListener(() => window.ShowDetailDirectly(index));
            }
            state.Field("List").SetValue(list);
            // Entries 0 and 1 count as unlocked, so the third entry is the locked one: Up from the
            // first goes to 3. 潇湘水云, and Return on it gives 尚未解锁 instead of a detail.
            state.Field("UnLockMaxIndex").SetValue(1);
            // The expected speech gives these as 琴曲介绍 and 嵇康, without the corner brackets or the
            // bold tags.
            state.Field("curMessage").SetValue(new UIMsg { Description = "「<b>琴曲</b>介绍」", People = "「嵇康」" });
            window.NameText = Text("Name", "广陵散", root);
            var group = Add<ToggleGroup>("Tabs", root);
            window.MusicToggle = Tab(root, group, "Music");
            window.PeopleToggle = Tab(root, group, "People");
            window.PeopleToggleText = Text("PeopleText", "人物", root);
            window.PlayMusicBG = Add<Button>("PlayMusic", root);
            window.StopMusic = Make("StopMusic", root, active: false);
            window.PlayMusicBG.onClick.AddListener(() => window.StopMusic.SetActive(true));
            window.Left = Add<Button>("Left", root);
            // Left starts hidden, as it is on the first entry; pressing Left is expected to say
            // 已是第一首.
            window.Left.gameObject.SetActive(false);
            window.Right = Add<Button>("Right", root);
            // Imitates moving to the next entry: the message and the name change before ShowDetail
            // runs, so the detail is expected to be spoken as 流水，高山流水.
            window.Right.onClick.AddListener(() =>
            {
                state.Field("curMessage").SetValue(new UIMsg { Description = "「高山流水」" });
                window.NameText.text = "流水";
                window.ShowDetail(1);
            });
            bool detailClosed = false, closed = false;
            window.CloseDetail = Add<Button>("CloseDetail", root);
            window.CloseDetail.onClick.AddListener(() => detailClosed = true);
            window.Close = Add<Button>("Close", root);
            window.Close.onClick.AddListener(() => closed = true);

            // Activation runs Awake and OnEnable with every field set; the frame after it runs
            // Start.
            root.SetActive(true);
            PlayerLoop.RunFrame();
            Press(KeyCode.UpArrow);
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Assert.True(window.PeopleToggle.isOn);
            Assert.False(window.MusicToggle.isOn);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.Escape);
            Assert.True(detailClosed);
            Press(KeyCode.Escape);
            Assert.True(closed);
            Assert.Equal(new[]
            {
                "资料，3个选项，1. 广陵散", "3. 潇湘水云", "尚未解锁", "1. 广陵散", "广陵散，琴曲介绍", "人物", "嵇康",
                "播放原曲", "已是第一首", "停止原曲", "流水，高山流水", "停止原曲", "资料，3个选项，1. 广陵散",
            }, Spoken);

            // Destroying the still-active window sends OnDisable and then OnDestroy, after which
            // the focus must have ended.
            Object.Destroy(root);
            Assert.False(Plugin.Focus.IsActive);
        }

        [Fact]
        public void MemoryWindowShowsTabsLockedItemsAndTimelines()
        {
            var root = Make("UIWindowMemory", active: false);
            var window = root.AddComponent<UIWindowMemory>();
            var group = Add<ToggleGroup>("Tabs", root);
            window.ToggleThink = Tab(root, group, "Think");
            window.ToggleManga = Tab(root, group, "Manga");
            window.ToggleThink.isOn = true;
            window.ToggleMangaLabel = Text("MangaLabel", "漫画", root);
            window.memory = Make("memory", root, active: false);
            window.Close = Add<Button>("Close", root);
            window.Close.onClick.AddListener(() => root.SetActive(false));
            UIWindowMemoryItem Item(string text, bool locked)
            {
                var item = Add<UIWindowMemoryItem>(text, root);
                item.text = Text("Text", text, item.gameObject);
                item.Lock1 = Add<Image>("Lock", item.gameObject);
                // An active Lock1 marks the item as locked, so 离别 is expected to be read with 未解锁,
                // and Return on it only repeats 未解锁.
                item.Lock1.gameObject.SetActive(locked);
                Add<Button>("Button", item.gameObject).onClick.AddListener(window.PlayTimeline);
                return item;
            }
            var state = Traverse.Create(window);
            // Think lists two items and Manga one, while the expected announcements give 3 and 2
            // options.
            state.Field("ThinkList").SetValue(new[] { Item("初遇", false), Item("离别", true) });
            state.Field("MangaList").SetValue(new[] { Item("第一话", false) });

            root.SetActive(true);
            Press(KeyCode.DownArrow);
            Press(KeyCode.Return);
            Press(KeyCode.RightArrow);
            Assert.False(window.ToggleThink.isOn);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
            // Return on the first item clicks its button, whose listener PlayTimeline activates
            // memory; the first Escape must close it again, and the second must click Close, which
            // deactivates the root.
            Assert.True(window.memory.activeSelf);
            Press(KeyCode.Escape);
            Assert.False(window.memory.activeSelf);
            Press(KeyCode.Escape);
            Assert.False(root.activeSelf);
            Assert.Equal(new[]
            {
                "思绪，3个选项，1. 初遇", "2. 离别，未解锁", "未解锁", "漫画，2个选项，1. 第一话", "思绪，3个选项，1. 初遇",
                "播放中", "思绪，3个选项，1. 初遇",
            }, Spoken);
        }
    }
}
