/*
 * Blink attack that speeds up the attack animation when it starts and teleports the player along
 * the aim direction when it triggers. The distance grows with weapon quality, and the jump stops
 * short of the first surface the ray hits.
 */
using UnityEngine;

public class SkyheimAttackBlink : SkyheimAttack
{
    public float Speed = 2f;

    public override void OnAttackStarted(Player player, Attack attack)
    {
        attack.m_zanim.SetSpeed(Speed);
    }

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        // Find the point where the player is going to teleport to
        int teleportRayMask = LayerMask.GetMask(
                "Default",
                "static_solid",
                "Default_small",
                "piece",
                "piece_nonsolid",
                "terrain",
                "character",
                "character_net",
                "character_ghost",
                "hitbox",
                "character_noenv",
                "vehicle"
            );

        // The ray starts 1.5 units up the player's up axis rather than at the feet.
        Vector3 startPos = player.transform.position + player.transform.up * 1.5f;
        Vector3 direction = player.GetAimDir(startPos);
        // Quality 1 gives 15 units; quality 3 gives 15 + 2 * 5 = 25.
        float teleportDistance = 15 + (attack.GetWeapon().m_quality - 1) * 5;
        Vector3 endPos;
        if (Physics.Raycast(startPos, direction, out RaycastHit hit, teleportDistance, teleportRayMask, QueryTriggerInteraction.Ignore))
        {
            // Stepping one unit back along the ray keeps the end point off the surface that was
            // hit.
            endPos = hit.point + direction * -1;
        }
        else
        {
            endPos = startPos + direction * teleportDistance;
        }

        player.m_teleportCooldown = 2;
        player.TeleportTo(endPos, player.GetLookYaw(), false);
        player.m_teleportTimer = 20;
        return true;
    }
}
