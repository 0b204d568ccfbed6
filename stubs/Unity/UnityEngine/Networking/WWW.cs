// Stand-in for Unity's UnityEngine.WWW, used by the scripts to read back files they cached:
// file:// URLs only, read at once, so the yield ends on the next poll.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        Texture2D decoded;

        public WWW(string url)
        {
            this.url = url;
            // "file:///" + an absolute path gives extra slashes; one leading slash stays.
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? "/" + url.Substring(7).TrimStart('/') : url;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e.Message; }
        }

        public string url { get; }
        public byte[] bytes { get; } = Array.Empty<byte>();
        public string error { get; }
        public string text => Encoding.UTF8.GetString(bytes);
        public bool isDone => true;
        public override bool keepWaiting => false;

        /// <summary>The bytes decoded as an image; an 8x8 texture when they are none.</summary>
        public Texture2D texture
        {
            get
            {
                if (decoded == null)
                {
                    decoded = new Texture2D(2, 2);
                    decoded.LoadImage(bytes);
                }
                return decoded;
            }
        }

        public void Dispose() { }
    }
}
