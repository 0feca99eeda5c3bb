/*
 * Networked altar that imbues armor with eitr. When a player who held its chest closes it with an
 * un-imbued source item and enough eitr shards, the owner starts a timed run. The owner stores the
 * start time and duration in the ZDO and broadcasts them by RPC, so every client shows the active
 * effect. Each frame checks the timer; on expiry the owner broadcasts a stop, and only the owner's
 * handler saves and crafts. Crafting consumes shards and writes imbue tags into the item's custom
 * data. Recipes and the shard prefab come from a tuning asset shared by all altars.
 */
using System;
using skyheim;
using HarmonyLib;
using UnityEngine;

public class SkyheimAltar: MonoBehaviour {
    public enum ImbueType {
        Eitr
    }
    public Action OnProcessComplete;
    [SerializeField]
    private SkyheimAltarContainer _chest;
    public SkyheimAltarContainer Container { get { return _chest; } }

    [SerializeField]
    private GameObject _activeEffect;
    private bool _inUse;
    private static SkyheimAltarTuning s_tuning;
    /// <summary>
    /// Loaded and deserialized on first access, then cached statically for every altar.
    /// </summary>
    private SkyheimAltarTuning Tuning {
        get {
            if (s_tuning == null) {
                s_tuning = AssetManager.GetAsset<SkyheimAltarTuning>("altar_tuning");
                s_tuning.RuntimeDeserialize();
            }
            return s_tuning;
        }
    }

    private ZNetView _nview;

    private bool _processing;
    public bool Processing { get { return _processing; } }
    private float _startTime;
    private float _duration;
    public float TimeRemaining {
        get {
            // The long division keeps whole seconds only, so the countdown moves in one-second
            // steps.
            float time = ZNet.instance.GetTime().Ticks / TimeSpan.TicksPerSecond;
            // Example: a run started at 1000 with duration 30 reports 18 at time 1012, and stays
            // at 0 from 1030 on.
            return Mathf.Max(0, _duration - (time - _startTime));
        }
    }

    private bool NetValidate => _nview != null;

    protected void Awake() {
        if (TryGetComponent<ZNetView>(out _nview)) {
            _nview.Register<float, float>("RPC_StartProcess", RPC_StartProcess);
            _nview.Register<bool>("RPC_StopProcess", RPC_StopProcess);
        }
        // Restoring from the ZDO lets an altar that loads mid-run resume its timer and effect.
        Load();
        UpdateVisual();
    }
    private void Load() {
        ZDO zdo = _nview.GetZDO();
        if (zdo != null) {
            _processing = zdo.GetBool("Started", false);
            _startTime = zdo.GetFloat("StartTime", 0f);
            _duration = zdo.GetFloat("Duration", 0f);
        }
    }

    private void Save() {
        if (!NetValidate) return;

        ZDO zdo = _nview.GetZDO();
      
        if (zdo != null) {
            zdo.Set("Started", _processing);
            zdo.Set("StartTime", _startTime);
            zdo.Set("Duration", _duration);
            // Pushes the ZDO to peers at once instead of waiting for the regular sync.
            ZDOMan.instance.ForceSendZDO(_nview.GetZDO().m_uid);
        }
    }

    private void StartProcess(float duration)
    {
        if (!NetValidate) return;
        // Only the owner starts a run, so a single client writes the ZDO and broadcasts the
        // timing.
        if (!_nview.IsOwner()) return;

        float time = ZNet.instance.GetTime().Ticks / TimeSpan.TicksPerSecond;

        _processing = true;
        _startTime = time;
        _duration = duration;
        Save();

        // Every client, this one included, receives the start and turns on the effect.
        _nview.InvokeRPC(ZNetView.Everybody, "RPC_StartProcess", _startTime, _duration);
    }

    public void CancelProcess()
    {
        FinishProcess(false);
    }

