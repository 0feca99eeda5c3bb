/*
 * Melee proc effect. When the holder lands a melee or held-melee hit, a roll against the chance
 * for the current item level can fire. On success it plays hit visuals on the holder and sends a
 * copy of the hit to the target as a second damage RPC. Only one set of hit visuals exists at a
 * time: each proc replaces the last, and Stop removes whatever remains.
 */
using System;
using skyheim;
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/SE/Windfury")]
public class SE_Windfury : StatusEffect {
    [Header("SE_Windfury")]
    [SerializeField]
    EffectList _onDamageDealtEffects;

    [SerializeField, Tooltip("Proc Chance per item level.")]
    float[] _procChance = new float[] { 0.2f, 0.25f, 0.3f, 0.4f, 0.45f };

    float _currentProcChance = 0.2f;
    GameObject[] _activeOnHitEffects;

    public override void Setup(Character character)
    {
        base.Setup(character);
    }

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        // Item level indexes the table from 1, so with the defaults level 1 reads 0.2 and level 5
        // reads 0.45.
        _currentProcChance = _procChance[itemLevel - 1];
        base.SetLevel(itemLevel, skillLevel);
    }

    public override string GetTooltipString()
    {
        // Shown as a whole percent, for example 0.45 becomes 45.
        float totalProc = Mathf.Round(_currentProcChance * 100);
        string detailedDesc = SkyheimPlugin.L("$sh_se_rune_windfury_desc_detailed", totalProc);
        return m_tooltip + "\n" + detailedDesc;
    }

    public void OnDamageDealt(Character target, HitData hit)
    {
        bool IsMeleeAttack(Attack attack) { return attack.m_attackType == Attack.AttackType.Melee || attack.m_attackType == Attack.AttackType.HoldingMelee; }
        if (hit.GetAttacker() is Humanoid attacker) {
            // Ranged and other attack types never proc, and a 0.2 chance passes about one roll in
            // five.
            if (IsMeleeAttack(attacker.m_currentAttack) && UnityEngine.Random.Range(0f, 1f) <= _currentProcChance) {
                ApplyOnHitEffect();
                // The extra damage RPC carries a cloned hit rather than the original object.
                HitData hitData = hit.Clone();
                target.m_nview.InvokeRPC("RPC_Damage", hitData);
            }
        }
    }

    public override void Stop()
    {
        base.Stop();
        RemoveOnHitEffects();
    }
    
    private void RemoveOnHitEffects()
    {
        if (_activeOnHitEffects != null && ZNetScene.instance != null) {
            foreach (GameObject gameObject in _activeOnHitEffects) {
                if (gameObject) {
                    ZNetView component = gameObject.GetComponent<ZNetView>();
                    if (component.IsValid()) {
                        // Ownership is claimed first so this client can destroy the networked
                        // effect object.
                        component.ClaimOwnership();
                        component.Destroy();
                    }
                }
            }
            _activeOnHitEffects = null;
        }
    }

    private void ApplyOnHitEffect() 
    {
        RemoveOnHitEffects();
        float radius = m_character.GetRadius();
        int playerModel = m_character is Player player ? player.GetPlayerModel() : -1;
        _activeOnHitEffects = _onDamageDealtEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation, m_character.transform, radius * 2f, playerModel);
    }
}
