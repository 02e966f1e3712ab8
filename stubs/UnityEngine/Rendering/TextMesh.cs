// Stand-in for UnityEngine.TextMesh (not the real engine): the text and its look as data.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
