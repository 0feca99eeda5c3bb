/*
 * On each projectile burst, sets the attack offset to a random value between minus and plus the
 * configured amount, then lets the burst go ahead.
 */
using UnityEngine;

public class RandomAttackOffset : ZenvodorAttack {
    [SerializeField]
    private float _attackOffset;

    public override bool OnFiringProjectileBurst(Player player, Attack attack) {
        attack.m_attackOffset = Random.Range(-_attackOffset, _attackOffset);
        return true;
    }
}
