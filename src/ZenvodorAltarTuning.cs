/*
 * A tuning asset for the altar that holds the shard prefab name and the recipe list. Before Unity
 * serializes the asset, the recipes are written into a hidden JSON string. OnAfterDeserialize does
 * nothing, so RuntimeDeserialize must be called to rebuild the list from that string.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Zenvodor/Altar Tuning")]
public class ZenvodorAltarTuning : ScriptableObject, ISerializationCallbackReceiver {
	[PrefabReferenceType(typeof(ItemDrop))]
	public string EitrShardPrefab;
	public List<ZenvodorArmorRecipe> Recipes;

	[SerializeField, HideInInspector]
	private string _recipesInternal;

	public void RuntimeDeserialize() {
		JSONNode json = JSONNode.Parse(_recipesInternal);

		// Replaces any existing list with a new recipe for each element of the JSON array.
		Recipes = new List<ZenvodorArmorRecipe>();
		foreach (var recipe in json.AsArray)
			Recipes.Add(new ZenvodorArmorRecipe(recipe.Value));
	}

	public void OnBeforeSerialize() {
		if (Recipes != null) {
			// Only a non-null list overwrites the stored JSON.
			var recipesJson = CommonUtils.ToJSON(Recipes);
			_recipesInternal = recipesJson.ToString();
		}
	}

	public void OnAfterDeserialize() { }
}
