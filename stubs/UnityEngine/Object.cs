// Stand-in for the Unity engine: objects, components and the transform hierarchy. Positions are
// plain values; there is no renderer.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Clones the hierarchy with its components; references inside it point at the clones.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var clones = new Dictionary<Object, Object>();
            GameObject clone = original.CloneTree(clones);
            foreach (Object copy in clones.Values)
            {
                (copy as Component)?.Remap(clones);
            }
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent);
            Engine.Enable(clone);
            return clone;
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // No OnDestroy is called on the scripts of a destroyed object here, unlike Unity.
            Engine.destroyed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every object gets a RectTransform here, while Unity gives a plain Transform unless
            // the object is a UI element.
            transform = AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Activating runs Awake (the first time) and OnEnable at once on the scripts it shows.
        /// </summary>
        public void SetActive(bool value)
        {
            // Deactivating calls no OnDisable here, unlike Unity, and activating an object that is
            // already active runs nothing.
            bool wasActive = activeInHierarchy;
            active = value;
            if (!wasActive)
            {
                Engine.Enable(this);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(components.OfType<T>());
                foreach (Transform child in transform)
                {
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
                }
            }
            return found.ToArray();
        }

        internal GameObject CloneTree(Dictionary<Object, Object> clones)
        {
            var clone = new GameObject(name);
            clone.active = active;
            clones[this] = clone;
            clones[transform] = clone.transform;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            ((RectTransform)clone.transform).sizeDelta = ((RectTransform)transform).sizeDelta;
            foreach (Component component in components.Where(c => c != transform))
            {
                Component copy = component.Copy();
                copy.owner = clone;
                clone.components.Add(copy);
                clones[component] = copy;
            }
            foreach (Transform child in transform)
            {
                child.gameObject.CloneTree(clones).transform.SetParent(clone.transform);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        internal Component Copy()
        {
            return (Component)MemberwiseClone();
        }

        /// <summary>
        /// Points the fields of a clone at the cloned objects and gives it its own events.
        /// </summary>
        internal void Remap(Dictionary<Object, Object> clones)
        {
            for (System.Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                                                     System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(this);
                    if (value is Object target && clones.TryGetValue(target, out Object clone))
                    {
                        field.SetValue(this, clone);
                    }
                    else if (value is Events.UnityEventBase unityEvent)
                    {
                        field.SetValue(this, unityEvent.Clone());
                    }
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        /// <summary>
        /// The position is the local position, ignoring the parents' positions and scales, unlike
        /// Unity, where the world position combines the whole chain of parents.
        /// </summary>
        public Vector3 position
        {
            get => localPosition;
            set => localPosition = value;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            SetParent(parent);
        }

        public void Translate(Vector3 translation)
        {
            localPosition += translation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    /// <summary>
    /// This class has no enabled switch, unlike Unity's Behaviour, so every script on an active
    /// object gets its Start and Update calls.
    /// </summary>
    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Invocation(this, methodName, Time.time + time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invocation(this, methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            Engine.invokes.RemoveAll(i => i.target == this);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.target == this && i.method == methodName);
        }

        /// <summary>
        /// Calls a parameterless method by name; an exception is printed and the frame goes on.
        /// </summary>
        internal void Call(string methodName)
        {
            var method = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                                                         System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            try
            {
                method?.Invoke(this, null);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class ScriptableObject : Object
    {
    }
}
