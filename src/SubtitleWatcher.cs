using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuZhongJianAccessibility
{
    /// <summary>
    /// Speaks the subtitle texts of the loaded scenes: every Text or TMP text whose object name
    /// holds "subtitle", when it is active and its text changed to something non-empty.
    /// </summary>
    public class SubtitleWatcher : MonoBehaviour
    {
        /// <summary>Each watched text with what was last spoken of it.</summary>
        private readonly Dictionary<Graphic, string> _watched = new Dictionary<Graphic, string>();

        public void StartWatching()
        {
            _watched.Clear();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    foreach (var text in root.GetComponentsInChildren<Text>(true)) Watch(text);
                    foreach (var text in root.GetComponentsInChildren<TMP_Text>(true)) Watch(text);
                }
            }
            DebugLogger.Log($"SubtitleWatcher: watching {_watched.Count} texts");
        }

        private void Watch(Graphic text)
        {
            if (text.gameObject.name.ToLowerInvariant().Contains("subtitle"))
                _watched[text] = null;
        }

        private void Update()
        {
            foreach (var text in _watched.Keys.ToList())
            {
                if (!text.gameObject.activeInHierarchy) continue;
                string current = text is Text t ? t.text : ((TMP_Text)text).text;
                if (string.IsNullOrEmpty(current) || current == _watched[text]) continue;
                _watched[text] = current;
                TolkBridge.Speak(current);
            }
        }
    }
}
