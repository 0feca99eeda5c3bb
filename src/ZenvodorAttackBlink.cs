/*
 * Turns an attack into a short teleport. The animation speed is raised when the attack starts. On
 * trigger, the player moves along the aim direction up to a distance that scales with quality,
 * stopping short of the first surface hit.
 */
using UnityEngine;

public class ZenvodorAttackBlink : ZenvodorAttack {
    public float Speed = 2f;

    public override void OnAttackStarted(Player player, Attack attack) {
        attack.m_zanim.SetSpeed(Speed);
    }

    public override bool OnAttackTrigger(Player player, Attack attack) {
        // Covers world, building, character, hitbox and vehicle layers, so the blink stops at any
        // of them.
        int mask = LayerMask.GetMask(new string[] {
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
        });

        // The ray starts 1.5 units above the player's position along the player's up axis.
        Vector3 origin = player.transform.position + player.transform.up * 1.5f;
        Vector3 aimDir = player.GetAimDir(origin);

        // Range grows 5 units per quality level above 1; for example, quality 3 gives 25.
        float distance = 15f + (attack.GetWeapon().m_quality - 1) * 5;

        Vector3 target;
        if (Physics.Raycast(origin, aimDir, out RaycastHit rayInfo, distance, mask, QueryTriggerInteraction.Ignore)) {
            // Steps back one unit along the aim direction so the target sits in front of the
            // surface.
            target = rayInfo.point + aimDir * -1;
        } else
            target = origin + aimDir * distance;

        player.m_teleportCooldown = 2f;
        player.TeleportTo(target, player.GetLookYaw(), false);
        player.m_teleportTimer = 20f;
        return true;
    }
}
