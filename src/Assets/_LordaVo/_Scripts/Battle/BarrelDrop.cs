/*
 * Plays a barrel drop animation and reacts to its animation events in order: the first event plays
 * a hit sound and spawns a dust effect and a barrel explosion, and the second spawns the barrel
 * unit on the left team and removes this object.
 */
using UnityEngine;

public class BarrelDrop : MonoBehaviour
{
    [SerializeField] private string barrelType = "barrel";
    [SerializeField] private CommonBaseBehaviour barrelInstance;

    [SerializeField] private Animator animator;
    [SerializeField] private AnimationEventHandler animationHandler;

    private int eventCount;

    private CreatureTemplate.CreatureType Type
    {
        // Parsed from the serialized string on every access, so barrelType must exactly match a
        // CreatureType member name or Enum.Parse throws.
        get { return (CreatureTemplate.CreatureType) System.Enum.Parse(typeof (CreatureTemplate.CreatureType), barrelType); }
    }

    private void Awake()
    {
        var animation = Type + "_drop";
        animator.Play(animation);
        animationHandler.AnimationEvent = OnAnimationEvent;
    }

    private void OnAnimationEvent()
    {
        eventCount++;

        // Events past the second are counted but trigger nothing, and in practice the object is
        // destroyed on the second.
        if (eventCount == 1)
        {
            OnBehindGround();
        }
        else if (eventCount == 2)
        {
            OnHitGround();
        }
    }

    private void OnBehindGround()
    {
        SoundManager.Instance.BarrelHit();
        Instantiate(GameController.Instance.BattleEffects.FxDustExplosion, transform.position, Quaternion.identity);
        var barrelExplosion = Instantiate(GameController.Instance.Explosions.BarrelExplosion, transform.position,
            Quaternion.identity);
        barrelExplosion.Init(Type);
    }

    private void OnHitGround()
    {
        var barrel = Instantiate(barrelInstance, transform.position, Quaternion.identity);
        barrel.Init(UnitTeam.Left);

        Destroy(gameObject);
    }
}
