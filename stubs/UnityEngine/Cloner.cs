// Stand-in for the Unity engine: Instantiate. A hierarchy is cloned with its components; serialized field values are
// copied, and references into the copied hierarchy point at the copies, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || Attribute.IsDefined(f, typeof(SerializeField));
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // An object that is neither a game object nor a component gets every instance
                // field copied as it stands, serialized or not, with no deep copy. Unity's
                // Instantiate copies only serialized data.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (FieldInfo f in Fields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var added = new List<KeyValuePair<Component, Component>>();
            GameObject clone = null;
            Engine.Build(() =>
            {
                clone = CopyTree(source, map, added);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                foreach (var pair in added) CopyFields(pair.Key, pair.Value, map);
            });
            return original is GameObject ? clone : map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> added)
        {
            var g = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            g._activeSelf = source._activeSelf;
            g._placeholder = source._placeholder;
            map[source] = g;
            map[source.transform] = g.transform;
            var st = (RectTransform)source.transform;
            var gt = (RectTransform)g.transform;
            gt.localPosition = st.localPosition; gt.localScale = st.localScale; gt.localRotation = st.localRotation;
            gt.sizeDelta = st.sizeDelta; gt.pivot = st.pivot;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component copy = g.AddComponent(c.GetType());
                map[c] = copy;
                added.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform._children)
                CopyTree(child.gameObject, map, added).transform.SetParent(g.transform, false);
            return g;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // Engine components copy all their state; the game's own scripts copy their serialized fields.
        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            bool engine = source.GetType().Assembly == typeof(Cloner).Assembly;
            if (source is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(MonoBehaviour)) continue;
                if (engine ? f.IsInitOnly : !Serialized(f)) continue;
                f.SetValue(copy, Copy(f.GetValue(source), map, engine));
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, bool shallow)
        {
            if (value == null) return null;
            if (value is Object o) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType || shallow && !(value is Events.UnityEventBase)) return value;
            if (value is Array arr)
            {
                Array a = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) a.SetValue(Copy(arr.GetValue(i), map, false), i);
                return a;
            }
            if (value is IList list && type.IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (object item in list) l.Add(Copy(item, map, false));
                return l;
            }
            if (value is Events.UnityEventBase ev) return ev.Copy(t => t is Object to && map.TryGetValue(to, out Object m) ? m : t);
            // A value of a non-serializable class type is passed on by reference, so the clone
            // shares it with the original. Unity does not serialize such a field, so there the
            // clone keeps whatever value its own construction gave.
            if (!type.IsSerializable && !Attribute.IsDefined(type, typeof(SerializableAttribute))) return value;
            object copy = Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Fields(type)) if (!f.IsStatic && !f.IsInitOnly) f.SetValue(copy, Copy(f.GetValue(value), map, false));
            return copy;
        }
    }
}
