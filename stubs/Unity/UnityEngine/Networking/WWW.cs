// Stand-in for Unity's UnityEngine.WWW, used by the scripts to read back files they cached:
// file:// URLs only, read at once, so the yield ends on the next poll.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            // "file:///" + an absolute path gives extra slashes; one leading slash stays.
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? "/" + url.Substring(7).TrimStart('/') : url;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e.Message; }
        }

        public byte[] bytes { get; } = Array.Empty<byte>();
        public string error { get; }
        public override bool keepWaiting => false;

        /// <summary>The bytes decoded as an image, a new texture on every read as in Unity; an 8x8
        /// texture when they are none.</summary>
        public Texture2D texture
        {
            get
            {
                var decoded = new Texture2D(2, 2);
                decoded.LoadImage(bytes);
                return decoded;
            }
        }

        public void Dispose() { }
    }
}
