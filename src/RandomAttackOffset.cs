/*
 * Each projectile burst re-rolls the attack offset uniformly between minus and plus the configured
 * value, then returns true.
 */
using System;
using UnityEngine;

public class RandomAttackOffset : SkyheimAttack {
    [SerializeField]
    float _attackOffset;

    public override bool OnFiringProjectileBurst(Player player, Attack attack)
    {
        attack.m_attackOffset = UnityEngine.Random.Range(-_attackOffset, _attackOffset);
        return true;
    }
}
