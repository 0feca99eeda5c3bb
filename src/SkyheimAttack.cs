/*
 * Base component for item attack hooks, with one virtual method for each stage of an attack, from
 * start through projectile bursts to stop. The defaults do nothing, and the bool hooks return
 * true, so subclasses override only the stages they need.
 */
using UnityEngine;

public class SkyheimAttack : MonoBehaviour
{
    public virtual bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon) => true;
    public virtual void OnAttackStarted(Player player, Attack attack) { }
    public virtual bool OnAttackTrigger(Player player, Attack attack) => true;
    public virtual void OnAttackUpdate(Player player, Attack attack, float dt) { }
    public virtual bool OnFiringProjectileBurst(Player player, Attack attack) => true;
    public virtual void OnProjectileFired(Player player, Attack attack, IProjectile projectile) { }
    public virtual void OnAttackStop(Player player, Attack attack) { }
}
