// Stand-in for Unity's Instantiate: a deep copy of a GameObject hierarchy with its components' serialized fields;
// references to objects inside the copied hierarchy point into the copy. Assets (materials, meshes...) are copied whole.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null)
        {
            if ((object)original == null || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGO = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGO == null)
            {
                return original.CloneAsset();
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyHierarchy(sourceGO, map);
            copy.name = sourceGO.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, from.GetType(), map, 0);
                }
            }
            Transform t = copy.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
                if (worldPositionStays && position == null)
                {
                    Transform src = sourceGO.m_Transform;
                    t.position = src.position;
                    t.rotation = src.rotation;
                }
            }
            if (position != null)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            if (copy.activeInHierarchy)
            {
                Runtime.ActivationChanged(copy, true);
            }
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            Transform srcT = source.m_Transform;
            Transform t = srcT is RectTransform ? new RectTransform() : new Transform();
            GameObject go = new GameObject(source.name, t);
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            go.m_Placeholder = source.m_Placeholder;
            map[source] = go;
            map[srcT] = t;
            CopyFields(srcT, t, srcT.GetType(), map, 0);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                if (nc is Behaviour nb)
                {
                    nb.m_Enabled = ((Behaviour)c).m_Enabled;
                }
                if (nc is MonoBehaviour mb)
                {
                    Runtime.RegisterBehaviour(mb);
                }
                map[c] = nc;
            }
            foreach (Transform child in srcT.m_Children)
            {
                if (child.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyHierarchy(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = t;
                t.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        // Champs copiés : pour les scripts, ceux que Unity sérialise ; pour les composants du moteur, leur état.
        private static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    bool engine = t.Assembly == s_EngineAssembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (engine ? f.Name != "m_Parent" && f.Name != "m_Children" && f.Name != "m_GameObject" : !f.IsInitOnly && IsSerialized(f))
                        {
                            fields.Add(f);
                        }
                    }
                }
                FieldInfo[] result = fields.ToArray();
                s_Fields[type] = result;
                return result;
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(type))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value is passed on unchanged, so a null field of a serializable class stays
            // null in the clone, whereas Unity's serializer gives such a field a new instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (depth > 10 || value is Delegate)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            // Structs come back whole, so references inside them are not remapped into the copy as
            // Unity would do. Dictionaries and other System types that are not generic lists come
            // back as the same object, so clone and original share them, while Unity does not
            // serialize them and leaves the clone's field as its constructor and initializers set
            // it.
            if (type.IsValueType || !type.IsSerializable || type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return value;
            }
            // The clone takes the value's runtime type, while Unity without SerializeReference
            // rebuilds the value as the field's declared type, so a derived instance loses its
            // derived part there.
            object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (type.Assembly == s_EngineAssembly || IsSerialized(f))
                {
                    f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
                }
            }
            return clone;
        }
    }
}
