/*
 * Unit data asset, creatable from the editor's Quarantine/Unit menu, that stores a creature type
 * together with animator controllers, sprites and prefabs assigned in the Inspector. Each private
 * serialized field is paired with a read-only property, so other code can read but not reassign
 * them. The list properties return the same list objects the asset holds, so callers can still add
 * or remove items.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "h_newunit", menuName = "Quarantine/Unit")]
public class UnitDataScriptableObject : ScriptableObject
{
    public CreatureTemplate.CreatureType UnitType => unitType;
    public Sprite SpriteDeath => spriteDeath;
    public Sprite SpriteAfterDeath => spriteAfterDeath;
    public Sprite SpriteAfterSpawn => spriteAfterSpawn;
    public Sprite SpriteAfterMelee => spriteAfterMelee;
    public RuntimeAnimatorController Animator => animator;
    public List<GameObject> Prefabs => prefabs;
    public List<RuntimeAnimatorController> Animators => animators;
    public List<Sprite> SpritesAfterSpawn => spritesAfterSpawn;
    
    [SerializeField] private CreatureTemplate.CreatureType unitType;
    [SerializeField] private RuntimeAnimatorController animator;
    [SerializeField] private Sprite spriteDeath;
    [SerializeField] private Sprite spriteAfterDeath;
    [SerializeField] private Sprite spriteAfterSpawn;
    [SerializeField] private Sprite spriteAfterMelee;
    [SerializeField] private List<RuntimeAnimatorController> animators;
    [SerializeField] private List<GameObject> prefabs;
    [SerializeField] private List<Sprite> spritesAfterSpawn;
}
