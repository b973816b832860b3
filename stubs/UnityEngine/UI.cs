// Stand-in for Unity's UI graphics and TextMeshPro texts: colours, images and text that the plugin
// reads and writes, with no layout or mesh.
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public Material material;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private string m_text;

        public string text
        {
            get => m_text;
            set => m_text = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        private void Awake()
        {
        }

        /// <summary>Called by the engine loop for each active text, as the canvas rebuilds it; there is no mesh here.</summary>
        internal void GenerateTextMesh()
        {
        }
    }
}
