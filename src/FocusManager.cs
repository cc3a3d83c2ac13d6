using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuZhongJianAccessibility
{
    /// <summary>
    /// The keyboard focus menu of the open window: arrows move and adjust, Enter activates,
    /// Escape or Backspace go back. Menus of windows opened over others are kept on a stack.
    /// </summary>
    public class FocusManager
    {
        private class Menu
        {
            public string Topic;
            public List<FocusItem> Items;
            public int Index;
            public Action OnBack;
        }

        private Menu _current;
        private readonly Stack<Menu> _stack = new Stack<Menu>();

        public bool IsActive => _current != null;

        private FocusItem Focused => _current != null && _current.Index < _current.Items.Count ? _current.Items[_current.Index] : null;

        /// <summary>Replaces the current menu, focus on the first item. Says nothing.</summary>
        public void Setup(string topic, List<FocusItem> items, Action onBack = null)
        {
            _current = new Menu { Topic = topic, Items = items, OnBack = onBack };
            SelectGraphic();
        }

        public void Push()
        {
            _stack.Push(_current);
        }

        /// <summary>Restores the last kept menu, or ends the current one when none is kept.</summary>
        public void Pop()
        {
            _current = _stack.Count > 0 ? _stack.Pop() : null;
            SelectGraphic();
        }

        /// <summary>Ends the current menu; the kept ones stay.</summary>
        public void Clear()
        {
            _current = null;
        }

        /// <summary>Speaks topic, item count and the focused item, e.g. "设置，8个选项，音乐 50%".</summary>
        public void AnnounceMenu()
        {
            if (_current == null) return;
            var parts = new List<string> { _current.Topic, $"{_current.Items.Count}个选项" };
            if (Focused != null) parts.Add(Focused.Label);
            TolkBridge.Speak(string.Join("，", parts));
        }

        public void HandleInput()
        {
            if (_current == null) return;
            var item = Focused;

            if (Input.GetKeyDown(KeyCode.UpArrow))
                Move(-1);
            else if (Input.GetKeyDown(KeyCode.DownArrow))
                Move(1);
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (item != null && item.IsAlive) item.OnActivate?.Invoke();
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (item?.OnAdjust == null) return;
                item.OnAdjust(Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 1);
                // An adjust that opened another menu (a tab switch) has announced it already.
                if (Focused == item) TolkBridge.Speak(item.Label);
            }
            else if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace))
                _current.OnBack?.Invoke();
        }

        /// <summary>Moves to the next live item in the direction, wrapping, and speaks it.</summary>
        private void Move(int direction)
        {
            int count = _current.Items.Count;
            for (int step = 1; step <= count; step++)
            {
                int index = ((_current.Index + direction * step) % count + count) % count;
                if (!_current.Items[index].IsAlive) continue;
                _current.Index = index;
                SelectGraphic();
                TolkBridge.Speak(Focused.Label);
                return;
            }
        }

        /// <summary>Selects the focused item's graphic, so the screen shows what is focused.</summary>
        private void SelectGraphic()
        {
            var graphic = Focused?.Graphic;
            if (graphic != null && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(graphic.gameObject);
        }
    }
}
