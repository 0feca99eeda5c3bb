/*
 * Recipe asset that stores its item and stations as prefab names and builds a fresh game Recipe
 * from them at runtime. As with piece data, its requirement list is written to a hidden JSON
 * string in OnBeforeSerialize and read back in RuntimeDeserialize, which Convert calls first. Each
 * requirement passes through an implicit conversion to Piece.Requirement that resolves its
 * resource name against the current scene.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Serialization;
using Requirement = Piece.Requirement;
using JSON = SimpleJSON.JSON;

[CreateAssetMenu(menuName = "Skyheim/Recipe")]
public class SkyheimRecipe : ScriptableObject, ISerializationCallbackReceiver
{
    [SerializeField, PrefabReferenceType(typeof(ItemDrop))]
    [FormerlySerializedAs("m_item")]
    private string _item;
    
    [Header("Requirements")]
    [SerializeField, PrefabReferenceType(typeof(CraftingStation))]
    [FormerlySerializedAs("m_craftingStation")]
    private string _craftingStation;
    
    [SerializeField, PrefabReferenceType(typeof(CraftingStation))]
    [FormerlySerializedAs("m_repairStation")]
    private string _repairStation;

    [SerializeField]
    [FormerlySerializedAs("m_amount")]
    private int _amount = 1;

    [SerializeField, FormerlySerializedAs("m_resources")]
    private List<SkyheimRequirement> _resources;

    [SerializeField, HideInInspector, FormerlySerializedAs("m_resources_internal")]
    private string _resourcesInternal;

    [SerializeField, FormerlySerializedAs("m_enabled")]
    private bool _enabled = true;
    
    [SerializeField, FormerlySerializedAs("m_minStationLevel")]
    private int _minStationLevel = 1;

    /// <summary>
    /// Returns a new Recipe on each call, named after this asset; names that do not resolve leave
    /// the matching fields null.
    /// </summary>
    public Recipe Convert()
    {
        RuntimeDeserialize();
        
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = name;
        recipe.m_item = CommonUtils.ConvertPrefabReference<ItemDrop>(_item);
        recipe.m_craftingStation = CommonUtils.ConvertPrefabReference<CraftingStation>(_craftingStation);
        recipe.m_repairStation = CommonUtils.ConvertPrefabReference<CraftingStation>(_repairStation);
        // The cast runs SkyheimRequirement's implicit operator on each element.
        recipe.m_resources = _resources.Select(x => (Requirement) x).ToArray();

        recipe.m_amount = _amount;
        recipe.m_enabled = _enabled;
        recipe.m_minStationLevel = _minStationLevel;
        return recipe;
    }

    public void RuntimeDeserialize()
    {
        JSONNode node = JSON.Parse(_resourcesInternal);
        _resources = new List<SkyheimRequirement>();
        foreach (KeyValuePair<string, JSONNode> kv in node.AsArray)
        {
            _resources.Add(new SkyheimRequirement(kv.Value));
        }
    }

    public void OnBeforeSerialize()
    {
        // Public field names of SkyheimRequirement become the JSON keys, so renaming a field
        // changes the key the constructor below must read.
        JSONNode json = CommonUtils.ToJSON(_resources);
        _resourcesInternal = json.ToString();
    }

    public void OnAfterDeserialize()
    {
    }

    [System.Serializable]
    public class SkyheimRequirement
    {
        [PrefabReferenceType(typeof(ItemDrop))]
        [FormerlySerializedAs("ResItem")]
        public string ResourceItem;
        [FormerlySerializedAs("m_amount")]
        public int Amount = 1;
        [FormerlySerializedAs("m_amountPerLevel")]
        public int AmountPerLevel = 1;
        [FormerlySerializedAs("m_recover")]
        public bool Recover = true;

        public SkyheimRequirement()
        {
        }

        /// <summary>
        /// Reads the keys that ToJSON writes from the public field names; SimpleJSON's casts turn
        /// each node into a string, int or bool.
        /// </summary>
        public SkyheimRequirement(JSONNode j)
        {
            ResourceItem = (string) j["ResourceItem"];
            Amount = (int) j["Amount"];
            AmountPerLevel = (int) j["AmountPerLevel"];
            Recover = (bool) j["Recover"];
        }

        /// <summary>
        /// Amounts and the recover flag copy straight across; only the item name needs the scene.
        /// </summary>
        public static implicit operator Requirement(SkyheimRequirement r)
        {
            return new Requirement
            {
                m_resItem = CommonUtils.ConvertPrefabReference<ItemDrop>(r.ResourceItem),
                m_amount = r.Amount,
                m_amountPerLevel = r.AmountPerLevel,
                m_recover = r.Recover
            };
        }
    }
}
