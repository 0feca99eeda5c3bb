// Stand-in for Unity's serialization and asset bundles. A bundle here is a JSON text:
// {"assets": [asset, ...]}, where an asset is
//   {"type": "GameObject", "name": ..., "layer": name or number, "active": bool,
//    "components": [{"type": ..., "fields": {...}}], "children": [GameObject without "type"]}
// or {"type": <ScriptableObject or Sprite type>, "name": ..., "fields": {...}}.
// Field values: numbers, strings, booleans, enum names, arrays (also for Vector2/3, Quaternion,
// Color), objects for [Serializable] classes, and {"ref": "asset"}, {"ref": "asset/child/path"}
// or {"ref": "./child/path"} (inside the prefab being read) for references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    internal static class Serializer
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        public static FieldInfo[] Fields(Type type)
        {
            if (!s_fields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType)));
                }
                s_fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsGenericType);
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var field in Fields(from.GetType()))
            {
                field.SetValue(to, Copy(field.GetValue(from), map, depth));
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(Copy(array.GetValue(i), map, depth), i);
                    }
                    return copy;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Copy(item, map, depth));
                    }
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType || type == typeof(string) || depth > 10)
            {
                return value;
            }
            var instance = New(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }

        public static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
        }
    }

    public class AssetBundle : Object
    {
        private readonly List<Object> m_assets = new List<Object>();
        private readonly List<(object target, JsonElement fields, GameObject prefab)> m_pending = new List<(object, JsonElement, GameObject)>();
        private static Dictionary<string, Type> s_types;

        /// <summary>
        /// Text that is not valid JSON, or that lacks the expected properties, throws here, whereas
        /// Unity's LoadFromStream returns null for a bundle it cannot load.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var doc = JsonDocument.Parse(stream))
            {
                foreach (var asset in doc.RootElement.GetProperty("assets").EnumerateArray())
                {
                    bundle.Create(asset);
                }
                foreach (var (target, fields, prefab) in bundle.m_pending)
                {
                    bundle.Fill(target, fields, prefab);
                }
            }
            foreach (var receiver in bundle.m_pending.Select(x => x.target).OfType<ISerializationCallbackReceiver>())
            {
                receiver.OnAfterDeserialize();
            }
            bundle.m_pending.Clear();
            return bundle;
        }

        public Object[] LoadAllAssets() => m_assets.ToArray();

        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (var asset in m_assets.Where(x => x.name == name))
            {
                if (asset is T t)
                {
                    return t;
                }
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) && go.GetComponent<T>() is T c)
                {
                    return c;
                }
            }
            return null;
        }

        private static Type FindType(string name)
        {
            if (s_types == null)
            {
                s_types = new Dictionary<string, Type>();
                foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes).Where(typeof(Object).IsAssignableFrom))
                {
                    s_types[type.FullName] = type;
                    if (!s_types.ContainsKey(type.Name))
                    {
                        s_types[type.Name] = type;
                    }
                }
            }
            return s_types.TryGetValue(name, out var found) ? found : throw new InvalidDataException("Unknown asset type " + name);
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private void Create(JsonElement asset)
        {
            string typeName = asset.GetProperty("type").GetString();
            Object obj;
            if (typeName == "GameObject")
            {
                obj = CreateGameObject(asset, null, null);
            }
            else
            {
                var type = FindType(typeName);
                obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Serializer.New(type);
                if (asset.TryGetProperty("fields", out var fields))
                {
                    m_pending.Add((obj, fields, null));
                }
            }
            obj.name = asset.GetProperty("name").GetString();
            m_assets.Add(obj);
        }

        private GameObject CreateGameObject(JsonElement element, Transform parent, GameObject prefab)
        {
            var go = new GameObject(element.GetProperty("name").GetString(), false);
            prefab = prefab ?? go;
            go.transform.SetParent(parent, false);
            if (element.TryGetProperty("layer", out var layer))
            {
                go.layer = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
            }
            if (element.TryGetProperty("active", out var active))
            {
                go.m_activeSelf = active.GetBoolean();
            }
            foreach (var component in Items(element, "components"))
            {
                var type = FindType(component.GetProperty("type").GetString());
                var added = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                if (component.TryGetProperty("fields", out var fields))
                {
                    m_pending.Add((added, fields, prefab));
                }
            }
            foreach (var child in Items(element, "children"))
            {
                CreateGameObject(child, go.transform, prefab);
            }
            return go;
        }

        private static IEnumerable<JsonElement> Items(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out var items) ? items.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        private void Fill(object target, JsonElement fields, GameObject prefab)
        {
            var type = target.GetType();
            foreach (var property in fields.EnumerateObject())
            {
                if (target is Transform transform)
                {
                    SetTransform(transform, property);
                    continue;
                }
                // A field name that the type lacks throws here, whereas Unity drops serialized
                // data that matches no field.
                var field = Serializer.Fields(type).FirstOrDefault(f => f.Name == property.Name)
                    ?? throw new InvalidDataException($"{type.Name} has no serialized field {property.Name}");
                field.SetValue(target, Read(property.Value, field.FieldType, field.GetValue(target), prefab));
            }
        }

        private static void SetTransform(Transform transform, JsonProperty property)
        {
            var value = property.Value.EnumerateArray().Select(x => x.GetSingle()).ToArray();
            switch (property.Name)
            {
                case "localPosition": transform.localPosition = new Vector3(value[0], value[1], value[2]); break;
                case "localEulerAngles": transform.localRotation = Quaternion.Euler(value[0], value[1], value[2]); break;
                case "localScale": transform.localScale = new Vector3(value[0], value[1], value[2]); break;
                case "anchoredPosition": ((RectTransform)transform).anchoredPosition = new Vector2(value[0], value[1]); break;
                default: throw new InvalidDataException("Unknown transform field " + property.Name);
            }
        }

        private object Read(JsonElement value, Type type, object existing, GameObject prefab)
        {
            if (value.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString()) : Enum.ToObject(type, value.GetInt32());
            }
            if (type == typeof(string))
            {
                return value.GetString();
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False ? value.GetBoolean() : (object)value.GetDouble(), type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return Resolve(value.GetProperty("ref").GetString(), type, prefab);
            }
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Quaternion) || type == typeof(Color))
            {
                var f = value.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                return type == typeof(Vector2) ? new Vector2(f[0], f[1]) : type == typeof(Vector3) ? new Vector3(f[0], f[1], f[2])
                    : type == typeof(Quaternion) ? (object)new Quaternion(f[0], f[1], f[2], f[3]) : new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = value.EnumerateArray().Select(x => Read(x, elementType, null, prefab)).ToList();
                var array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            var instance = existing ?? Serializer.New(type);
            Fill(instance, value, prefab);
            return instance;
        }

        private Object Resolve(string reference, Type type, GameObject prefab)
        {
            Object found;
            if (reference.StartsWith("./") || reference == ".")
            {
                found = reference == "." ? prefab.transform : prefab.transform.Find(reference.Substring(2));
            }
            else
            {
                var parts = reference.Split(new[] { '/' }, 2);
                found = m_assets.FirstOrDefault(x => x.name == parts[0]);
                if (parts.Length > 1)
                {
                    found = (found as GameObject)?.transform.Find(parts[1]);
                }
            }
            if (found is Transform t && type != typeof(Transform) && type != typeof(RectTransform))
            {
                found = t.gameObject;
            }
            if (found is GameObject go && typeof(Component).IsAssignableFrom(type))
            {
                found = go.GetComponent(type);
            }
            // An unresolved reference throws here, whereas Unity leaves a reference it cannot
            // resolve as null.
            return found ?? throw new InvalidDataException($"Bundle reference {reference} not found as {type.Name}");
        }
    }
}
