// Stand-in for Unity's shaders and materials: a material records its shader, properties, keywords
// and render queue; nothing is drawn with them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The one shader object of that name (made on first use; no shader sources exist here).</summary>
        public static Shader Find(string name)
        {
            // Any name gives a shader in this stub, unlike Unity, whose Shader.Find returns null
            // for a name with no shader.
            if (!shaders.TryGetValue(name, out var shader)) shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        internal override Object CloneObject() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get => properties.TryGetValue("_Color", out var c) && c is Color color ? color : Color.white;
            set => properties["_Color"] = value;
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out var t) ? t as Texture : null;
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST.scale"] = value;
        public Vector2 GetTextureScale(string name) => properties.TryGetValue(name + "_ST.scale", out var s) && s is Vector2 v ? v : new Vector2(1f, 1f);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        /// <summary>Takes over the other material's properties and keywords.</summary>
        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties = new Dictionary<string, object>(mat.properties);
            keywords = new HashSet<string>(mat.keywords);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
