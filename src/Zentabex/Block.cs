using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// A ground block; its top takes the bright or the dark colour of the checkerboard.
    /// </summary>
    public class Block : MonoBehaviour
    {
        public MapNode mapNode;
        public Renderer topRenderer;
        public Color brightColor = Color.white;
        public Color darkColor = Color.black;

        public void SetBlockTopBrightColor()
        {
            topRenderer.material.color = brightColor;
        }

        public void SetBlockTopDarkColor()
        {
            topRenderer.material.color = darkColor;
        }
    }
}
