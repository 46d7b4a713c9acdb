/*
 * Asset holding one set's battle art and exposing its serialized holders read-only.
 * BackgroundManager takes parallax sprites by key from Parallax, and background and foreground
 * prefabs by name from Backgrounds and Foregrounds.
 */
using UnityEngine;

public class SetBattleResourcesScriptable : ScriptableObject
{
    [SerializeField] private SpriteHolder parallax;
    [SerializeField] private SpriteHolder barricade;
    [SerializeField] private PrefabsHolder backgrounds;
    [SerializeField] private PrefabsHolder foregrounds;
    public SpriteHolder Parallax
    {
        get { return parallax; }
    }

    public SpriteHolder Barricade
    {
        get { return barricade; }
    }

    public PrefabsHolder Backgrounds
    {
        get { return backgrounds; }
    }

    public PrefabsHolder Foregrounds
    {
        get { return foregrounds; }
    }
}
