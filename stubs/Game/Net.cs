// Stand-in for the game's networking: one peer that owns every ZDO; RPCs reach their handlers at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0, 0);
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ ID.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => $"{UserID}:{ID}";
}

public class ZDO
{
    public ZDOID m_uid;
    public Vector3 m_position;
    public long m_owner;
    public int m_prefab;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public void Set(string name, float value) => m_values[name] = value;
    public void Set(string name, bool value) => m_values[name] = value;
    public void Set(string name, string value) => m_values[name] = value;
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    public void SetOwner(long uid) => m_owner = uid;
    private T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out var value) && value is T t ? t : defaultValue;
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
    }

    public void Write(int value) => m_writer.Write(value);
    public void Write(float value) => m_writer.Write(value);
    public void Write(bool value) => m_writer.Write(value);
    public void Write(string value) => m_writer.Write(value);

    public void Write(ZDOID id)
    {
        m_writer.Write(id.UserID);
        m_writer.Write(id.ID);
    }

    public int ReadInt() => m_reader.ReadInt32();
    public float ReadFloat() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public ZDOID ReadZDOID() => new ZDOID(m_reader.ReadInt64(), m_reader.ReadUInt32());
    public byte[] GetArray() => m_stream.ToArray();
    public string GetBase64() => Convert.ToBase64String(GetArray());
    public int Size() => (int)m_stream.Length;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private void Awake() => instance = this;

    // Network time follows the frames: its ticks count the seconds of Time.time.
    public DateTime GetTime() => new DateTime((long)((double)Time.time * TimeSpan.TicksPerSecond));
    public static long GetUID() => ZDOMan.GetSessionID();
}

public class ZDOMan : MonoBehaviour
{
    public static ZDOMan instance;
    public long m_sessionID = 1;
    private uint m_nextUid = 1;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    private void Awake() => instance = this;

    public static long GetSessionID() => instance ? instance.m_sessionID : 0;

    public ZDO CreateNewZDO(Vector3 position)
    {
        var zdo = new ZDO { m_uid = new ZDOID(m_sessionID, m_nextUid++), m_position = position, m_owner = m_sessionID };
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;
    public void DestroyZDO(ZDO zdo) => m_objectsByID.Remove(zdo.m_uid);

    // One peer: there is no other peer to send the ZDO to.
    public void ForceSendZDO(ZDOID id)
    {
    }
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0;
    public static ZDO m_initZDO;
    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        if (!ZDOMan.instance)
        {
            return;
        }
        m_zdo = m_initZDO ?? ZDOMan.instance.CreateNewZDO(transform.position);
        m_initZDO = null;
        m_zdo.m_prefab = gameObject.name.Replace("(Clone)", "").GetStableHashCode();
        if (ZNetScene.instance)
        {
            ZNetScene.instance.m_instances[m_zdo.m_uid] = this;
        }
    }

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance)
        {
            ZNetScene.instance.m_instances.Remove(m_zdo.m_uid);
        }
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// Always true in this stub, unlike the game, where a view is owner only when its ZDO's owner
    /// is the local peer, so every owner-only branch runs here.
    /// </summary>
    public bool IsOwner() => true;
    public void ClaimOwnership() => m_zdo?.SetOwner(ZNet.GetUID());
    public void Destroy() => ZNetScene.instance.Destroy(gameObject);
    public void Register<T>(string name, Action<long, T> f) => m_functions.Add(name, f);
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions.Add(name, f);
    public void Unregister(string name) => m_functions.Remove(name);
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

    // The handler gets the sender first, then the parameters; a package arrives as a fresh copy.
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        // The target ID is ignored in this stub, unlike the game, where it picks which peer runs
        // the handler; here the handler always runs on this peer, and a name nobody registered
        // does nothing.
        if (!m_functions.TryGetValue(method, out var handler))
        {
            return;
        }
        var args = new object[] { ZNet.GetUID() }.Concat(parameters.Select(p => p is ZPackage pkg ? new ZPackage(pkg.GetArray()) : p));
        try
        {
            handler.DynamicInvoke(args.ToArray());
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    public readonly Dictionary<ZDOID, ZNetView> m_instances = new Dictionary<ZDOID, ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs)
        {
            m_namedPrefabs.Add(prefab.name.GetStableHashCode(), prefab);
        }
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var prefab) ? prefab : null;
    public GameObject FindInstance(ZDOID id) => m_instances.TryGetValue(id, out var view) && view ? view.gameObject : null;

    // The object's ZDO goes with it; an object merely unloaded (Object.Destroy) keeps its ZDO.
    public void Destroy(GameObject go)
    {
        var view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null)
        {
            ZDOMan.instance.DestroyZDO(view.GetZDO());
        }
        Object.Destroy(go);
    }

    // The object of a ZDO that is not loaded comes back from its prefab, as when its area loads again.
    public GameObject CreateObject(ZDO zdo)
    {
        ZNetView.m_initZDO = zdo;
        return Object.Instantiate(GetPrefab(zdo.m_prefab), zdo.m_position, Quaternion.identity);
    }
}
