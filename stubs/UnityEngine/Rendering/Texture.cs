// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite and Font (Unity engine): blank art objects
// carrying a name and a size; a Texture2D's pixels are transparent unless set.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D() { }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public Color GetPixel(int x, int y)
        {
            if (_pixels == null || width <= 0 || height <= 0) return Color.clear;
            // Out-of-range coordinates are always clamped here, while Unity follows the texture's
            // wrap mode.
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return _pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            if (_pixels == null) _pixels = new Color[width * height];
            _pixels[y * width + x] = c;
        }
    }

    public class RenderTexture : Texture
    {
        public int depth;
        public TextureDimension dimension = TextureDimension.Tex2D;

        public RenderTexture() { }

        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public sealed class Sprite : Object
    {
    }

    public class Font : Object
    {
    }
}
