// Part of the Unity stand-in (Unity's Instantiate, not available here): deep-clones a GameObject hierarchy. Components
// are made with Activator (field initializers run), then fields are copied: serialized fields for game types, all
// instance fields for stand-in types. Arrays, List<T>, dictionaries and [Serializable] (or stand-in) plain classes are
// copied deeply; references to objects of the cloned hierarchy, and delegates bound to them, point to the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Deep-copies a single object, or a GameObject and its whole hierarchy, by reflection.
    /// Instantiate first has CloneTree build every GameObject, Transform and component of the copy,
    /// recording each original-to-clone pair in one reference-keyed map. Only after the whole tree
    /// exists are the fields copied, so a reference to any object of the hierarchy resolves to its
    /// clone through that map. CopyValue recurses through structs, arrays, lists, dictionaries and
    /// plain classes, and registers each copy in the map before filling it, so shared or cyclic
    /// references stay shared in the copy. Anything it does not copy, including anything nested
    /// more than ten levels deep, comes back as the same reference. The field lists and the struct
    /// checks are cached per type in static dictionaries.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly s_stubs = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_copyFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_structHasRefs = new Dictionary<Type, bool>();
        private const BindingFlags kDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject srcGo = original as GameObject ?? (comp != null ? comp.m_gameObject : null);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            List<Component> pairs = new List<Component>();
            GameObject root = CloneTree(srcGo, null, map, pairs);
            for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
            root.m_name = srcGo.m_name + "(Clone)";
            if (placed)
            {
                root.m_transform.m_localPosition = position;
                root.m_transform.m_localRotation = rotation;
            }
            if (root.activeInHierarchy) EngineLoop.PropagateActive(root, true, true);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(src.m_name, src.m_transform is RectTransform);
            go.m_activeSelf = src.m_activeSelf;
            go.m_tag = src.m_tag;
            go.m_layer = src.m_layer;
            Transform st = src.m_transform, dt = go.m_transform;
            dt.m_localPosition = st.m_localPosition;
            dt.m_localRotation = st.m_localRotation;
            dt.m_localScale = st.m_localScale;
            RectTransform srt = st as RectTransform;
            // Apart from the local position, rotation and scale, only sizeDelta is carried over
            // from a RectTransform here, unlike Unity, whose clone also keeps the anchors and
            // pivot.
            if (srt != null) ((RectTransform)dt).m_sizeDelta = srt.m_sizeDelta;
            if (parent != null)
            {
                dt.m_parent = parent;
                parent.m_children.Add(dt);
            }
            map[src] = go;
            map[st] = dt;
            pairs.Add(st);
            pairs.Add(dt);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)copy).m_enabled = b.m_enabled;
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null) EngineLoop.s_behaviours.Add(mb);
                map[c] = copy;
                pairs.Add(c);
                pairs.Add(copy);
            }
            foreach (Transform child in st.m_children) CloneTree(child.m_gameObject, dt, map, pairs);
            return go;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in CopyableFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type) return v;
            Delegate d = v as Delegate;
            if (d != null) return Rebind(d, map);
            if (t.IsValueType)
            {
                if (!StructHasRefs(t) || depth > 10) return v;
                object copy = RuntimeHelpers.GetObjectValue(v);
                foreach (FieldInfo f in CopyableFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            if (map.TryGetValue(v, out mapped)) return mapped;
            if (depth > 10) return v;
            Array array = v as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                map[v] = copy;
                if (array.Rank == 1)
                {
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object item in (IList)v) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (DictionaryEntry e in (IDictionary)v) copy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            if (IsPlainCopiedClass(t))
            {
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                foreach (FieldInfo f in CopyableFields(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }

        /// <summary>Each call of the delegate whose target is an object of the cloned hierarchy is bound to the clone's counterpart.</summary>
        private static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            bool changed = false;
            foreach (Delegate one in d.GetInvocationList())
            {
                object target;
                Delegate bound = one;
                if (one.Target != null && map.TryGetValue(one.Target, out target) && one.Target is Object)
                {
                    bound = Delegate.CreateDelegate(one.GetType(), target, one.Method);
                    changed = true;
                }
                result = Delegate.Combine(result, bound);
            }
            return changed ? result : d;
        }

        private static bool IsPlainCopiedClass(Type t)
        {
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.Assembly == s_stubs) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(t);
        }

        private static bool IsSystemType(Type t)
        {
            return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.") || t.Namespace.StartsWith("Microsoft."));
        }

        private static bool StructHasRefs(Type t)
        {
            bool has;
            if (s_structHasRefs.TryGetValue(t, out has)) return has;
            s_structHasRefs[t] = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (!ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && StructHasRefs(ft))) { has = true; break; }
            }
            s_structHasRefs[t] = has;
            return has;
        }

        /// <summary>The fields an Instantiate copies, base classes first: every instance field of stand-in types (the
        /// core's own bookkeeping aside), the serialized ones of game types.</summary>
        private static FieldInfo[] CopyableFields(Type type)
        {
            FieldInfo[] fields;
            if (s_copyFields.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            List<Type> levels = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType) levels.Insert(0, t);
            foreach (Type t in levels)
            {
                foreach (FieldInfo f in t.GetFields(kDeclared))
                {
                    if (t.Assembly == s_stubs ? !f.IsLiteral : IsSerializedField(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_copyFields[type] = fields;
            return fields;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
        }

        /// <summary>The fields Unity serialises, base classes first: public (not [NonSerialized]) or [SerializeField],
        /// not static or readonly, of a type Unity can serialise.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (s_serializedFields.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            List<Type> levels = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) levels.Insert(0, t);
            foreach (Type t in levels)
            {
                foreach (FieldInfo f in t.GetFields(kDeclared))
                {
                    if (IsSerializedField(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_serializedFields[type] = fields;
            return fields;
        }

        private static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        private static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (depth < 2 && t.IsArray && t.GetArrayRank() == 1) return IsSerializableType(t.GetElementType(), depth + 1);
            if (depth < 2 && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.IsValueType) return t.Assembly == s_stubs || ((t.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(t));
            if (t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            return IsPlainCopiedClass(t);
        }
    }
}
