// Stand-in for Unity's Transform: parent and children, local and world position, rotation and
// scale, and lookups by name (missing children are made as blank placeholders, see Engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localEuler = Vector3.zero;
        Vector3 m_localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                bool was = gameObject.activeInHierarchy;
                SetParentRaw(value);
                position = pos;
                rotation = rot;
                Vector3 ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                if (was != gameObject.activeInHierarchy)
                    Engine.Activate(gameObject, !was);
            }
        }

        static float Div(float a, float b)
        {
            return b == 0 ? a : a / b;
        }

        internal void SetParentRaw(Transform value)
        {
            if (m_parent != null)
                m_parent.m_children.Remove(this);
            else
                Engine.s_roots.Remove(gameObject);
            m_parent = value;
            if (value != null)
            {
                value.m_children.Add(this);
                gameObject.m_asset = value.gameObject.m_asset;
            }
            else if (!gameObject.m_asset)
                Engine.s_roots.Add(gameObject);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null)
                    t = t.m_parent;
                return t;
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a copy of the children taken when the loop starts, so reparenting inside
            // a foreach does not disturb it; Unity's enumerator reads the live child list by index
            // instead.
            return new List<Transform>(m_children).GetEnumerator();
        }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in t.m_children)
                    if (child.name == part && !child.m_destroyed)
                    {
                        next = child;
                        break;
                    }
                // Unity's Find returns null for a missing name, but this stub never does: each
                // missing path part gets a placeholder under the last transform found, and the
                // rest of the path continues below it.
                if (next == null)
                    next = Engine.Placeholder(part, t);
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set
            {
                m_localRotation = value;
                m_localEuler = value.eulerAngles;
            }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localEuler; }
            set
            {
                m_localEuler = value;
                m_localRotation = Quaternion.Euler(value);
            }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 local)
        {
            return position + rotation * Vector3.Scale(lossyScale, local);
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale;
            Vector3 p = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(dir);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }
    }
}
