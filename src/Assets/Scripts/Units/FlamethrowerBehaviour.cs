/// <summary>
/// Human with a flamethrower: shoots like any ranged human (his weapon's damage is fire, which sets
/// the targets burning), with the roar of his flamethrower for a shot.
/// </summary>
public class FlamethrowerBehaviour : HumanRangeBehaviour
{
    protected override void Fire(bool spawnBullet, bool playSound = true)
    {
        if (playSound)
        {
            SoundManager.Instance.PlayFlamethrower(BattleUnit.AudioSource);
        }

        base.Fire(spawnBullet, false);
    }
}
