// Stand-in for the engine's UI types (UnityEngine.UI and the RectTransform and GUIText of
// UnityEngine): they keep the values the scripts set.
namespace UnityEngine
{
    public class RectTransform : Transform { }

    public class GUIText : Behaviour
    {
        public string text = "";
        public Material material = new Material(Shader.Find("GUI/Text Shader"));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
