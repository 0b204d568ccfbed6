/*
 * Pairs a Unity mesh with its materials and the MaterialData they came from. GetMaterialIdxByIndex
 * maps a position in the index buffer to the submesh that contains it.
 */
using UnityEngine;

namespace CyneLor.Three.Data
{
    public class RenderMesh
    {
        public bool isCloth;

        public string name;
        public string srcUrl;

        public Mesh mesh = new Mesh();
        public Material[] materials = new Material[0];
        public MaterialData[] materialDatas = new MaterialData[0];

        /// <summary>
        /// Scans the submeshes in order and returns the first whose range [start, start+count)
        /// holds index, or -1 if none does. With submesh 0 at 0..299 and submesh 1 at 300..449,
        /// index 320 gives 1 and index 450 gives -1.
        /// </summary>
        public int GetMaterialIdxByIndex(int index)
        {
            for (int idx = 0; idx < mesh.subMeshCount; idx++)
            {
                int sStart = (int)mesh.GetIndexStart(idx);
                int sCount = (int)mesh.GetIndexCount(idx);
                if (index >= sStart && (index - sStart) < sCount)
                {
                    return idx;
                }
            }
            return -1;
        }
    }
}
