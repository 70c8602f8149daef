// Stand-in of the engine's Object (the engine is not available here): a destroyed object compares
// equal to null, Instantiate copies a whole GameObject tree with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool isDestroyed;
        string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o)
        {
            return o is null || o.isDestroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other is null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }

        /// <summary>
        /// A GameObject or Component is copied with its whole child tree: every component is a new
        /// instance with its serialized fields copied, and references into the copied tree point at
        /// the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and Components can be copied in this stub, and any other Object
            // throws here, while Unity's Instantiate also copies other objects such as
            // ScriptableObjects.
            if (source == null)
            {
                throw new ArgumentException("Only GameObjects and Components can be instantiated here.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    SerializedCopy.CopyFields(from, pair.Value, map);
                }
            }
            copy.transform.CopyLocalFrom(source.transform);
            if (parent != null)
            {
                copy.transform.SetParentInternal(parent, false);
                if (worldPositionStays)
                {
                    copy.transform.position = source.transform.position;
                    copy.transform.rotation = source.transform.rotation;
                }
            }
            else
            {
                copy.transform.position = source.transform.position;
                copy.transform.rotation = source.transform.rotation;
                Host.AddRoot(copy, SceneManagement.SceneManager.GetActiveScene().handle);
            }
            if (copy.activeInHierarchy)
            {
                Host.Activate(copy);
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.CopyLocalFrom(source.transform);
            foreach (var component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                map[component] = copy.AddComponentInternal(component.GetType());
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentInternal(copy.transform, false);
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Host.DestroyLater(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                Host.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A non-root object is ignored with no message in this stub, while Unity logs a
            // warning that DontDestroyOnLoad only works for root GameObjects.
            if (go != null && go.transform.parent == null)
            {
                Host.MoveRoot(go, Host.DontDestroyOnLoadScene);
            }
        }

        public static T FindObjectOfType<T>()
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T FindAnyObjectByType<T>()
        {
            return FindObjectOfType<T>();
        }

        /// <summary>
        /// Components of active objects in every loaded scene, in hierarchy order. Prefab assets are
        /// not in a scene and are never found.
        /// </summary>
        public static T[] FindObjectsOfType<T>()
        {
            var found = new List<T>();
            foreach (var root in Host.AllRoots())
            {
                foreach (var c in root.GetComponentsInChildren<Component>())
                {
                    if (c is T t)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }
    }

    /// <summary>
    /// The engine's serialization rules as Instantiate uses them: public or [SerializeField] fields
    /// that are not static, const, readonly or [NonSerialized], of a serializable type.
    /// </summary>
    internal static class SerializedCopy
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (!fieldCache.TryGetValue(type, out var fields))
                {
                    var list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
                            {
                                continue;
                            }
                            if (IsSerializable(f.FieldType))
                            {
                                list.Add(f);
                            }
                        }
                    }
                    fields = list.ToArray();
                    fieldCache[type] = fields;
                }
                return fields;
            }
        }

        static bool IsSerializable(Type type)
        {
            // Nested collections such as int[][] or List<List<int>> pass this check in this stub,
            // while Unity's serializer skips fields of such types.
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsInterface && !type.IsGenericTypeDefinition);
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                // A null value stays null in the copy in this stub; Unity's serializer gives a
                // null field of a plain serializable class a new instance rather than keeping
                // null.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
