/*
 * Runs a timed imbuing process on an altar whose container holds a source armor item and Eitr
 * shards. When the owning client closes the container, Update picks the first recipe that matches
 * and, if there are enough shards, starts a process. The start time and duration are saved to the
 * network object's data and broadcast by RPC. When the remaining time reaches zero, the owner
 * broadcasts a stop; on a completed stop the owner uses up the shards and writes the imbue data
 * onto the item. Awake restores the state and mirrors it on the active effect.
 */
using System;
using UnityEngine;

public class ZenvodorAltar : MonoBehaviour {
    public enum ImbueType {
        Eitr
    }

    public Action OnProcessComplete;

    [SerializeField]
    private ZenvodorAltarContainer _chest;
    [SerializeField]
    private GameObject _activeEffect;

    /// <summary>
    /// Set while this client owns the container and has it open, so that closing it can be seen as
    /// the trigger.
    /// </summary>
    private bool _inUse;

    /// <summary>
    /// Shared by all altars and loaded once. The asset's recipes are rebuilt from JSON on first
    /// access.
    /// </summary>
    private static ZenvodorAltarTuning s_tuning;

    public ZenvodorAltarContainer Container => _chest;
    public bool Processing => _processing;
    
    public float TimeRemaining {
        // Network time is converted to whole seconds by integer division of ticks. For example, a
        // process that started at 1000 with a duration of 30 shows 18 at 1012, and anything past
        // 1030 is clamped to 0.
        get { return Mathf.Max(0, _duration - (ZNet.instance.GetTime().Ticks / TimeSpan.TicksPerSecond - _startTime)); }
    }
    private ZenvodorAltarTuning Tuning {
        get {
            if (s_tuning == null) {
                s_tuning = AssetManager.GetAsset<ZenvodorAltarTuning>("altar_tuning");
                s_tuning.RuntimeDeserialize();
            }

            return s_tuning;
        }
    }
    /// <summary>
    /// False when Awake found no ZNetView on this object.
    /// </summary>
    private bool NetValidate => _nview != null;

    private ZNetView _nview;

    private bool _processing;
    private float _startTime;
    private float _duration;

    #region Saving/Loading & Networking
    protected void Awake() {
        if (TryGetComponent(out _nview)) {
            _nview.Register<float, float>("RPC_StartProcess", RPC_StartProcess);
            _nview.Register<bool>("RPC_StopProcess", RPC_StopProcess);
        }

        // Restores the state so that a reloaded altar continues its process and shows its effect.
        Load();
        UpdateVisual();
    }

    private void Load() {
        ZDO zdo = _nview.GetZDO();
        if (zdo != null) {
            _processing = zdo.GetBool("Started");
            _startTime = zdo.GetFloat("StartTime");
            _duration = zdo.GetFloat("Duration");
        }
    }

    private void Save() {
        if (!NetValidate) return;
        ZDO zdo = _nview.GetZDO();
        if (zdo != null) {
            zdo.Set("Started", _processing);
            zdo.Set("StartTime", _startTime);
            zdo.Set("Duration", _duration);
            // Sends the data at once so other clients see the new state.
            ZDOMan.instance.ForceSendZDO(_nview.GetZDO().m_uid);
        }
    }

    private void StartProcess(float duration) {
        if (!NetValidate) return;
        // Only the owner starts a process, so a single client writes the shared state.
        if (!_nview.IsOwner())
            return;
        _processing = true;
        _startTime = ZNet.instance.GetTime().Ticks / TimeSpan.TicksPerSecond;
        _duration = duration;
        Save();
        // Other clients receive the same start time and duration, so they compute the same
        // remaining time.
        _nview.InvokeRPC(ZNetView.Everybody, "RPC_StartProcess", _startTime, _duration);
    }

    public void CancelProcess() { FinishProcess(false); }

