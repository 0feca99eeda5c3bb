/*
 * Checks what the plugin adds to the game's databases when the world boots. Its bundle supplies
 * items, status effects and prefabs, and its recipes come with their items and stations resolved.
 * The altar piece is placed on the hammer's table with effects taken from the wood chest, and
 * Greydwarf gets an extra drop. Further tests wake parts again: a new ObjectDB with no scene stays
 * empty, a name that no longer resolves gives a null reference, a second scene wake doesn't add
 * the piece twice, and a missing tool only skips its piece.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ContentTests
{
    /// <summary>
    /// The hammer's piece table is reached through the Hammer prefab's item data.
    /// PieceWhoseToolIsMissing takes the table before removing Hammer so it can still check it
    /// afterwards.
    /// </summary>
    private static PieceTable HammerTable() => ZNetScene.instance.GetPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

    [Fact]
    public void WorldBootFindsTheBundleContent()
    {
        using var host = new PluginHost();
        var db = ObjectDB.instance;
        Assert.NotNull(FejdStartup.instance.GetComponent<ObjectDB>().GetItemPrefab("sh_staff_fire"));
        Assert.NotNull(db.GetItemPrefab("sh_staff_fire"));
        Assert.NotNull(db.GetStatusEffect("se_rune_warmth".GetStableHashCode()));
        Assert.NotNull(ZNetScene.instance.GetPrefab("sh_chain_lightning"));

        var recipe = db.m_recipes.Single(r => r.name == "sh_recipe_staff_lightning");
        Assert.Equal("sh_staff_lightning", recipe.m_item.name);
        Assert.Equal("sh_altar", recipe.m_craftingStation.name);
        Assert.Equal(2, recipe.m_minStationLevel);
        Assert.Equal(new[] { "Wood", "sh_eitr_shard" }, recipe.m_resources.Select(r => r.m_resItem.name));
        // The second resource is 8 shards, plus 4 for each level above the first.
        Assert.Equal((8, 4), (recipe.m_resources[1].m_amount, recipe.m_resources[1].m_amountPerLevel));
        Assert.Null(db.m_recipes.Single(r => r.name == "sh_recipe_rune_recall").m_repairStation);
        Assert.Contains(db.m_recipes, r => r.name == "sh_recipe_eitr_shard");

        var altar = HammerTable().m_pieces.Single(x => x.name == "sh_altar").GetComponent<Piece>();
        var template = ZNetScene.instance.GetPrefab("piece_chest_wood");
        Assert.Equal("piece_workbench", altar.m_craftingStation.name);
        Assert.Equal(new[] { ("Stone", 20), ("sh_eitr_shard", 5) }, altar.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
        // Same instance: the altar shares the chest's effect objects rather than holding copies.
        Assert.Same(template.GetComponent<Piece>().m_placeEffect, altar.m_placeEffect);
        Assert.Same(template.GetComponent<WearNTear>().m_destroyedEffect, altar.GetComponent<WearNTear>().m_destroyedEffect);

        var drop = ZNetScene.instance.GetPrefab("Greydwarf").GetComponent<CharacterDrop>().m_drops.Single();
        Assert.Equal(("sh_eitr_shard", 0.25f), (drop.m_prefab.name, drop.m_chance));
    }

    [Fact]
    public void ObjectDbWithoutSceneGetsNothing()
    {
        // Without booting, a new ObjectDB has no scene to draw on and stays empty.
        using var host = new PluginHost(boot: false);
        var db = new GameObject("db").AddComponent<ObjectDB>();
        Assert.Empty(db.m_items);
        Assert.Empty(db.m_recipes);
        Assert.Empty(db.m_StatusEffects);
    }

    [Fact]
    public void UnresolvedNamesGiveNullReferences()
    {
        using var host = new PluginHost();
        ZNetScene.instance.m_namedPrefabs.Remove("piece_workbench".GetStableHashCode());
        var db = Object.Instantiate(ObjectDB.instance.gameObject).GetComponent<ObjectDB>();
        var recipe = db.m_recipes.Last(r => r.name == "sh_recipe_staff_fire");
        // With the workbench gone from the scene's name lookup, a database that wakes again leaves
        // the recipe's station null but still resolves its item.
        Assert.Null(recipe.m_craftingStation);
        Assert.Equal("sh_staff_fire", recipe.m_item.name);
    }

    [Fact]
    public void SceneWakingAgainAddsThePieceOnce()
    {
        using var host = new PluginHost();
        Object.Instantiate(ZNetScene.instance.gameObject);
        // A second scene wake leaves a single altar on the hammer table.
        Assert.Single(HammerTable().m_pieces, x => x.name == "sh_altar");
    }

    [Fact]
    public void PieceWhoseToolIsMissingIsSkipped()
    {
        using var host = new PluginHost();
        var table = HammerTable();
        table.m_pieces.RemoveAll(x => x.name == "sh_altar");
        ZNetScene.instance.m_prefabs.RemoveAll(x => x.name == "Hammer");
        Object.Instantiate(ZNetScene.instance.gameObject);
        Assert.DoesNotContain(table.m_pieces, x => x.name == "sh_altar");
        // The rest of the scene wake still ran: the drop modifier added its drop again.
        Assert.Equal(2, ZNetScene.instance.GetPrefab("Greydwarf").GetComponent<CharacterDrop>().m_drops.Count);
    }
}
