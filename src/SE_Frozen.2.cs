/*
 * A status effect that stops movement by forcing speed to zero while it is active. It also moves
 * each start effect instance back onto its parent after base setup has created them.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Zenvodor/SE/Frozen")]
public class SE_Frozen : StatusEffect {
    public override void Setup(Character character) {
        base.Setup(character);

        foreach (GameObject obj in m_startEffectInstances)
            obj.transform.localPosition = Vector3.zero;
    }

    public override void UpdateStatusEffect(float dt) {
        base.UpdateStatusEffect(dt);
    }

    public override void ModifySpeed(float baseSpeed, ref float speed) {
        speed = 0f;
    }
}
