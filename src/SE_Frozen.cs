/*
 * Status effect that holds a character in place by forcing movement speed to zero. After the base
 * setup creates the start visuals, it recentres them on their attach point.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/SE/Frozen")]
public class SE_Frozen : StatusEffect {
    public override void Setup(Character character)
    {
        base.Setup(character);
        foreach (GameObject gameObject in m_startEffectInstances) {
            gameObject.transform.localPosition = Vector3.zero;
        }
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
    }

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        speed = 0;
    }
}
