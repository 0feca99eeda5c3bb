// ReSharper disable once CheckNamespace
public class SkyheimAttackGoodberry : SkyheimAttack
{
    [UnityEngine.SerializeField] private ItemDrop _spawnItem;

    /// <summary>
    /// Adds a clone of _spawnItem's item data to the player's inventory, with a stack size equal to
    /// the weapon's quality, so quality 3 gives 3 items; nothing is added when _spawnItem is unset.
    /// </summary>
    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        if (_spawnItem != null)
        {
            var itemInstance = _spawnItem.m_itemData.Clone();
            itemInstance.m_dropPrefab = _spawnItem.gameObject;
            itemInstance.m_stack = attack.m_weapon.m_quality;

            player.GetInventory().AddItem(itemInstance);
        }
        
        return true;
    }
}
