// Stand-in of the Unity engine (not the engine itself): the UI parts and listeners the scripts use,
// holding their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        internal static Selectable selected;
        public void Select() => selected = this;
    }

    public class Slider : Selectable
    {
        public float maxValue = 1f;
        float current;
        public float value
        {
            get { return current; }
            // Clamps to the range 0 to maxValue and notifies no one. Unity's Slider clamps between
            // a settable minValue and maxValue and fires onValueChanged when the value changes.
            set { current = Mathf.Clamp(value, 0f, maxValue); }
        }
    }

    public class Toggle : Selectable { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    using System;
    using System.Linq;

    public struct Scene
    {
        public int buildIndex;
        public string name;
        public GameObject[] GetRootGameObjects() =>
            World.SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad).ToArray();
    }

    public static class SceneManager
    {
        internal static List<(string name, Action builder)> scenes = new List<(string, Action)>();
        static Scene active;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(int sceneBuildIndex) => World.pendingScene = scenes[sceneBuildIndex].name;
        public static void LoadScene(string sceneName) => World.pendingScene = sceneName;

        // Clears every object not kept on load, then runs the builder the host registered.
        internal static void Load(string sceneName)
        {
            int index = scenes.FindIndex(s => s.name == sceneName);
            foreach (GameObject go in World.SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad))
                World.DestroyObject(go);
            active = new Scene { buildIndex = index, name = sceneName };
            World.Build(scenes[index].builder);
        }

        internal static void Reset()
        {
            scenes = new List<(string, Action)>();
            active = new Scene();
        }
    }
}
