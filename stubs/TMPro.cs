// Stand-in for TextMesh Pro (namespace TMPro), not TextMesh Pro itself: a text that is only kept.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}
