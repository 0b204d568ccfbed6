// Stand-in for Unity's colliders, camera rays and Physics.Raycast: rays are tested against the
// triangles of every active MeshCollider's mesh in world space (front faces, as Unity's default).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        Mesh mesh;

        /// <summary>The mesh of the GameObject's MeshFilter, taken on first use.</summary>
        public Mesh sharedMesh => mesh ??= GetComponent<MeshFilter>()?.sharedMesh;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>The first enabled camera on an active GameObject tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera") return camera;
                return null;
            }
        }

        /// <summary>Perspective ray through a screen point (pixels over Screen size), starting on the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * position.x / Screen.width - 1f) * tan * aspect, (2f * position.y / Screen.height - 1f) * tan, 1f);
            Vector3 direction = transform.rotation * local;
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }

    public struct Ray
    {
        Vector3 dir;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            dir = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>Index of the triangle in the mesh's whole triangle list.</summary>
        public int triangleIndex { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        /// <summary>The nearest hit on a front face of an active, enabled MeshCollider.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            bool found = false;
            Vector3 d = ray.direction, o = ray.origin;
            foreach (var collider in Object.FindObjectsOfType<MeshCollider>())
            {
                Mesh mesh = collider.sharedMesh;
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || mesh == null) continue;
                Matrix4x4 toWorld = collider.transform.localToWorldMatrix;
                var w = new Vector3[mesh.verts.Length];
                for (int i = 0; i < w.Length; i++) w[i] = toWorld.MultiplyPoint3x4(mesh.verts[i]);
                int start = 0;
                foreach (int[] sub in mesh.subMeshes)
                {
                    for (int i = 0; i + 2 < sub.Length; i += 3)
                    {
                        // Möller–Trumbore; det > 0 only for a front face (clockwise as seen by the ray).
                        Vector3 a = w[sub[i]], e1 = w[sub[i + 1]] - a, e2 = w[sub[i + 2]] - a;
                        Vector3 p = Vector3.Cross(d, e2);
                        float det = Vector3.Dot(e1, p);
                        if (det <= 0f) continue;
                        Vector3 s = o - a;
                        float u = Vector3.Dot(s, p) / det;
                        if (u < 0f || u > 1f) continue;
                        Vector3 q = Vector3.Cross(s, e1);
                        float v = Vector3.Dot(d, q) / det;
                        if (v < 0f || u + v > 1f) continue;
                        float t = Vector3.Dot(e2, q) / det;
                        if (t < 0f || (found && t >= hitInfo.distance)) continue;
                        found = true;
                        hitInfo = new RaycastHit
                        {
                            point = o + d * t, normal = Vector3.Cross(e1, e2).normalized, distance = t,
                            triangleIndex = (start + i) / 3, collider = collider
                        };
                    }
                    start += sub.Length;
                }
            }
            return found;
        }
    }

    public struct LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "transparent" };

        /// <summary>The layer's index, -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(layers, layerName);
    }
}
