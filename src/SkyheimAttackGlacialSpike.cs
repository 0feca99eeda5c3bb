/*
 * Glacial spike attack that fires a number of projectile bursts scaled by quality, creating spawn
 * effects and a random aim offset for each burst. After the trigger, OnAttackUpdate keeps calling
 * UpdateProjectile once the attack is done, until every burst has fired, and then clears
 * _attackTriggered. That flag lives on the component, so every attack using this component shares
 * it.
 */
using UnityEngine;

public class SkyheimAttackGlacialSpike : SkyheimAttack
{
    [SerializeField] private int _baseProjectileBursts = 3;
    [SerializeField] private int _projectileBurstPerQuality = 1;
    [SerializeField] private EffectList _spawnEffects = new EffectList();
    [SerializeField] private float _attackOffset = 0;

    private bool _attackTriggered;

    public override bool OnAttackStart(Attack attack, Player player, ItemDrop.ItemData weapon)
    {
        // Bursts scale with quality and are written into the running attack. With the
        // defaults, quality 1 fires 3 and quality 3 fires 5.
        attack.m_projectileBursts = _baseProjectileBursts + _projectileBurstPerQuality * (weapon.m_quality - 1);
        return true;
    }

    public override bool OnAttackTrigger(Player player, Attack attack)
    {
        _attackTriggered = true;
        return true;
    }

    public override void OnAttackUpdate(Player player, Attack attack, float dt)
    {
        // The extra updates run only after the attack itself reports done and only between trigger
        // and the final burst.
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

        // The offset is drawn between -_attackOffset and +_attackOffset; with the default of 0,
        // every burst gets offset 0.
        var offset = Random.Range(-_attackOffset, _attackOffset);
        attack.m_attackOffset = offset;
        return true;
    }
}
