// Stand-in for the Dynamic Decals package: a projection renderer holding a metallic projection
// (albedo texture and colour, glossiness, metallicity). Nothing is drawn.
using UnityEngine;

namespace LlockhamIndustries.Decals
{
    public class Projection : ScriptableObject
    {
        public void Update()
        {
        }

        public void UpdateProperties()
        {
        }
    }

    public class AlbedoProperty
    {
        public Texture Texture;
        public Color Color = Color.white;
    }

    public class MetallicProperty
    {
        public float Glossiness;
        public float Metallicity;
    }

    public class Metallic : Projection
    {
        public AlbedoProperty albedo = new AlbedoProperty();
        public MetallicProperty metallic = new MetallicProperty();
    }

    public class ProjectionRenderer : MonoBehaviour
    {
        public Projection Projection { get; set; }

        public void InitializeRenderer()
        {
        }

        public void UpdateProjection()
        {
        }
    }
}
