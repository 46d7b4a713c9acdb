/*
 * Tracks the morale-capable units of both sides through unit register events and turns each unit's
 * morale debuff on or off every sixth tick and once more when the battle ends. The constructor
 * subscribes, and sets IsEnabled, only when morale is on in the battle parameters, and Dispose
 * unsubscribes only in that case. Each side is evaluated in its own pass, which fills the buffer
 * and debuffer lists, uses them and clears them, so those lists hold nothing between passes.
 */
using System;
using System.Collections.Generic;

// Battle morale effect manager.
// Currently implemented as follows:
// 1) Check morale position of every unit (x in pixels). Morale effects are caused 
// by units (buffers and debuffers). Buffers and (teammates) debuffers are valid
// for every unit in team.
// 2) Buffers and debuffers have its own effects aura size (left and right).
// 3) Every unit in team checks morale effect and apply debuff if needed.

public class MoraleV2Manager : IDisposable
{
	public bool IsEnabled { get; set; }

	private UnitRegister unitRegister;
    /// <summary>
    /// Left-side units go to humans and right-side units go to zombies, and only units that
    /// implement IMoraleEntity are kept.
    /// </summary>
    private List<IMoraleEntity> humans = new List<IMoraleEntity>();
    private List<IMoraleEntity> zombies = new List<IMoraleEntity>();
    /// <summary>
    /// These are scratch lists that one UpdateTeams(team1, team2) pass fills and then clears before
    /// it returns.
    /// </summary>
    private List<IMoraleEntity> buffers = new List<IMoraleEntity>();
    private List<IMoraleEntity> debuffers = new List<IMoraleEntity>();

    public MoraleV2Manager(UnitRegister unitRegister)
    {
        if (!BattleParams.Instance.MoraleOn) return;

        IsEnabled = true;

		this.unitRegister = unitRegister;

		unitRegister.LeftUnitAdded += UnitRegister_HumanAdded;
		unitRegister.LeftUnitRemoved += UnitRegister_HumanRemoved;
		unitRegister.RightUnitAdded += UnitRegister_ZombieAdded;
		unitRegister.RightUnitRemoved += UnitRegister_ZombieRemoved;

        GameController.Instance.BattleEnded += OnBattleEnded;
    }

    public void Dispose()
    {
        if (!IsEnabled) return;

        unitRegister.LeftUnitAdded -= UnitRegister_HumanAdded;
		unitRegister.LeftUnitRemoved -= UnitRegister_HumanRemoved;
		unitRegister.RightUnitAdded -= UnitRegister_ZombieAdded;
		unitRegister.RightUnitRemoved -= UnitRegister_ZombieRemoved;
		unitRegister = null;

        // Required for PVP mode only
        if (GameController.Instance != null)
        {
           GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

	private void UnitRegister_HumanAdded(ICommonBehaviour unit)
	{
        var moraleEntity = unit as IMoraleEntity;
        if (moraleEntity != null)
        {
            humans.Add(moraleEntity);
        }
	}

	private void UnitRegister_HumanRemoved(ICommonBehaviour unit)
	{
        var moraleEntity = unit as IMoraleEntity;
        if (moraleEntity != null)
        {
            // The debuff is cleared before the unit leaves the list, because no later pass would
            // reach the unit to reset it.
            moraleEntity.ApplyMoraleDebuff(false);
            humans.Remove(moraleEntity);
        }
    }

	private void UnitRegister_ZombieAdded(ICommonBehaviour unit)
	{
        var moraleEntity = unit as IMoraleEntity;
        if (moraleEntity != null)
        {
            zombies.Add(moraleEntity);
        }
    }

	private void UnitRegister_ZombieRemoved(ICommonBehaviour unit)
	{
        var moraleEntity = unit as IMoraleEntity;
        if (moraleEntity != null)
        {
            moraleEntity.ApplyMoraleDebuff(false);
            zombies.Remove(moraleEntity);
        }
    }

    //-----Managing-------------------------------------------

    public void Update(int tick)
    {
        if (!IsEnabled)
        {
            return;
        }

        // The recalculation runs only on ticks divisible by six, for example ticks 0, 6 and 12.
        if (tick % 6 != 0)
        {
            return;
        }
        
        UpdateTeams();
    }

    private void UpdateTeams()
    {
        // Each side is evaluated once as team1, together with the enemy debuffers found in the
        // other side.
        UpdateTeams(humans, zombies);
        UpdateTeams(zombies, humans);
    }

    private void UpdateTeams(List<IMoraleEntity> team1, List<IMoraleEntity> team2)
    {
        // find buffers and debuffers in team1
        foreach (var entity in team1)
        {
            // A positive aura makes the unit a buffer for its own team. Otherwise a unit flagged
            // as a teammates debuffer counts against its own team.
            if (entity.MoraleAura > 0)
            {
                buffers.Add(entity);
            }
            else if (entity.IsTeammatesDebuffer)
            {
                debuffers.Add(entity);
            }
        }

        // find debuffers in team2
        foreach (var entity in team2)
        {
            // An enemy with a negative aura that is not a teammates debuffer lowers team1's
            // morale.
            if (entity.MoraleAura < 0 && !entity.IsTeammatesDebuffer)
            {
                debuffers.Add(entity);
            }
        }

        // update every unit in team1
        foreach (var entity in team1)
        {
            int moraleEffect = 0;

            // count buffer effect
            float pos = entity.MoralePosition;
            foreach (var buffer in buffers)
            {
                int bpos = buffer.MoralePosition;
                // The range runs from position minus left size to position plus right size, with
                // both ends included. For example, bpos 100, left 30 and right 50 cover positions
                // 70 through 150.
                if (bpos - buffer.MoraleAuraLeft <= pos && pos <= bpos + buffer.MoraleAuraRight)
                {
                    moraleEffect += buffer.MoraleAura;
                }
            }

            // count debuffer effect
            foreach (var debuffer in debuffers)
            {
                if (debuffer == entity)
                {
                    // debuffers are not affected by their own debuff
                    continue;
                }

                int dpos = debuffer.MoralePosition;
                if (dpos - debuffer.MoraleAuraLeft <= pos && pos <= dpos + debuffer.MoraleAuraRight)
                {
                    moraleEffect += debuffer.MoraleAura;
                }
            }

            int moraleLevel = entity.MoraleInitial + moraleEffect;
            // The debuff applies only when the sum is below zero. For example, initial morale 2
            // with one covering debuffer of aura -3 gives -1, so the unit is debuffed.
            bool applyDebuff = moraleLevel < 0;
            entity.ApplyMoraleDebuff(applyDebuff);
        }

        buffers.Clear();
        debuffers.Clear();
    }

    private void OnBattleEnded()
    {
        // This final pass runs whatever the tick is.
        UpdateTeams();
    }


    //-----Interface----------------------------------------

    public interface IMoraleEntity
    {
        /// <summary>
        /// The sign of MoraleAura decides the role: a positive value makes a buffer and a negative
        /// value makes an enemy debuffer. Positions and aura sizes share the same integer units.
        /// </summary>
        int MoralePosition { get; }
        int MoraleInitial { get; }
        int MoraleAura { get; }
        int MoraleAuraLeft { get; }
        int MoraleAuraRight { get; }
        bool IsTeammatesDebuffer { get; }

        void ApplyMoraleDebuff(bool applyDebuff);
    }
}
