// Stand-in for Unity's Transform and RectTransform: a parent, children and local values; a world
// position is the parent's position plus the local one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [NonSerialized] private Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return ReferenceEquals(m_parent, null) ? this : m_parent.root; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            bool was = gameObject.activeInHierarchy;
            if (ReferenceEquals(p, null))
                gameObject.scene = gameObject.Scene;
            if (!ReferenceEquals(m_parent, null))
                m_parent.children.Remove(this);
            m_parent = p;
            if (!ReferenceEquals(p, null))
                p.children.Add(this);
            if (worldPositionStays)
                position = world;
            Host.ActiveChanged(gameObject, was);
        }

        public Vector3 position
        {
            // A parent's rotation and scale do not enter, unlike Unity, where they turn and scale
            // the local offset.
            get { return ReferenceEquals(m_parent, null) ? localPosition : m_parent.position + localPosition; }
            set { localPosition = ReferenceEquals(m_parent, null) ? value : value - m_parent.position; }
        }

        public Quaternion rotation
        {
            get { return Quaternion.Euler(localEulerAngles.x, localEulerAngles.y, localEulerAngles.z); }
            set { localEulerAngles = value.eulerAngles; }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100, 100);
    }
}
