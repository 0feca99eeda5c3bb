// ReSharper disable once CheckNamespace
public class SkyheimAttackRecall : SkyheimAttack
{
    /// <summary>
    /// The attack never starts while the player cannot teleport; a message is shown instead.
    /// </summary>
    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        if (!player.IsTeleportable())
        {
            player.Message(MessageHud.MessageType.TopLeft, "An item prevents you from teleporting.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The recall itself is a respawn request with a 1.25 delay.
    /// </summary>
    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        Game.instance.RequestRespawn(1.25f);
        return true;
    }
}
