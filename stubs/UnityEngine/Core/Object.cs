// Stand-in for UnityEngine.Object: the base of everything the engine owns, with Unity's "destroyed equals null" rule,
// Instantiate (deep clone of a hierarchy), Destroy at frame end, and the scene searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int s_NextInstanceID;
        private int m_InstanceID;
        private string m_Name = "";
        internal bool m_Destroyed;

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            m_InstanceID = ++s_NextInstanceID;
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        internal void RenewInstanceID()
        {
            m_InstanceID = ++s_NextInstanceID;
        }

        // Copie d'un asset (matériau, mesh, texture...) pour Instantiate.
        internal virtual Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.RenewInstanceID();
            copy.m_Destroyed = false;
            return copy;
        }

        public override string ToString()
        {
            return (this ? name : "null") + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, other as Object);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull)
            {
                return true;
            }
            if (rhsNull)
            {
                return lhs.m_Destroyed;
            }
            if (lhsNull)
            {
                return rhs.m_Destroyed;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareBaseObjects(exists, null);
        }

        public static void Destroy(Object obj)
        {
            Runtime.Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Runtime.Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Runtime.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // This stub ignores allowDestroyingAssets, while Unity refuses to destroy an asset
            // unless that flag is true.
            Runtime.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component c)
            {
                go = c.gameObject;
            }
            if (go != null)
            {
                // In this stub an object anywhere in a hierarchy marks its root, while Unity
                // applies DontDestroyOnLoad only to root objects and their components and logs a
                // warning for a child.
                go.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            Object[] all = Runtime.FindObjects(typeof(T), includeInactive);
            return all.Length > 0 ? (T)all[0] : null;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = Runtime.FindObjects(type, false);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            Object[] all = Runtime.FindObjects(typeof(T), includeInactive);
            T[] result = new T[all.Length];
            Array.Copy(all, result, all.Length);
            return result;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Runtime.FindObjects(type, false);
        }
    }
}
