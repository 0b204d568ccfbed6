// Stand-in for Unity's textures, sprites, render textures and Graphics.Blit. Texture2D decodes
// PNG/JPEG with StbImageSharp to learn its size; rendering records state and draws nothing.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { Default = 7 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size of a PNG or JPEG image; data it cannot decode gives 8x8 and false.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                return true;
            }
            catch (Exception)
            {
                width = height = 8;
                return false;
            }
        }

        /// <summary>Reads from RenderTexture.active, which holds nothing drawn.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => new RenderTexture { width = width, height = height };

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Draws nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect };
    }
}
