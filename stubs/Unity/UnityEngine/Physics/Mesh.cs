// Stand-in for Unity's Mesh, CombineInstance, Bounds and MeshFilter: vertex data and sub-meshes
// whose index lists follow one another in one triangle list.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        internal Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        internal List<int[]> subMeshes = new List<int[]>();

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public Bounds bounds { get; set; }

        /// <summary>Every sub-mesh's indices in order; setting makes one sub-mesh.</summary>
        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            set { subMeshes = new List<int[]> { (int[])value.Clone() }; RecalculateBounds(); }
        }

        public int subMeshCount => subMeshes.Count;

        public uint GetIndexStart(int submesh) => (uint)subMeshes.Take(submesh).Sum(t => t.Length);
        public uint GetIndexCount(int submesh) => (uint)subMeshes[submesh].Length;

        /// <summary>Replaces this mesh with the instances' first sub-meshes, one sub-mesh each unless merged.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var parts = combine.Where(c => c.mesh != null).ToList();
            bool withNormals = parts.Any(c => c.mesh.norms.Length > 0), withUv = parts.Any(c => c.mesh.uvs.Length > 0);
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var uv = new List<Vector2>();
            var subs = new List<int[]>();
            foreach (var c in parts)
            {
                Mesh m = c.mesh;
                int first = v.Count;
                v.AddRange(m.verts.Select(p => useMatrices ? c.transform.MultiplyPoint3x4(p) : p));
                if (withNormals)
                    n.AddRange(Enumerable.Range(0, m.verts.Length).Select(i => i >= m.norms.Length ? new Vector3(0, 0, 0)
                        : useMatrices ? c.transform.MultiplyVector(m.norms[i]).normalized : m.norms[i]));
                if (withUv)
                    uv.AddRange(Enumerable.Range(0, m.verts.Length).Select(i => i < m.uvs.Length ? m.uvs[i] : new Vector2(0, 0)));
                subs.Add(m.subMeshes.Count == 0 ? new int[0] : m.subMeshes[0].Select(i => i + first).ToArray());
            }
            verts = v.ToArray();
            norms = n.ToArray();
            uvs = uv.ToArray();
            subMeshes = mergeSubMeshes ? new List<int[]> { subs.SelectMany(t => t).ToArray() } : subs;
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], new Vector3(0, 0, 0));
            foreach (var p in verts) b.Encapsulate(p);
            bounds = b;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z));
            hi = new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z));
            extents = (hi - lo) * 0.5f;
            center = lo + extents;
        }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Gives the shared mesh itself, unlike Unity's MeshFilter.mesh, which makes the filter its
        /// own copy on first read; here, edits made through mesh also change every other user of
        /// sharedMesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
