// Stand-in for the Unity engine's rendering, animation, UI and events (namespaces UnityEngine,
// UnityEngine.UI, UnityEngine.Events), not Unity itself: nothing is drawn, the values are only
// kept; there is no art, so sprites and clips are blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : default;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public string sortingLayerName = "Default";
        public Material material { get; } = new Material();
    }

    public class Animation : Component
    {
        private string playing;

        /// <summary>
        /// Play stores any name, and IsPlaying stays true for it until another Play; Unity's Play
        /// returns a bool, fails for a clip the component lacks, and a clip stops playing when it
        /// ends.
        /// </summary>
        public void Play(string animation) => playing = animation;
        public bool IsPlaying(string name) => playing == name;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2>
    {
        private UnityAction<T0, T1, T2> calls;

        public void AddListener(UnityAction<T0, T1, T2> call) => calls += call;
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => calls?.Invoke(arg0, arg1, arg2);
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
    }
}
