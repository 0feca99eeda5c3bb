/*
 * Recall attack. The start is refused with a message while the player can't teleport; on trigger,
 * a respawn is requested with a delay of 1.25.
 */
using UnityEngine;

public class SkyheimAttackRecall : SkyheimAttack
{
    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        if (!player.IsTeleportable())
        {
            player.Message(MessageHud.MessageType.TopLeft, "An item prevents you from teleporting.");
            return false;
        }

        return true;
    }
    
    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        Game.instance.RequestRespawn(1.25f);
        return true;
    }
}
