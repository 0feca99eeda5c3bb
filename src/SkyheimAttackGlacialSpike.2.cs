/*
 * Glacial spike attack that fires more projectile bursts at higher weapon quality and keeps firing
 * them after the attack itself is done. OnAttackTrigger sets a flag, and while it is set and the
 * attack is done, OnAttackUpdate keeps calling UpdateProjectile until every burst has fired, then
 * clears the flag. Each burst plays the spawn effects and picks a random attack offset.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class SkyheimAttackGlacialSpike : SkyheimAttack
{
    [SerializeField] private float      _attackOffset;
    [SerializeField] private int        _baseProjectileBursts        = 3;
    [SerializeField] private int        _projectileBurstPerQuality   = 1;
    [SerializeField] private EffectList _spawnEffects                = new EffectList();

    private bool _attackTriggered;

    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        // Writes into the weapon's shared attack data; with the defaults, quality 1 gives 3 bursts
        // and quality 3 gives 5.
        weapon.m_shared.m_attack.m_projectileBursts = _baseProjectileBursts + _projectileBurstPerQuality * (weapon.m_quality - 1);
        return true;
    }

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        _attackTriggered = true;
        return true;
    }

    public override void OnAttackUpdate(Player player, Attack attack, float dt)
    {
        if (_attackTriggered && attack.m_attackDone)
        {
            if (attack.m_projectileBurstsFired < attack.m_projectileBursts)
            {
                attack.UpdateProjectile(dt);
            }
            else
            {
                _attackTriggered = false;
            }
        }
    }

    public override bool OnFiringProjectileBurst(Player player, Attack attack)
    {
        _spawnEffects.Create(player.transform.position, player.transform.rotation);

        // Random offset within plus or minus _attackOffset; at 0, every burst uses offset 0.
        var offset = UnityEngine.Random.Range(-_attackOffset, _attackOffset);
        attack.m_attackOffset = offset;
        return true;
    }
}
