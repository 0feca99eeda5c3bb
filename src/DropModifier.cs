/*
 * ScriptableObject that, when Apply runs with a scene loaded, resolves its item name to a prefab
 * and appends its drop entry to the drops of the named enemy prefab; each call appends again.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Skyheim/DropModifier")]
public class DropModifier : ScriptableObject
{
    [PrefabReferenceType(typeof(CharacterDrop))]
    public string EnemyDrop;
    
    [PrefabReferenceType(typeof(ItemDrop))]
    public string ItemDrop;
    public CharacterDrop.Drop Drop = new CharacterDrop.Drop();

    public void Apply()
    {
        this.Drop.m_prefab = ZNetScene.instance.GetPrefab(ItemDrop);
        CharacterDrop characterDrop = ZNetScene.instance.GetPrefab(EnemyDrop).GetComponent<CharacterDrop>();
        characterDrop.m_drops.Add(Drop);
    }
}
