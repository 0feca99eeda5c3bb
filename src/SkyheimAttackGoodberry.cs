/*
 * When the attack triggers, adds a copy of the configured item to the player's inventory with a
 * stack equal to weapon quality. With no item set, nothing is added.
 */
using UnityEngine;

public class SkyheimAttackGoodberry : SkyheimAttack
{
    [SerializeField] private ItemDrop _spawnItem;

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        if (_spawnItem != null)
        {
            var itemData = _spawnItem.m_itemData.Clone();
            itemData.m_dropPrefab = _spawnItem.gameObject;
            itemData.m_stack = attack.m_weapon.m_quality;

            player.GetInventory().AddItem(itemData);
        }

        return true;
    }
}
