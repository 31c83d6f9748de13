// Stand-in for the Unity engine's Transform and RectTransform: a parent/child tree with a plain
// position, a size and the angles Rotate turns it by (they move nothing). No layout, anchors or
// scale; every GameObject holds a RectTransform.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public bool IsChildOf(Transform parent) => !(parent is null) && (ReferenceEquals(this, parent) || (!(m_Parent is null) && m_Parent.IsChildOf(parent)));
        public Vector3 localPosition { get; set; }
        // The angles Rotate has turned this transform by, in degrees.
        internal Vector3 m_EulerAngles;

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            m_EulerAngles = new Vector3((m_EulerAngles.x + xAngle) % 360f, (m_EulerAngles.y + yAngle) % 360f, (m_EulerAngles.z + zAngle) % 360f);

        public Vector3 position
        {
            get => m_Parent is null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent is null ? value : value - m_Parent.position;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves this branch under parent (null: to the root), then brings its behaviours in line with the new active state.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            for (Transform t = parent; !(t is null); t = t.m_Parent)
                if (ReferenceEquals(t, this)) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
            Vector3 world = position;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            if (worldPositionStays) position = world;
            GameObject.SyncTree(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        /// <summary>Centred on the pivot: x, y = -size / 2.</summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        /// <summary>Bottom-left, top-left, top-right, bottom-right around position.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 p = position;
            float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
            fourCornersArray[0] = new Vector3(p.x - w, p.y - h, p.z);
            fourCornersArray[1] = new Vector3(p.x - w, p.y + h, p.z);
            fourCornersArray[2] = new Vector3(p.x + w, p.y + h, p.z);
            fourCornersArray[3] = new Vector3(p.x + w, p.y - h, p.z);
        }
    }
}
