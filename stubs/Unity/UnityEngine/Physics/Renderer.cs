// Stand-in for Unity's Renderer and MeshRenderer: they hold materials and draw nothing. The
// materials getter swaps in per-renderer copies of materials it does not own yet, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] assigned = new Material[0];
        readonly HashSet<Material> instances = new HashSet<Material>();

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => (Material[])assigned.Clone(); set => assigned = (Material[])value.Clone(); }

        public Material[] materials
        {
            get
            {
                assigned = Array.ConvertAll(assigned, Own);
                return (Material[])assigned.Clone();
            }
            set => sharedMaterials = value;
        }

        /// <summary>The first material, as this renderer's own copy.</summary>
        public Material material
        {
            get
            {
                if (assigned.Length == 0) return null;
                var own = (Material[])assigned.Clone();
                own[0] = Own(own[0]);
                return (assigned = own)[0];
            }
        }

        Material Own(Material m)
        {
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }
}
