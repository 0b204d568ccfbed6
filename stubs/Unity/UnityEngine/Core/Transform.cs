// Stand-in for Unity's Transform and RectTransform: the hierarchy, local and world placement, and
// a rect whose size is sizeDelta (anchors are kept together, so anchoredPosition is the local x, y).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// World placement is recomputed on each read by multiplying local TRS matrices up the parent
    /// chain. The parent link and the children list, or Player's root list for an object with no
    /// parent, are kept in step by Detach and Attach, which SetParent calls in that order before
    /// restoring the world placement and calling Player.SyncTree.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
            set => m_LocalPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves under p; with worldPositionStays the world placement is kept, else the local one.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            for (var a = p; a != null; a = a.parentTransform) if (a == this) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Detach();
            Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Player.SyncTree(gameObject);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        internal void Detach()
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Player.roots.Remove(gameObject);
            parentTransform = null;
        }

        internal void Attach(Transform p)
        {
            parentTransform = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.isAsset) Player.roots.Add(gameObject);
        }

        /// <summary>The descendant at a path of child names ("a/b"), inactive ones included.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetAsLastSibling()
        {
            if (parentTransform != null) { parentTransform.children.Remove(this); parentTransform.children.Add(this); }
            else if (Player.roots.Remove(gameObject)) Player.roots.Add(gameObject);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition { get => m_LocalPosition; set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        public Vector3 anchoredPosition3D { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Rect rect => new Rect(-pivot.x * m_SizeDelta.x, -pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size) => m_SizeDelta[(int)axis] = size;
    }
}
