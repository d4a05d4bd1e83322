// Stand-in for the engine's Object.Instantiate (UnityEngine): copies an object tree and its components' fields, pointing references inside the tree at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Field values: Objects inside the copied tree map to their copies, others stay; see KindOf for the rest.
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, typeof(Object), map);
                copy.name = original.name + "(Clone)";
                Messages.Call(copy, "Awake");
                Messages.Call(copy, "OnEnable");
                return copy;
            }

            var root = CopyTree(srcGo, map);
            root.isTemplate = true;
            foreach (var pair in map.ToArray())
                if (pair.Key is Component sc) CopyComponent(sc, (Component)pair.Value, map);

            var rt = root.transform;
            var st = srcGo.transform;
            if (parent == null || worldStays)
            {
                Vector3 scale = st.lossyScale;
                rt.position = st.position; rt.rotation = st.rotation; rt.localScale = scale;
            }
            if (parent != null) rt.SetParent(parent, worldStays);
            root.sceneHandle = parent != null ? parent.root.gameObject.sceneHandle : SceneManager.ActiveHandle;
            if (pos.HasValue) rt.position = pos.Value;
            if (rot.HasValue) rt.rotation = rot.Value;
            root.name = srcGo.name + "(Clone)";
            Host.ChangeActivation(root, () => root.isTemplate = false);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType());
            go.isTemplate = true;
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeFlag = src.activeFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.CreateComponent(c.GetType());
            foreach (var child in src.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.isTemplate = false;
                cc.transform.parentRef = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
                CopyFields(src, dst, typeof(Transform), map);
                return;
            }
            if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
            CopyFields(src, dst, src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : typeof(Component), map);
        }

        internal static void CopyFields(object src, object dst, Type stopAt, Dictionary<object, object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    object v = f.GetValue(src);
                    if (v != null && KindOf(v.GetType()) == Kind.Own) continue;
                    // Every instance field is copied unless its value is of the Own kind, so
                    // private and [NonSerialized] fields are copied too. Unity's Instantiate
                    // copies only serialized fields (public or [SerializeField]) and leaves the
                    // others as the new component's constructor and field initialisers set them.
                    f.SetValue(dst, Remap(v, map, depth));
                }
        }

        // A new object with its field initialisers run when it has a parameterless constructor.
        internal static object New(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        enum Kind { Value, Reference, Collection, Deep, Own }
        static readonly Dictionary<Type, Kind> kinds = new Dictionary<Type, Kind>();

        // Value: copied as is; Reference: an Object, mapped into the copy; Collection: array or List<T>, copied;
        // Deep: a [Serializable] class of the game (or a struct holding references), copied field by field;
        // Own: anything else the engine does not copy (Dictionary, delegates, plain classes): the copy keeps its own.
        static Kind KindOf(Type t)
        {
            if (kinds.TryGetValue(t, out var k)) return k;
            bool system = t.Assembly == typeof(object).Assembly || t.Assembly.GetName().Name.StartsWith("System");
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) k = Kind.Value;
            else if (typeof(Object).IsAssignableFrom(t)) k = Kind.Reference;
            else if (t.IsArray || IsList(t)) k = Kind.Collection;
            else if (t.IsValueType) k = !system && t.GetFields(Fields).Any(f => !f.FieldType.IsValueType || KindOf(f.FieldType) == Kind.Deep) ? Kind.Deep : Kind.Value;
            else if (!system && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)) k = Kind.Deep;
            else k = Kind.Own;
            return kinds[t] = k;
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object Remap(object v, Dictionary<object, object> map, int depth)
        {
            // A null field whose type is a [Serializable] class stays null in the copy here.
            // Unity's serializer gives such a field a new instance instead.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            var kind = KindOf(type);
            if (kind == Kind.Value || kind == Kind.Own || depth > 10) return v;
            // Each copied reference is recorded in map, so two fields that point to one
            // [Serializable] class instance still share a single copy. Unity's serializer copies
            // such a plain class inline for each field, so the clone gets separate instances.
            if (!type.IsValueType && map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[v] = copy;
                if (KindOf(type.GetElementType()) != Kind.Value)
                {
                    var index = new int[arr.Rank];
                    for (int i = 0; i < arr.Length; i++)
                    {
                        for (int d = arr.Rank - 1, rest = i; d >= 0; d--) { int len = arr.GetLength(d); index[d] = rest % len; rest /= len; }
                        copy.SetValue(Remap(arr.GetValue(index), map, depth + 1), index);
                    }
                }
                return copy;
            }
            if (v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type, list.Count);
                map[v] = copy;
                foreach (var item in list) copy.Add(Remap(item, map, depth + 1));
                return copy;
            }
            var deep = New(type);
            if (!type.IsValueType) map[v] = deep;
            CopyFields(v, deep, typeof(object), map, depth + 1);
            return deep;
        }
    }
}
