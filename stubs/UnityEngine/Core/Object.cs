// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with Unity's null semantics
// (a destroyed object equals null), Instantiate (cloning a GameObject with its children and its components'
// serialized fields), Destroy and the Find calls over live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal string m_Name = "";
        [NonSerialized] internal bool m_DontDestroyOnLoad;

        public Object() { live.Add(this); }

        public string name
        {
            get { return this is Component c && !(c.gameObject is null) ? c.gameObject.m_Name : m_Name; }
            set { if (this is Component c && !(c.gameObject is null)) c.gameObject.m_Name = value; else m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// The id here is the runtime's identity hash code, which two live objects can share; Unity
        /// gives every loaded object an instance ID that no other loaded object has.
        /// </summary>
        public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return o is null || o.m_Destroyed; }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return GetInstanceID(); }

        // ---- Find ----------------------------------------------------------------------------------------------------

        internal static bool IsFindable(Object o)
        {
            if (o.m_Destroyed) return false;
            if (o is Component c) return c.gameObject.activeInHierarchy;
            if (o is GameObject g) return g.activeInHierarchy;
            return true;
        }

        public static Object FindObjectOfType(Type type) { return live.FirstOrDefault(o => type.IsInstanceOfType(o) && IsFindable(o)); }
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            return live.FirstOrDefault(o => type.IsInstanceOfType(o) && (includeInactive ? !o.m_Destroyed : IsFindable(o)));
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return live.Where(o => type.IsInstanceOfType(o) && (includeInactive ? !o.m_Destroyed : IsFindable(o))).ToArray();
        }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            else if (target != null) target.m_DontDestroyOnLoad = true;
        }

        // ---- Destroy -------------------------------------------------------------------------------------------------

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so nothing is refused; Unity logs an
        /// error and keeps an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyHierarchy();
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component c) c.DestroyComponent();
            else { obj.OnObjectDestroyed(); obj.MarkDestroyed(); }
        }

        internal virtual void OnObjectDestroyed() { }

        internal void MarkDestroyed() { m_Destroyed = true; live.Remove(this); }

        // ---- Instantiate ---------------------------------------------------------------------------------------------

        public static Object Instantiate(Object original) { return CloneObject(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return CloneObject(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return CloneObject(original, parent, instantiateInWorldSpace);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Object clone = CloneObject(original, parent, false, (t) => { t.position = position; t.rotation = rotation; });
            return clone;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        static Object CloneObject(Object original, Transform parent, bool worldSpace, Action<Transform> place = null)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo is null)
            {
                // An object with no GameObject is copied with MemberwiseClone, so its lists,
                // arrays and other reference fields stay shared with the original and its
                // non-serialized fields keep their values; Unity copies such an object through its
                // serializer instead, giving the clone its own lists and arrays.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_Destroyed = false;
                copy.m_Name = original.m_Name + "(Clone)";
                live.Add(copy);
                if (copy is ScriptableObject so) so.SendCreated();
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject clone = sourceGo.CloneHierarchy(map);
            clone.m_Name = sourceGo.m_Name + "(Clone)";
            foreach (var pair in map) FieldCloner.CopyFields(pair.Key, pair.Value, map);
            if (parent != null) clone.transform.SetParentSilently(parent, worldSpace);
            place?.Invoke(clone.transform);
            if (clone.activeInHierarchy) clone.ActivateHierarchy();
            return original is GameObject ? (Object)clone : map[original];
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    /// <summary>Copies what Unity serializes (public and [SerializeField] fields) from an original to its clone,
    /// pointing references inside the cloned hierarchy at their clones.</summary>
    internal static class FieldCloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldsByType = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldsByType.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    list.Add(f);
                }
            }
            return fieldsByType[type] = list.ToArray();
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                if (Copy(f.GetValue(from), map, depth, out object value)) f.SetValue(to, value);
            }
        }

        static bool Copy(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null value stays null in the clone; Unity's serializer does not keep null for a
            // field whose type is a [Serializable] class of the game's own and gives the clone a
            // new instance there instead.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return true;
            if (value is Object o) { copy = map.TryGetValue(o, out var c) ? c : o; return true; }
            if (depth > 10) return false;
            Type type = value.GetType();
            if (value is Array array)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (Copy(array.GetValue(i), map, depth + 1, out object e)) result.SetValue(e, i);
                copy = result;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(Copy(item, map, depth + 1, out object e) ? e : null);
                copy = list;
                return true;
            }
            if (type.IsValueType) return true;
            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.IsAbstract) return false;
            object fresh;
            try { fresh = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { fresh = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
            CopyFields(value, fresh, map, depth + 1);
            copy = fresh;
            return true;
        }
    }
}
