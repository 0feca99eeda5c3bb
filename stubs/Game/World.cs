// Stand-in for the game's world and start screen: Game, PlayerProfile, FejdStartup, EnvMan, and small shared helpers.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
    public GameObject m_objectDBPrefab;

    private void Awake() => instance = this;

    // The start screen's item database is a copy of the game's.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupObjectDB() => GetComponent<ObjectDB>().CopyOtherDB(m_objectDBPrefab.GetComponent<ObjectDB>());
}

public class PlayerProfile
{
    public long m_playerID = 1;
    public byte[] m_playerData;

    public long GetPlayerID() => m_playerID;
    public void LoadPlayerData(Player player) => player.Load(new ZPackage(m_playerData ?? new byte[0]));

    public void SavePlayerData(Player player)
    {
        var pkg = new ZPackage();
        player.Save(pkg);
        m_playerData = pkg.GetArray();
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public GameObject m_playerPrefab;
    public Vector3 m_spawnPoint;
    public PlayerProfile m_playerProfile = new PlayerProfile();
    private float m_respawnWait;
    private bool m_requestRespawn;

    private void Awake() => instance = this;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        m_spawnPoint = spawnPoint;
        var player = Instantiate(m_playerPrefab, spawnPoint, Quaternion.identity).GetComponent<Player>();
        Player.m_localPlayer = player;
        m_playerProfile.LoadPlayerData(player);
        return player;
    }

    public void RequestRespawn(float delay)
    {
        m_respawnWait = delay;
        m_requestRespawn = true;
    }

    // Once the wait has run, the local player is back at the spawn point.
    private void Update()
    {
        if (!m_requestRespawn || (m_respawnWait -= Time.deltaTime) > 0f)
        {
            return;
        }
        m_requestRespawn = false;
        if (Player.m_localPlayer)
        {
            Player.m_localPlayer.transform.position = m_spawnPoint;
        }
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public bool m_raining;

    private void Awake() => instance = this;

    public bool IsWet() => CalculateWet();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CalculateWet() => m_raining;
}

public static class Utils
{
    public static Transform FindChild(Transform aParent, string aName)
    {
        foreach (Transform child in aParent)
        {
            var found = child.name == aName ? child : FindChild(child, aName);
            if (found)
            {
                return found;
            }
        }
        return null;
    }
}

[Serializable]
public struct Vector2i : IEquatable<Vector2i>
{
    public int x, y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2i other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2i other && Equals(other);
    public override int GetHashCode() => x * 397 ^ y;
    public static bool operator ==(Vector2i a, Vector2i b) => a.Equals(b);
    public static bool operator !=(Vector2i a, Vector2i b) => !a.Equals(b);
    public override string ToString() => $"({x}, {y})";
}

public static class StringExtensionMethods
{
    // FNV-1a over the characters: the same value for the same text in every run.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}
