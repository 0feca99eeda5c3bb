/*
 * A base component with a hook for each stage of a player attack. Unless a subclass overrides
 * them, the bool hooks return true and the other hooks do nothing.
 */
using UnityEngine;

/// <summary>
/// Surrogate Class that I can attach to Player Attacks
/// </summary>
public class ZenvodorAttack : MonoBehaviour {
    public virtual bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon) {
        return true;
    }

    public virtual void OnAttackStarted(Player player, Attack attack) {
    }

    public virtual bool OnAttackTrigger(Player player, Attack attack) {
        return true;
    }

    public virtual void OnAttackUpdate(Player player, Attack attack, float dt) {

    }

    public virtual bool OnFiringProjectileBurst(Player player, Attack attack) {
        return true;
    }

    public virtual void OnProjectileFired(Player player, Attack attack, IProjectile projectile) {
    }

    public virtual void OnAttackStop(Player player, Attack attack) {
    }
}
