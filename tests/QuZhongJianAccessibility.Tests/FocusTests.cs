/*
 * Drives the focus manager through simulated key frames and checks two records: the actions the
 * items' callbacks append to _done, and the lines sent to speech. Each test builds a menu with
 * Setup, presses keys through the base class and compares both records in order. The second test
 * also keeps an outer menu with Push and brings it back with Pop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace QuZhongJianAccessibility.Tests
{
    public class FocusTests : HostTest
    {
        private readonly List<string> _done = new List<string>();

        public FocusTests(HostFixture host) : base(host) { }

        /// <summary>
        /// Every callback writes into _done, so the test can assert the exact order of activations,
        /// adjustments and back calls; adjust records the direction it gets, 1 for right and -1 for
        /// left below.
        /// </summary>
        private FocusItem Item(string label, bool alive = true, Graphic graphic = null) =>
            new FocusItem(() => label, () => _done.Add("activate " + label), () => alive,
                dir => _done.Add($"adjust {label} {dir}"), graphic);

        [Fact]
        public void KeysMoveActivateAdjustAndGoBack()
        {
            var events = Add<EventSystem>("EventSystem");
            var image = Add<Image>("Second");
            Plugin.Focus.Setup("菜单", new List<FocusItem> { Item("一"), Item("二", graphic: image) }, () => _done.Add("back"));

            // Moving down to 二 reads it and also makes its graphic the EventSystem's selected
            // object.
            Press(KeyCode.DownArrow);
            Assert.Same(image.gameObject, events.currentSelectedGameObject);
            Press(KeyCode.Return);
            Press(KeyCode.UpArrow);
            Press(KeyCode.RightArrow);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.KeypadEnter);
            Press(KeyCode.Escape);
            Press(KeyCode.Backspace);
            Press(KeyCode.Space);

            // Space appears nowhere in _done, so it neither activates nor goes back. Return and
            // KeypadEnter both activate, and Escape and Backspace both go back.
            Assert.Equal(new[] { "activate 二", "adjust 一 1", "adjust 一 -1", "activate 一", "back", "back" }, _done);
            Assert.Equal(new[] { "二", "一", "一", "一" }, Spoken);
        }

        [Fact]
        public void MovingSkipsDeadItemsAndWrapsAndKeptMenusComeBack()
        {
            Plugin.Focus.Setup("外", new List<FocusItem> { Item("a", alive: false), Item("b", alive: false), Item("c") });
            // Return before any move activates nothing. Each of the three moves lands on c,
            // wrapping past the dead a and b in either direction.
            Press(KeyCode.Return);
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            Press(KeyCode.UpArrow);
            Assert.Empty(_done);
            Assert.Equal(new[] { "c", "c", "c" }, Spoken);

            Plugin.Focus.Push();
            Plugin.Focus.Setup("内", new List<FocusItem> { Item("x") });
            Plugin.Focus.AnnounceMenu();
            Plugin.Focus.Pop();
            Plugin.Focus.AnnounceMenu();
            // The announcement is title, item count and focused item. The count of 3 includes the
            // dead items, and the outer menu comes back still focused on c.
            Assert.Equal(new[] { "内，1个选项，x", "外，3个选项，c" }, new[] { Spoken[3], Spoken[4] });

            // Popping with no kept menu left turns focus off.
            Plugin.Focus.Pop();
            Assert.False(Plugin.Focus.IsActive);
        }
    }
}