    public ZenvodorArmorRecipe GetActiveRecipe() {
        foreach (ZenvodorArmorRecipe recipe in Tuning.Recipes) {
            ItemDrop.ItemData data = _chest.GetInventory().GetItem(recipe.SourceItemDrop, -1, true);
            // Items that already carry an imbue type are skipped, so imbued armor is not offered
            // again. The first recipe whose source item is in the chest wins.
            if (data == null || data.m_customData.ContainsKey("sh_mod_type")) continue;

            return recipe;
        }

        return null;
    }

    public bool HasEitrShards(ZenvodorArmorRecipe recipe) {
        Inventory inventory = _chest.GetInventory();
        return inventory.CountPrefabItems(Tuning.EitrShardPrefab) >= recipe.EitrShardsRequired;
    }

    private void FinishProcess(bool completed) {
        if (!NetValidate) return;
        // Update calls this on every client once the time has run out. Only an owner that is still
        // processing broadcasts the stop.
        if (!_processing) return;
        if (!_nview.IsOwner()) return;
        
        _nview.InvokeRPC(ZNetView.Everybody, "RPC_StopProcess", completed);
    }

    private void RPC_StartProcess(long playerID, float startTime, float duration) {
        _processing = true;
        _startTime = startTime;
        _duration = duration;
        UpdateVisual();
    }

    private void UpdateVisual() {
        _activeEffect.SetActive(_processing);
    }

    private void RPC_StopProcess(long playerID, bool completed) {
        // Every client clears the flag and its visual; only the owner saves and crafts.
        _processing = false;

        UpdateVisual();

        if (!_nview.IsOwner()) return;

        Save();
        // If we were successful, do the crafting!
        if (completed) CraftItem();
    }
    #endregion

    private void CraftItem() {
        foreach (ZenvodorArmorRecipe recipe in Tuning.Recipes) {
            Inventory inventory = _chest.GetInventory();
            bool needsSave = false;

            ItemDrop.ItemData item = inventory.GetItem(recipe.SourceItemDrop, -1, true);
            if (item == null) continue;
            // This key is written together with sh_mod_type below, so an item that is already
            // imbued is never changed twice.
            if (item.m_customData.ContainsKey("sh_mod_eitr")) continue;

            // Shards are checked again at craft time because the container may have changed while
            // the process ran.
            if (inventory.CountPrefabItems(Tuning.EitrShardPrefab) >= recipe.EitrShardsRequired) {
                inventory.RemovePrefabItem(Tuning.EitrShardPrefab, recipe.EitrShardsRequired);
                    
                // Each modifier is stored as a string in the item's custom data, keyed by name.
                item.m_customData["sh_mod_type"] = ImbueType.Eitr.ToString();
                item.m_customData["sh_mod_eitr"] = recipe.EitrModifier.ToString();
                item.m_customData["sh_mod_eitr_regen"] = recipe.EitrRegenModifier.ToString();
                item.m_customData["sh_mod_armor"] = recipe.ArmorModifier.ToString();
                item.m_customData["sh_mod_name"] = "Imbued " + item.m_shared.m_name;
                needsSave = true;
            }

            // Saves the container after each recipe that changed an item.
            if (needsSave)
                _chest.Save();
        }
    }

    protected void Update() {
        if (_processing) {
            if (TimeRemaining <= 0) {
                FinishProcess(true);
                // Runs every frame until the stop RPC clears the processing flag, so a listener
                // can be called more than once.
                OnProcessComplete?.Invoke();
            }
        } else {
            // Check to see if the user is interacting with it
            if (_chest.IsInUse() && _chest.IsOwner()) {
                _inUse = true;
            } else if (_inUse && !_chest.IsInUse()) {
                // The moment the owner closes the container is what starts the process, as long as
                // a recipe matches and there are enough shards.
                _inUse = false;
                ZenvodorArmorRecipe recipe = GetActiveRecipe();
                // In god mode the crafting time is cut to 5 seconds.
                if (recipe != null && HasEitrShards(recipe))
                    StartProcess(Player.m_localPlayer.InGodMode() ? 5f : recipe.CraftingTime);
            }
        }
    }
}
