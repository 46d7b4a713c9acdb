/*
 * Spawner turns deck strings into timed waves of creature and delay cards and plays them from a
 * coroutine, handing each creature card to AutoSpawn, which subclasses override. InitWaves parses
 * the decks first, Restart moves the spawner out of Stopped, and CoMain then runs CoLoop over
 * CurrentWave until the mission time is reached, at which point CoFinalWave takes over. When the
 * main loop or final wave finishes, CoMain calls Stop and waits for the next Restart. Event
 * missions advance through a list of sub-waves each time the current one wraps. SpawnUnit builds
 * the unit that subclasses actually place in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class Spawner : MonoBehaviour
{
    [SerializeField]
    private BattleUnit battleUnitPrefab;

    private SpawnerState state;
    /// <summary>
    /// Kept as a field so each MoveNext made when CoLoop wraps a wave carries over to the next
    /// wrap.
    /// </summary>
    private List<List<DeckItem>>.Enumerator currentEventWave;
    private List<List<DeckItem>> eventMissionWaves;
    private List<DeckItem> mainWave;
    private List<DeckItem> finalWave;

    /// <summary>
    /// Starts with an empty handler so CoLoop can raise it without a null check.
    /// </summary>
    public event Action WaveRestarting = () => { };

    public abstract float XPosUnderShooterFire { get; }

    public enum SpawnerState
    {
        Stopped,
        Starting,
        Active
    }

    public UnitTeam Team { get; private set; }
    /// <summary>
    /// Restart sets Starting, CoMain switches it to Active when it picks it up, and Stop returns it
    /// to Stopped.
    /// </summary>
    public SpawnerState State { get { return state; } protected set { state = value; } }
    protected List<DeckItem> CurrentWave { get; set; }
    protected int CurrentCardIndex { get; private set; }
    protected BattleUnit BattleUnitPrefab { get { return battleUnitPrefab; } }

    public bool IsStopped { get { return State == SpawnerState.Stopped; } }

    /// <summary>
    /// While true, CoLoop holds at card index 0 and spawns nothing.
    /// </summary>
    public bool FreezeOnFirstCard { get; protected set; }

    /// <summary>
    /// Carries everything SpawnUnit hands to the new behaviour through SpawnerInitialization.
    /// </summary>
    public class SpawnInfo
    {
        public UnitTeam Team { get; set; }
        public BattleUnit BattleUnit { get; set; }
        public CreatureTemplate.CreatureType RealType { get; set; }
        public CommonUnitBehaviour.ResurrectType ResurrectType { get; set; }
        public CreatureTemplate.CreatureType VisualType { get; set; }
        public int SpawnLookDirectionX { get; set; }
        public int ResurrectCounter { get; set; }
        public bool FromStartWave { get; set; }
    }

    /// <summary>
    /// Seconds of normal waves before the final wave; -1 after InitWithDeckString, and in event
    /// missions the sum of all sub-wave delays.
    /// </summary>
    private int missionTimeSeconds = -1;
    // время в секундах от начала подхода обычных волн и старта финальной 
    public int SecondsFromStartToFinalWave
    {
        // Example: 120 mission seconds and a final wave that starts with delays 5 and 10 give 135.
        get
        {
            // в миссии без финальной волны будет много-много
            if (finalWave == null)
            {
                return Int32.MaxValue;
            }

            var resultMission = missionTimeSeconds;

            resultMission += FinalWavePrepareTime;

            return resultMission;
        }
    }

    // время в секундах от старта финальной волны и до начала по факту спавна юнитов
    private int FinalWavePrepareTime
    {
        // Adds only the leading delay cards and stops at the first creature card, so delays after
        // a creature do not count.
        get
        {
            if (finalWave == null)
            {
                return 0;
            }

            int result = 0;
            foreach (var card in finalWave)
            {
                if (card.Type == DeckItem.ItemType.Delay)
                {
                    result += card.DelaySec;
                }
                else
                {
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Each match is a run of cards ending in one digit and '!', and the digit is how many times
    /// that run is queued. Example: "A 5 3!B 10 2!" gives three entries parsed from "A 5 " and then
    /// two from "B 10 ".
    /// </summary>
    public static List<List<DeckItem>> ParseDeckForEventMission(string deckString)
    {
        if(string.IsNullOrEmpty(deckString))
        {
            return null;
        }

        var eventWaves = new List<List<DeckItem>>();

        var everEventWave = Regex.Matches(
               deckString,
               @"([^!]+)(\d)!");

        foreach (Match setOfCards in everEventWave)
        {
            var subDeackString = setOfCards.Groups[1].Value;
            //а сколько раз надо ее проигрывать
            var subWaveCount = int.Parse(setOfCards.Groups[2].Value);
            var cardsOfWave = ParseDeckFromString(subDeackString);
            // Adds the same list instance several times rather than copies.
            AddSomeItemsInList(eventWaves, cardsOfWave, subWaveCount);
        }

        return eventWaves;
    }

    /// <summary>
    /// Cards are separated by spaces or carriage returns, and "X-3" adds the item for X three
    /// times, while a bare number such as "5" becomes a 5-second delay card.
    /// </summary>
    public static List<DeckItem> ParseDeckFromString(string deckString)
    {
        if (string.IsNullOrEmpty(deckString))
        {
            return null;
        }

        var items = new List<DeckItem>();

        var tokens = deckString.Split(new[] { ' ', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var token in tokens)
        {
            var elements = token.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            // Only "card" or "card-count" is accepted; more than one '-' throws.
            if (elements.Count() > 2)
            {
                throw new Exception(string.Format("Invalid config value: {0}", deckString));
            }

            var item = DeckItem.FromString(elements[0]);
            if (item == null)
            {
                throw new Exception(string.Format("Invalid token element: {0}", elements[0]));
            }

            // As with event waves, repeated cards share one DeckItem instance.
            AddSomeItemsInList(items, item, elements.Count() < 2 ? 1 : int.Parse(elements[1]));
        }
        return items;
    }

    private static void AddSomeItemsInList<T>(List<T> list, T item, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// Team decides the unit layer in SpawnUnit and the look direction in door spawners.
    /// </summary>
    protected void Init(UnitTeam team)
    {
        Team = team;
    }

    /// <summary>
    /// Sets up a deck with no final wave and leaves the spawner Stopped until Restart is called.
    /// </summary>
    public void InitWithDeckString(string deckString)
    {
        InitWaves(deckString, -1, null);
        state = SpawnerState.Stopped;
    }

    /// <summary>
    /// Event missions read mainWave as a multi-wave string and start on its first sub-wave;
    /// otherwise the single wave is used and missionTimeSeconds is taken as given.
    /// </summary>
    protected void InitWaves(string mainWave, int missionTimeSeconds, string finalWave)
    {

        if (GameController.Settings.Mission.IsEvent)
        {
             eventMissionWaves = ParseDeckForEventMission(mainWave);
             currentEventWave = eventMissionWaves.GetEnumerator();

            // An event deck with no matches has nothing to play, so setup fails immediately.
            if (!currentEventWave.MoveNext())
            {
                throw new Exception("Empty wave in Event mission!");
            }

            CurrentWave = currentEventWave.Current;

            // сумма временных интервалов всех волн
            this.missionTimeSeconds = 0;
            // Repeated sub-waves count every time, so "A 5 3!" contributes 15 seconds.
            foreach (var sing in eventMissionWaves)
            {
                this.missionTimeSeconds += sing.Where(x => x.Type == DeckItem.ItemType.Delay).Sum(x => x.DelaySec);
            }

        }
        else
        {
            this.mainWave = ParseDeckFromString(mainWave);
            CurrentWave = this.mainWave;
            this.missionTimeSeconds = missionTimeSeconds;
        }
        // An empty final-wave string leaves finalWave null, which disables the final wave
        // everywhere.
        this.finalWave = ParseDeckFromString(finalWave);
    }

    /// <summary>
    /// Runs for the spawner's whole lifetime and is restarted through state changes, not by
    /// starting a new coroutine.
    /// </summary>
    protected IEnumerator CoMain()
    {
        while (true)
        {
            while (state == SpawnerState.Stopped)
            {
                yield return new WaitForFixedUpdate();
            }

            state = SpawnerState.Active;

            // CoFinalWave reads finalWave[0] without a check, so an empty list must not count as a
            // final wave.
            bool hasFinalWave = (finalWave != null) && (finalWave.Count > 0);
            float finalWaveStartTime = float.PositiveInfinity;
            if (hasFinalWave)
            {
                // Measured from the moment the spawner becomes Active, not from mission load.
                finalWaveStartTime = Time.fixedTime + missionTimeSeconds;
            }

            var loop = CoLoop();
            for (; ; )
            {
                // Checked before every step of the main loop, so the main wave is abandoned
                // mid-card once the time passes.
                if (hasFinalWave && (Time.fixedTime >= finalWaveStartTime))
                {
                    loop = CoFinalWave();
                    while (loop.MoveNext())
                    {
                        yield return loop.Current;
                    }
                    break;
                }

                if (loop.MoveNext())
                {
                    yield return loop.Current;
                }
                else
                {
                    break;
                }
            }

            // Reached when the final wave ends or CoLoop exits because the state left Active.
            Stop();
        }
    }

    /// <summary>
    /// Plays CurrentWave card by card, wrapping back to the first card indefinitely while the state
    /// stays Active.
    /// </summary>
    private IEnumerator CoLoop()
    {
        CurrentCardIndex = 0;
        float prevEndTime = Time.fixedTime;
        while (state == SpawnerState.Active)
        {
            // While frozen, the delay baseline keeps moving to the current time, so the first
            // delay counts from the moment of unfreezing.
            if ((CurrentCardIndex == 0) && FreezeOnFirstCard)
            {
                yield return new WaitForFixedUpdate();
                prevEndTime = Time.fixedTime;
                continue;
            }

            var currentCard = CurrentWave[CurrentCardIndex];

            if (currentCard.Type == DeckItem.ItemType.Delay)
            {
                var delaySec = currentCard.DelaySec;
                ActionOnDelay();

                // Delays chain from the previous end time, not from now, so frame overshoot does
                // not accumulate. Delays of 5 and 5 starting at t=10 end at 15 and 20.
                float endTime = prevEndTime + delaySec;

                while ((state == SpawnerState.Active) && (Time.fixedTime < endTime))
                {
                    yield return new WaitForFixedUpdate();
                }

                if (state != SpawnerState.Active)
                {
                    yield break;
                }

                prevEndTime = endTime;
            }
            else
            {
                
                AutoSpawn(currentCard.CreatureType);
            }

            CurrentCardIndex++;
            // Each wrap raises WaveRestarting; in event missions it also moves to the next
            // sub-wave, and after the last one the final sub-wave keeps repeating.
            if (CurrentCardIndex >= CurrentWave.Count)
            {
                CurrentCardIndex = 0;
                WaveRestarting();
                if (GameController.Settings.Mission.IsEvent)
                {

                    if (currentEventWave.MoveNext() == true)
                    {
                        CurrentWave = currentEventWave.Current;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Total delay seconds in the current wave, or 0 when no wave is set.
    /// </summary>
    public int GetCurrentWaveSpawnTime()
    {
        if (CurrentWave == null)
        {
            return 0;
        }

        return CurrentWave.Sum(c => c.Type == DeckItem.ItemType.Delay ? c.DelaySec : 0);
    }

    /// <summary>
    /// Uses the same chained-delay timing as CoLoop; it plays once in normal missions and repeats
    /// until the state changes in event missions.
    /// </summary>
    private IEnumerator CoFinalWave()
    {
        if (state != SpawnerState.Active)
        {
            yield break;
        }

        float prevEndTime = Time.fixedTime;

        int cardIndex = 0;
        while (state == SpawnerState.Active)
        {
            var currentCard = finalWave[cardIndex];

            if (currentCard.Type == DeckItem.ItemType.Delay)
            {
                var delaySec = currentCard.DelaySec;

                float endTime = prevEndTime + delaySec;

                while ((state == SpawnerState.Active) && (Time.fixedTime < endTime))
                {
                    yield return new WaitForFixedUpdate();
                }

                if (state != SpawnerState.Active)
                {
                    break;
                }

                prevEndTime = endTime;
            }
            else
            {
                AutoSpawn(currentCard.CreatureType);
            }

            cardIndex++;
            if (cardIndex >= finalWave.Count)
            {
                if (GameController.Settings.Mission.IsEvent)
                {
                    cardIndex = 0;
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Called at the start of every delay card in the main loop, but not in the final wave.
    /// </summary>
    public virtual void ActionOnDelay()
    {
    }

    /// <summary>
    /// Subclasses decide what a creature card does, for example queueing it at a door.
    /// </summary>
    public virtual void AutoSpawn(CreatureTemplate.CreatureType type)
    {
    }

    public virtual void Restart()
    {
        state = SpawnerState.Starting;
    }

    public virtual void Stop()
    {
        state = SpawnerState.Stopped;
    }

    private CreatureTemplate.CreatureType GetRealType(CreatureTemplate.CreatureType visualType)
    {
        // h_glenn2 is only a visual variant: the behaviour and stats come from h_glenn, while Init
        // still gets the visual type.
        return visualType == CreatureTemplate.CreatureType.h_glenn2 ? CreatureTemplate.CreatureType.h_glenn : visualType;
    }

    /// <summary>
    /// Instantiates the prefab, puts it on the team's victim layer at (startXPos, 0, posZ), and
    /// attaches the behaviour type registered for the real creature type. Returns null if the unit
    /// fails to initialise, and throws if no behaviour type is found or the type does not derive
    /// from CommonBehaviour.
    /// </summary>
    public CommonUnitBehaviour SpawnUnit(
        CreatureTemplate.CreatureType visualType,
        float startXPos,
        float posZ,
        int spawnLookDirectionX,
        Color overrideColor,
        CommonUnitBehaviour.ResurrectType resurrectType = CommonUnitBehaviour.ResurrectType.None,
        int resurrectCounter = 0,
        bool fromStartWave = false)
    {
        var battleUnit = Instantiate(battleUnitPrefab);
        if (!battleUnit.Init(visualType, overrideColor))
        {
            return null;
        }

        var realType = GetRealType(visualType);

        int layer;
        if (Team == UnitTeam.Left)
        {
            layer = Layers.LayerLeftTeamVictim;
        }
        else if (Team == UnitTeam.Right)
        {
            layer = Layers.LayerRightTeamVictim;
        }
        else
        {
            layer = Layers.LayerNeutralVictim;
        }

        battleUnit.gameObject.layer = layer;

        battleUnit.transform.position = new Vector3(startXPos, 0, posZ);

        Type behaviourType = null;
        if (CreatureTemplate.TryGetBehaviourType(out behaviourType, realType))
        {
            var commonBehaviourType = typeof(CommonBehaviour);
            if (!commonBehaviourType.IsAssignableFrom(behaviourType))
            {
                var message = string.Format(
                    "Invalid type of behaviour. Expect: {0}; Real: {1}",
                    commonBehaviourType,
                    behaviourType);

                throw new InvalidOperationException(message);
            }

            var spawnInfo = new SpawnInfo
            {
                Team = Team,
                BattleUnit = battleUnit,
                RealType = realType,
                ResurrectType = resurrectType,
                VisualType = visualType,
                SpawnLookDirectionX = spawnLookDirectionX,
                ResurrectCounter = resurrectCounter,
                FromStartWave = fromStartWave
            };

            // The added component is cast to CommonUnitBehaviour, and BehaviourAdded runs only
            // after SpawnerInitialization has received the SpawnInfo.
            var behaviour = (CommonUnitBehaviour)battleUnit.gameObject.AddComponent(behaviourType);
            behaviour.SpawnerInitialization(spawnInfo);
            battleUnit.BehaviourAdded();
        
            return behaviour;
        }
        else
        {
            throw new InvalidOperationException("Failed to get behaviour type for: " + realType);
        }
    }
}
