/// <summary>
/// A zombie that is never elite and that has its Agility and Aggression set to zero after the
/// common zombie initialization.
/// </summary>
public class TutorialZombieBehaviour : ZombieBehaviour {

    protected override void InitCommonZombie(UnitTeam team, CreatureTemplate.CreatureType creatureType, BattleUnit battleUnit, int spawnLookDirectionX, ResurrectType resType, bool waitingForHumansHire = false) {
        base.InitCommonZombie(team, creatureType, battleUnit, spawnLookDirectionX, resType);
        Creature.Agility = 0;
        Creature.Aggression = 0;
    }

    protected override bool CheckIfElite() {
        return false;
    }
}
