using System.Drawing;

namespace GLUtils
{
    /// <summary>
    /// A bitmap that GLScreen.LoadTextures uploads, and the name that GLObject.Texture gives it.
    /// </summary>
    public class GLTexture
    {
        public string Name;
        public Bitmap Texture;

        public GLTexture(string name, Bitmap texture)
        {
            Name = name;
            Texture = texture;
        }
    }
}
