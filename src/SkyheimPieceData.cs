/*
 * Build-piece data kept by prefab name on a bundle prefab and turned into the game's Piece
 * settings at runtime. Before serialization the requirement list is mirrored into a hidden JSON
 * string, and Convert parses it back from that string, so the string is what the runtime uses.
 * Convert resolves station and resource names through the scene. It also copies the place, hit,
 * destroy and switch effects from an optional template piece.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using JSON = SimpleJSON.JSON;
using JSONNode = SimpleJSON.JSONNode;
using JSONArray = SimpleJSON.JSONArray;
using JSONClass = SimpleJSON.JSONObject;
using Requirement = Piece.Requirement;

public class SkyheimPieceData : MonoBehaviour, ISerializationCallbackReceiver
{
    [Header("Requirements")]
    [SerializeField, PrefabReferenceType(typeof(CraftingStation))]
    [FormerlySerializedAs("m_craftingStation")]
    private string _craftingStation;
    
    [SerializeField, PrefabReferenceType(typeof(ItemDrop))]
    [FormerlySerializedAs("m_craftingTool")]
    private string _craftingTool;

    /// <summary>
    /// Resolved on each read; null until a scene exists, or when the name matches no ItemDrop.
    /// </summary>
    public ItemDrop Tool => CommonUtils.ConvertPrefabReference<ItemDrop>(_craftingTool);
    
    [SerializeField, PrefabReferenceType(typeof(Piece))]
    [FormerlySerializedAs("m_template")]
    private string _template;

    [SerializeField, FormerlySerializedAs("m_resources")]
    private List<SkyheimRecipe.SkyheimRequirement> _resources;

    [SerializeField, HideInInspector, FormerlySerializedAs("m_resources_internal")]
    private string _resourcesInternal;

    public void Convert()
    {
        // Rebuilds _resources from the JSON string first, so the list converted below is the
        // parsed one.
        RuntimeDeserialize();
        
        Piece piece = GetComponent<Piece>();
        piece.m_craftingStation = CommonUtils.ConvertPrefabReference<CraftingStation>(_craftingStation);
        piece.m_resources = _resources.Select(x => (Requirement) x).ToArray();
        
        // The template is optional; without it the piece keeps its own effects.
        Piece template = string.IsNullOrEmpty(_template) ? null : CommonUtils.ConvertPrefabReference<Piece>(_template);
        if (template != null)
        {
            piece.m_placeEffect = template.m_placeEffect;
            
            WearNTear wearNTear = piece.GetComponent<WearNTear>();
            if (wearNTear)
            {
                WearNTear templateWearNTear = template.GetComponent<WearNTear>();
                // This pattern tests for a C# non-null reference rather than using Unity's
                // overloaded null check.
                if (templateWearNTear is { })
                {
                    wearNTear.m_hitEffect = templateWearNTear.m_hitEffect;
                    wearNTear.m_destroyedEffect = templateWearNTear.m_destroyedEffect;
                    wearNTear.m_switchEffect = templateWearNTear.m_switchEffect;
                }
            }
        }
    }

    public void RuntimeDeserialize()
    {
        _resources = new List<SkyheimRecipe.SkyheimRequirement>();
        // Each array element becomes one requirement, read through the SkyheimRequirement JSON
        // constructor.
        foreach (KeyValuePair<string, JSONNode> kv in JSON.Parse(_resourcesInternal).AsArray)
        {
            _resources.Add(new SkyheimRecipe.SkyheimRequirement(kv.Value));
        }
    }

    public void OnBeforeSerialize()
    {
        JSONNode json = CommonUtils.ToJSON(_resources);
        _resourcesInternal = json.ToString();
    }

    public void OnAfterDeserialize()
    {
    }
}
