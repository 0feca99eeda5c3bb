/*
 * Attributes that attach a name string or a Type to a serialized field; each stores its
 * constructor argument in a property with a non-public setter for later inspection.
 */
using System;
using UnityEngine;

public class NameAttribute : PropertyAttribute
{
    public string Name { get; private set; }

    public NameAttribute(string name)
    {
        Name = name;
    }
}

public class AssetType : PropertyAttribute
{
    public Type Type { get; protected set; }

    public AssetType(Type type)
    {
        Type = type;
    }
}


public class PrefabReferenceType : PropertyAttribute
{
    public Type ComponentType { get; protected set; }

    public PrefabReferenceType(Type componentType)
    {
        ComponentType = componentType;
    }
}
