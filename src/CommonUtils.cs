/*
 * Static helpers shared by the other types. Prefab names are resolved through the current
 * ZNetScene, objects are shallow-copied or walked by reflection, and colliders are ordered by
 * distance. The JSON writer produces the format in which requirement lists are stored, which
 * SkyheimRequirement's JSON constructor reads back. Logging calls vanish, arguments included, from
 * builds without the DEBUG symbol.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using JSON = SimpleJSON.JSON;
using JSONNode = SimpleJSON.JSONNode;
using JSONArray = SimpleJSON.JSONArray;
using JSONClass = SimpleJSON.JSONObject;

public static class CommonUtils
{
    public static long PlayerID => Game.instance.GetPlayerProfile().GetPlayerID();
    
    [Conditional("DEBUG")]
    public static void Log(string str)
    {
        Debug.Log(str);
    }

    [Conditional("DEBUG")]
    public static void LogFields(object obj)
    {
        Type type = obj.GetType();
        FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
        foreach (FieldInfo field in fields)
        {
            string name = field.Name;
            object value = field.GetValue(obj);
            Log($"{type.Name}.{name} = {value}");
        }
    }

    /// <summary>
    /// Null when there is no scene, the name is null or empty, no prefab has that name, or the
    /// prefab lacks T.
    /// </summary>
    public static T ConvertPrefabReference<T>(string prefabReference) where T : Component
    {
        if (ZNetScene.instance && !string.IsNullOrEmpty(prefabReference))
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabReference);
            if (prefab != null)
                return prefab.GetComponent<T>();
        }

        return null;
    }
    
    public static GameObject ConvertPrefabReference(string prefabReference)
    {
        if (ZNetScene.instance && !string.IsNullOrEmpty(prefabReference))
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(prefabReference);
            return prefab;
        }

        return null;
    }

    public static T GetItemComponent<T>(ItemDrop.ItemData item) where T : Component
    {
        if (item == null || !item.m_dropPrefab)
            return null;
        
        return item.m_dropPrefab.GetComponent<T>();
    }

    public static T Clone<T>(T obj)
    {
        // Calls object.MemberwiseClone by reflection on the runtime type: a shallow copy, so
        // reference fields still point to the same objects.
        return (T) obj.GetType()
            .GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(obj, null);
    }

    public static T Get<T>(this IDictionary dict, string key, T defaultValue = default)
    {
        // Missing keys yield defaultValue; present values go through Convert.ChangeType, which
        // throws if they cannot convert, e.g. the string "abc" as int.
        return dict.Contains(key) ? (T) Convert.ChangeType(dict[key], typeof(T)) : defaultValue;
    }
    
    [Serializable]
    public class SerializableWrapper<T>
    {
        public T Value;

        public SerializableWrapper(T v)
        {
            Value = v;
        }
    }

    public struct DistanceSort : IComparer<Collider>
    {
        private Vector3 _target;
        public DistanceSort(Vector3 target) { _target = target; }

        public int Compare(Collider a, Collider b)
        {
            Vector3 position1 = a.transform.position, position2 = b.transform.position;
            // Orders by ascending distance to the target point, e.g. colliders 5 and 2 units away
            // sort as 2, then 5.
            return Vector3.Distance(position1, _target).CompareTo(Vector3.Distance(position2, _target));
        }
    }

    public static JSONNode ToJSON<T>(T obj)
    {
        // Cases are tried in order. Anything implementing IList becomes an array of converted
        // elements, and it is tested first because a List is also a class. Other classes except
        // string become an object keyed by public field names. Everything else, strings included,
        // goes through the JSONNode implicit operator for its exact runtime type, and Invoke fails
        // if no such operator exists.
        Type t = obj.GetType();
        
        // serialize list
        if (obj is IList list)
        {
            JSONArray arr = new JSONArray();
            foreach (object o in list)
            {
                arr.Add(CommonUtils.ToJSON(o));
            }
            return arr;
        }
        
        // serialize c# class
        if (t.IsClass && !(obj is string))
        {
            JSONClass cls = new JSONClass();
            foreach (FieldInfo field in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                cls.Add(field.Name, CommonUtils.ToJSON(field.GetValue(obj)));
            }

            return cls;
        }
        
        // use implicit cast
        return (JSONNode) typeof(JSONNode).GetMethod("op_Implicit", new []{obj.GetType()}).Invoke(null, new object[]{obj});
    }
    
}
