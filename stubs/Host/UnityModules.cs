// Stand-ins for Unity's modules beside the engine core: UI, events, the event system, scene
// management, playables and TextMeshPro, as far as the plug-in and the start call them. Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (var call in _listeners.ToList()) call(); }

        // Listeners made in the editor: this stand-in has none.
        public int GetPersistentEventCount() => 0;
        public Object GetPersistentTarget(int index) => null;
        public string GetPersistentMethodName(int index) => null;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { }

    public class Text : Graphic
    {
        public string text;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        private bool _isOn;
        private ToggleGroup _group;

        public ToggleGroup group
        {
            get => _group;
            // The toggle is not taken out of its old group's list here, unlike Unity, which
            // unregisters it when the group changes.
            set { _group = value; value?.Toggles.Add(this); }
        }

        /// <summary>Turning one toggle of a group on turns the others off.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                _isOn = value;
                if (!value || group == null) return;
                foreach (var other in group.Toggles)
                    if (other != this) other._isOn = false;
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> Toggles = new List<Toggle>();
    }

    public class Slider : Selectable
    {
        private float _value;
        public float minValue = 0f, maxValue = 1f;
        public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void OnEnable() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        private readonly GameObject[] _roots;
        public string name { get; }

        internal Scene(string name, GameObject[] roots) { this.name = name; _roots = roots; }
        public GameObject[] GetRootGameObjects() => _roots;
    }

    public static class SceneManager
    {
        private static Scene? _loaded;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => _loaded.HasValue ? 1 : 0;
        public static Scene GetSceneAt(int index) => _loaded.Value;

        /// <summary>The new scene holds the root objects made since the last load.</summary>
        public static void LoadScene(string sceneName)
        {
            // Nothing is destroyed and sceneLoaded fires at once here, unlike Unity, where a
            // Single load unloads the old scene's objects and finishes in the next frame.
            var roots = GameObject.SinceLoad.Where(go => go.transform.parent == null).ToArray();
            GameObject.SinceLoad.Clear();
            _loaded = new Scene(sceneName, roots);
            sceneLoaded?.Invoke(_loaded.Value, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableDirector : Behaviour
    {
        /// <summary>
        /// state can be set directly here, unlike Unity, where it is read-only and changes through
        /// Play, Pause and Stop.
        /// </summary>
        public PlayState state;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
    }
}
