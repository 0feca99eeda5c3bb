/*
 * Extension methods on Inventory that count, check and remove items by prefab name for recipe
 * requirements. HasResources returns false at the first short requirement, and an empty list gives
 * true; RemoveResources does not check amounts again, so callers check first.
 */
using System.Collections.Generic;
using System.Linq;

public static class InventoryExtensions
{
    public static int CountPrefabItems(this Inventory inventory, string name)
    {
        // Sums the stack sizes of every item whose drop prefab has this name: stacks of 3 and 5
        // give 8, and no match gives 0.
        return inventory.GetAllItems().Sum(x => x.m_dropPrefab.name == name ? x.m_stack : 0);
    }

    public static void RemovePrefabItem(this Inventory inventory, string name, int count)
    {
        var item = inventory.GetItem(name, -1, true);
        inventory.RemoveItem(item.m_shared.m_name, count);
    }

    public static bool HasResources(this Inventory inventory, List<SkyheimRecipe.SkyheimRequirement> resources)
    {
        foreach (var requirement in resources)
        {
            var count = CountPrefabItems(inventory, requirement.ResourceItem);
            if (count < requirement.Amount)
            {
                return false;
            }
        }

        return true;
    }

    public static void RemoveResources(this Inventory inventory, List<SkyheimRecipe.SkyheimRequirement> resources)
    {
        foreach (var requirement in resources)
        {
            RemovePrefabItem(inventory, requirement.ResourceItem, requirement.Amount);
        }
    }
}
