/*
 * Counts, checks and removes inventory items by prefab name, so that a list of SkyheimRequirement
 * entries can be checked as a whole and then paid. HasResources tests each requirement against the
 * summed stacks from CountPrefabItems. RemoveResources removes each amount through
 * RemovePrefabItem.
 */
using System.Collections.Generic;
using System.Linq;
using static SkyheimRecipe;

public static class InventoryExtensions
{
    public static int CountPrefabItems(this Inventory inventory, string name)
    {
        // Stacks of every item whose drop prefab has this name are summed, so split stacks count
        // together. No match gives 0.
        return inventory.GetAllItems().Sum(x => x.m_dropPrefab.name == name ? x.m_stack : 0);
    }

    public static void RemovePrefabItem(this Inventory inventory, string name, int count)
    {
        var itemData = inventory.GetItem(name, -1, true);
        // RemoveItem is called with the shared item name, so the prefab name is first mapped to it
        // through one item found by GetItem.
        inventory.RemoveItem(itemData.m_shared.m_name, count);
    }

    public static bool HasResources(this Inventory inventory, List<SkyheimRequirement> resources)
    {
        foreach (var requirement in resources)
        {
            if (inventory.CountPrefabItems(requirement.ResourceItem) < requirement.Amount)
            {
                return false;
            }
        }

        return true;
    }

    public static void RemoveResources(this Inventory inventory, List<SkyheimRequirement> resources)
    {
        foreach (var requirement in resources)
        {
            inventory.RemovePrefabItem(requirement.ResourceItem, requirement.Amount);
        }
    }
}
