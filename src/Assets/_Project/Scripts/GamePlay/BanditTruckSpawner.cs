/*
 * Connects the generic door spawner to the bandit truck: the door animation is played and reset
 * through the truck controller, and each door trigger from the truck plays the door sound and
 * releases one queued unit. Units appear at the truck's door position and start the truck's
 * rolling-touch effect as they come out.
 */
using UnityEngine;
using DG.Tweening;

public class BanditTruckSpawner : CarsDoorSpawner<BanditTruckController>
{
    [SerializeField]
    private AudioSource doorAudioSource;

    public override float XPosUnderShooterFire
    {
        get { return transform.position.x; }
    }

    protected override void StartStateControlCoroutine()
    {
        StartCoroutine(CoMain());
    }

    protected override void SubscribeOnDoorAnimationEvent()
    {
        CarController.DoorTrigger += DoorEvent;
    }

    private void DoorEvent()
    {
        SoundManager.Instance.PlayBusDoors(doorAudioSource, false);
        DoorTriggered();
    }

    protected override bool IsDoorClipEnded()
    {
        // Treats the clip as finished once layer 0's normalized time reaches 1, which is one full
        // play.
        return CarController.DoorAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
    }

    protected override void PlayDoorAnimator()
    {
        CarController.PlayDoorAnimation();
    }

    protected override void ResetDoorAnimator()
    {
        CarController.ResetDoorAnimation();
    }

    protected override Vector2 GetDoorSpawnXZ()
    {
        return CarController.GetDoorXZ();
    }

    protected override void SpawnFromDoor(CreatureTemplate.CreatureType unit)
    {
        CarController.LayerEffects.StartRollingTouch();
        base.SpawnFromDoor(unit);
    }
}
