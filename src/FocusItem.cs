using System;
using UnityEngine.UI;

namespace QuZhongJianAccessibility
{
    /// <summary>
    /// One entry of a focus menu. The label is read each time it is spoken; a null isAlive means
    /// always alive.
    /// </summary>
    public class FocusItem
    {
        private readonly Func<string> _getLabel;
        private readonly Func<bool> _isAlive;

        public Action OnActivate { get; }
        public Action<int> OnAdjust { get; }
        public Graphic Graphic { get; }

        public FocusItem(Func<string> getLabel, Action onActivate, Func<bool> isAlive = null,
            Action<int> onAdjust = null, Graphic fallbackGraphic = null)
        {
            _getLabel = getLabel;
            OnActivate = onActivate;
            _isAlive = isAlive;
            OnAdjust = onAdjust;
            Graphic = fallbackGraphic;
        }

        public string Label => _getLabel();

        public bool IsAlive => _isAlive == null || _isAlive();
    }
}
