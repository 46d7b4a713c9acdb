/*
 * Adds up the noise emitted by left-side units in campaign mode. When the total reaches the
 * mission's noise level, it starts a cooldown and spawns every zombie type listed in the noise
 * deck. Each left unit that implements INoiseEntity receives the single shared NoiseEmitter, which
 * forwards to OnNoise. FixedUpdate must be called on every fixed step: outside a cooldown it
 * drains noise at the configured rate and raises CooldownEnded on the first step after a cooldown.
 * Outside campaign mode nothing is subscribed and the update and noise calls return at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NoiseManager : IDisposable
{
    public float MaxNoise { get; private set; }
    public float Noise { get; private set; }
    /// <summary>
    /// Setting IsCooldown, to any value, resets Noise to zero and starts a cooldown of
    /// noiseCooldownSec from the current fixed time. Reading it compares the current time against
    /// that end time.
    /// </summary>
    public bool IsCooldown { get { return Time.fixedTime < cooldownEndTime; } private set { Noise = 0; cooldownEndTime = Time.fixedTime + noiseCooldownSec; } }
    /// <summary>
    /// The event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action CooldownEnded = () => { };

    private UnitRegister unitRegister;
    private List<CreatureTemplate.CreatureType> noiseZombieDeck = new List<CreatureTemplate.CreatureType>();
    private ZombieSpawner zombieSpawner;
    private NoiseEmitter noiseEmitter;
    
    private float noiseReduceSpeedPerSec;
    private float noiseCooldownSec;
    /// <summary>
    /// float.MinValue keeps IsCooldown false until the first cooldown starts.
    /// </summary>
    private float cooldownEndTime = float.MinValue;
    private bool prevIsCooldown = false;
    private bool isActive;


    public NoiseManager(UnitRegister unitRegister, ZombieSpawner zombieSpawner)
    {
        this.unitRegister = unitRegister;
        this.zombieSpawner = zombieSpawner;

        this.isActive = GameController.Settings.Mode == GameController.Mode.Campaign;

        if (!this.isActive)
        {
            return;
        }

        this.noiseEmitter = new NoiseEmitter(this);
        unitRegister.LeftUnitAdded += UnitRegister_HumanAdded;

        // Sometimes battle editor tests use Battle settings to specify noise deck and do not set it to mission.
        // Anyway we default to noise deck from battle settings
        string[] noiseZombieDeckStrList;
        if (!string.IsNullOrEmpty(BattleParams.Instance.NoiseZombieDeck))
        {
            noiseZombieDeckStrList = BattleParams.Instance.NoiseZombieDeck.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
        else
        {
            noiseZombieDeckStrList = GameController.Settings.Mission.NoiseDeck.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // Deck entries are unit names separated by spaces. Names that fail to parse are skipped,
        // and a repeated name spawns its type once for each occurrence.
        foreach (var s in noiseZombieDeckStrList)
        {
            CreatureTemplate.CreatureType type;
            if (CreatureTemplate.ParseUnit(s, out type, true))
            {
                noiseZombieDeck.Add(type);
            }
        }

        noiseReduceSpeedPerSec = BattleParams.Instance.NoiseReduceSpeed;
        MaxNoise = GameController.Settings.Mission.NoiseLevel;
        noiseCooldownSec = BattleParams.Instance.NoiseCooldownSec;
    }

    public void Dispose()
    {
        unitRegister.LeftUnitAdded -= UnitRegister_HumanAdded;
        unitRegister = null;
    }

    public void FixedUpdate(float deltaTime)
    {
        if (!isActive)
        {
            return;
        }

        if (IsCooldown)
        {
            // prevIsCooldown lets the first step outside the cooldown report that the cooldown has
            // ended.
            prevIsCooldown = true;
        }
        else
        {
            float reduce = noiseReduceSpeedPerSec * deltaTime;
            // For example, a rate of 10 per second with deltaTime 0.02 removes 0.2, and the result
            // is clamped at zero.
            Noise = Math.Max(Noise - reduce, 0);

            // Detect cooldown check differently to avoid frame-dependency of reduce actions and
            // fix a timing when CooldownEnded should occure
            if (prevIsCooldown)
            {
                CooldownEnded();
            }

            prevIsCooldown = false;
        }
    }

    private void UnitRegister_HumanAdded(ICommonBehaviour unit)
    {
        var noiseEntity = unit as INoiseEntity;
        if (noiseEntity != null)
        {
            noiseEntity.NoiseEmitter = noiseEmitter;
        }
    }

    private void OnNoise(int noiseAmount)
    {
        if (!isActive)
        {
            return;
        }

        // Noise made during a cooldown is dropped and is not reported.
        if (IsCooldown)
        {
            return;
        }

        Noise += noiseAmount;

        Events.Instance.RaiseBattleNoise(noiseAmount);

        // For example, with MaxNoise 100, Noise 95 plus 10 reaches 105 and starts the cooldown.
        // Noise is then reset to 0, so the excess is lost.
        if (Noise >= MaxNoise)
        {
            IsCooldown = true;

            // Generate zombies
            foreach (var type in noiseZombieDeck)
            {
                zombieSpawner.SpawnOneUnit(type);
            }
        }
    }

    //-----Inner classes------------------------------------

    public interface INoiseEntity
    {
        NoiseEmitter NoiseEmitter { get; set; }
    }

    /// <summary>
    /// Forwards noise to the owning manager's private OnNoise. One instance is shared by every
    /// registered unit.
    /// </summary>
    public class NoiseEmitter
    {
        private NoiseManager manager;

        public NoiseEmitter(NoiseManager manager)
        {
            this.manager = manager;
        }

        public void EmitNoise(int noiseAmount)
        {
            manager.OnNoise(noiseAmount);
        }
    }
}
