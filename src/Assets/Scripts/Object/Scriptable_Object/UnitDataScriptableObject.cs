/*
 * Asset, creatable from the editor's Create menu, that bundles the presentation data for one
 * creature type: the type itself, a main animator controller, three sprites, and lists of animator
 * controllers and prefabs. All fields are set in the inspector and exposed through read-only
 * properties. The lists are returned by reference, so a caller that modifies one changes the
 * asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "h_newunit", menuName = "Quarantine/Unit")]
public class UnitDataScriptableObject : ScriptableObject
{
    [SerializeField] private CreatureTemplate.CreatureType unitType;
    [SerializeField] private RuntimeAnimatorController animator;
    [SerializeField] private Sprite spriteDeath;
    [SerializeField] private Sprite spriteAfterDeath;
    [SerializeField] private Sprite spriteAfterSpawn;
    [SerializeField] private List<RuntimeAnimatorController> animators;
    [SerializeField] private List<GameObject> prefabs;

    public CreatureTemplate.CreatureType UnitType
    {
        get { return unitType; }
    }

    public RuntimeAnimatorController Animator
    {
        get { return animator; }
    }

    public Sprite SpriteDeath
    {
        get { return spriteDeath; }
    }

    public Sprite SpriteAfterDeath
    {
        get { return spriteAfterDeath; }
    }

    public Sprite SpriteAfterSpawn
    {
        get { return spriteAfterSpawn; }
    }

    public List<RuntimeAnimatorController> Animators
    {
        get { return animators; }
    }

    public List<GameObject> Prefabs
    {
        get { return prefabs; }
    }
}