    public SkyheimArmorRecipe GetActiveRecipe()
    {
        foreach (SkyheimArmorRecipe recipe in Tuning.Recipes) {
            ItemDrop.ItemData item = _chest.GetInventory().GetItem(recipe.SourceItemDrop, -1, true);
            // Items already tagged with a mod type are skipped. The first recipe in list order
            // that has a matching un-imbued item wins.
            if (item != null && !item.m_customData.ContainsKey("sh_mod_type")) {
                return recipe;
            }
        }
        return null;
    }

     public bool HasEitrShards(SkyheimArmorRecipe recipe)
    {
        return _chest.GetInventory().CountPrefabItems(Tuning.EitrShardPrefab) >= recipe.EitrShardsRequired;
    }

    private void FinishProcess(bool completed)
    {
        if (!NetValidate)
            return;

        // A stop goes out only from the owner and only during a run, so cancelling when idle does
        // nothing.
        if (_processing && _nview.IsOwner()) {
            _nview.InvokeRPC(ZNetView.Everybody, "RPC_StopProcess", completed);
        }
    }

    #region RPC
    private void RPC_StartProcess(long playerID, float startTime, float duration)
    {
        _processing = true;
        _startTime = startTime;
        _duration = duration;
        UpdateVisual();
    }

    private void UpdateVisual()
    {
        _activeEffect.SetActive(_processing);
    }

    private void RPC_StopProcess(long playerID, bool completed)
    {
        _processing = false;
        UpdateVisual();
        // Every client clears the effect, but only the owner saves and crafts, so shards are
        // consumed once.
        if (_nview.IsOwner()) {
            Save();
            if (completed) {
                CraftItem();
            }
        }
    }
    #endregion

    private void CraftItem()
    {
        // Every recipe whose source item is present untagged and whose shards suffice is applied
        // in this loop, and the chest is saved after each change.
        foreach (SkyheimArmorRecipe recipe in Tuning.Recipes) {
            Inventory inv = _chest.GetInventory();
            bool changed = false;

            ItemDrop.ItemData item = inv.GetItem(recipe.SourceItemDrop, -1, true);
            if (item != null && !item.m_customData.ContainsKey("sh_mod_eitr")) {
                if (inv.CountPrefabItems(Tuning.EitrShardPrefab) >= recipe.EitrShardsRequired) {
                    inv.RemovePrefabItem(Tuning.EitrShardPrefab, recipe.EitrShardsRequired);
                    item.m_customData["sh_mod_type"] = ImbueType.Eitr.ToString();
                    item.m_customData["sh_mod_eitr"] = recipe.EitrModifier.ToString();
                    item.m_customData["sh_mod_eitr_regen"] = recipe.EitrRegenModifier.ToString();
                    item.m_customData["sh_mod_armor"] = recipe.ArmorModifier.ToString();
                    item.m_customData["sh_mod_name"] = $"Imbued {item.m_shared.m_name}";
                    changed = true;
                }
            }
            if (changed) {
                _chest.Save();
            }
        }
    }

    protected void Update()
    {
        if (_processing) {
            // OnProcessComplete fires on each client whose timer expires, while the stop RPC comes
            // only from the owner.
            if (TimeRemaining <= 0) {
                FinishProcess(true);
                OnProcessComplete?.Invoke();
            }
        }
        else {
            bool inUse = _chest.IsInUse();
            bool isOwner = _chest.IsOwner();

            // Remembers that this client held the chest open; the run starts on the first frame
            // after the chest is no longer in use, that is, after closing.
            if (inUse && isOwner) {
                _inUse = true;
            }
            else if (_inUse && !inUse) {
                _inUse = false;
                SkyheimArmorRecipe recipe = GetActiveRecipe();
                if (recipe != null && HasEitrShards(recipe)) {
                    // God mode shortens the run to 5 seconds.
                    float duration = Player.m_localPlayer.InGodMode() ? 5f : recipe.CraftingTime;
                    StartProcess(duration);
                }
            }
        }
    }
}
