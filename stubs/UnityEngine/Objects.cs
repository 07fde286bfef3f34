// Stand-in for the Unity engine (not Unity itself): objects, components and the transform tree
// that MultiplyChannel calls, written for this project. A host drives it by SendMessage.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None,
        DontSave
    }

    public class Object
    {
        internal bool m_destroyed;

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// A destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Clones the object with copies of its components; its children are not cloned.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            // Unity's Instantiate also copies the children and points references inside the copied
            // hierarchy at the copies. Here only the object is copied, each component shallowly,
            // so the copies' reference fields keep pointing at the original's objects.
            return original.Clone();
        }

        /// <summary>
        /// Destroys the object at once; a GameObject takes its components and children with it.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            // Only flags are set here, and no OnDisable or OnDestroy is sent. A destroyed
            // component stays in its object's list and still gets SendMessage calls, whereas Unity
            // sends those messages and removes the component.
            obj.m_destroyed = true;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                go.transform.SetParent(null, false);
                foreach (Component component in go.GetComponentsInChildren<Component>())
                {
                    component.m_destroyed = true;
                    component.gameObject.m_destroyed = true;
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform
        {
            get { return (Transform)m_components[0]; }
        }

        /// <summary>
        /// Adds the component and runs its Awake at once.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in m_components)
            {
                if (component is T)
                {
                    return (T)component;
                }
            }
            return null;
        }

        /// <summary>
        /// This object's components of type T, then its children's, depth first in child order.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        /// <summary>
        /// Calls the method of that name, whatever its access, on each component that has one.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A message that no component handles is ignored here; Unity's SendMessage logs an
            // error by default when there is no receiver.
            foreach (Component component in m_components.ToArray())
            {
                component.Invoke(methodName);
            }
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name + "(Clone)");
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in m_components)
            {
                if (!(component is Transform))
                {
                    copy.Attach(component.CloneFor(copy));
                }
            }
            return copy;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            // Only Awake is sent here; Unity's AddComponent also calls OnEnable on an enabled
            // behaviour.
            component.Invoke("Awake");
        }

        private void Collect<T>(List<T> found) where T : Component
        {
            foreach (Component component in m_components)
            {
                if (component is T)
                {
                    found.Add((T)component);
                }
            }
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.Collect(found);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        internal Component CloneFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }

        internal void Invoke(string methodName)
        {
            for (System.Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// Keeps a parent and its children; world values are worked out through the parents.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return m_parent; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.PointToWorld(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.PointToLocal(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
            // Only world position and rotation are kept here; Unity with worldPositionStays also
            // adjusts localScale to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        private Vector3 PointToWorld(Vector3 p)
        {
            p = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_parent == null ? p : m_parent.PointToWorld(p);
        }

        private Vector3 PointToLocal(Vector3 p)
        {
            if (m_parent != null)
            {
                p = m_parent.PointToLocal(p);
            }
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }
}
