/*
 * Holds tutorial progress for saving and loading. Plain tutorials are kept as names in
 * passedTutorials, and three counter tutorials track numeric progress. CleanupBeforeOnLoad builds
 * the counters and wires their passed events, and OnLoad fills the names and counter values; the
 * query and update methods rely on both having run. Every change to passed, plain or counted, is
 * reported through the one TutorialPassed event.
 */
#region

using System.Linq;
using UnityEngine;

#endregion

public class TutorialStorage : SaveGame.ISaveable
{
    #region Singleton and constructors

    private static TutorialStorage instance = new TutorialStorage();

    public static TutorialStorage Instance
    {
        get { return instance; }
    }

    private TutorialStorage() {}

    #endregion

    #region Events

    /// <summary>
    /// Initialized with an empty handler, so raising it never needs a null check.
    /// </summary>
    public event System.Action<string> TutorialPassed = (a) => {};

    #endregion

    public const string TutorialBuyUnit = "tutorialBuyUnit";
    public const string TutorialUnitsUpgrade = "tutorialUnitsUpgrade";
    public const string TutorialBuffCook = "tutorialBuffCook";
    public const string TutorialStaminaTile = "tutorialStaminaTile";
    public const string TutorialStartMissionKey = "tutorialStartMissin";
    public const string TutorialKTPlay = "tutorialKTPlay";

    /// <summary>
    /// Names of passed tutorials that have no counter; null until OnLoad runs.
    /// </summary>
    private System.Collections.Generic.List<string> passedTutorials;

    /// <summary>
    /// Array order is also the save order of counter values, so OnLoad maps the i-th saved value to
    /// the i-th counter.
    /// </summary>
    private TutorialWithCounter[] counterTutorials;

    #region Save/load

    void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        // Both lists go only to the server saver as comma-joined strings; counters are saved as
        // their Current values, for example "3,1,0".
        saverServer.SaveItem("TutorialStorage.passedTutorials",
            string.Join(",", passedTutorials.ToArray()));

        saverServer.SaveItem("TutorialStorage.counterTutorials",
            string.Join(",", counterTutorials.Select(t => t.Current.ToString()).ToArray()));
    }

    void SaveGame.ISaveable.CleanupBeforeOnLoad()
    {
        // Rebuilt fresh before every load, so counters start at zero and any counter missing from
        // the save stays at zero.
        counterTutorials = new TutorialWithCounter[3];
        counterTutorials[0] = new TutorialWithCounter(TutorialStaminaTile, 3);
        counterTutorials[1] = new TutorialStartMission();
        counterTutorials[2] = new TutorialWithCounter(TutorialKTPlay, 1);

        for (var i = 0; i < counterTutorials.Length; i++)
        {
            counterTutorials[i].TutorialPassed += OnCounterTutorialPassed;
        }
    }

    void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
    {
        var passedString = loaderServer.LoadItem("TutorialStorage.passedTutorials", string.Empty);
        // RemoveEmptyEntries turns an empty saved string into an empty list rather than a list
        // holding one empty name.
        passedTutorials = passedString.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();

        var counterTutorialsString = loaderServer.LoadItem("TutorialStorage.counterTutorials", string.Empty);
        var counterTutorialValues = counterTutorialsString.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

        for (var i = 0; i < counterTutorialValues.Length; i++)
        {
            var value = 0;
            try
            {
                // An unparsable entry leaves value at 0, which is still applied to its counter.
                value = System.Convert.ToInt32(counterTutorialValues[i]);
            }
            catch(System.Exception ex)
            {
                Debug.LogWarning("Cant parse tutorial value: " + ex.Message);
            }
            // Saved values beyond the three counters are logged and ignored; for example, "2,1,0"
            // loads stamina tile 2 of 3 and leaves the start mission tutorial waiting on mission
            // 102.
            if (counterTutorials.Length > i)
            {
                counterTutorials[i].LoadTutorialValueOnSaveLoaded(value);
            }
            else
            {
                Debug.LogWarning("Found value for tutorial, but tutorial not found, index: " + i);
            }
        }
    }

    private void OnCounterTutorialPassed(string name)
    {
        TutorialPassed(name);
    }

    #endregion

    /// <summary>
    /// Linear search by exact name; returns null for names without a counter, which callers treat
    /// as plain tutorials.
    /// </summary>
    public TutorialWithCounter GetTutorialWithCounter(string name)
    {
        for (var i = 0; i < counterTutorials.Length; i++)
        {
            if (counterTutorials[i].Name.Equals(name))
            {
                return counterTutorials[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Counter tutorials are judged only by their counter, never by passedTutorials.
    /// </summary>
    public bool IsTutorialPassed(string name)
    {
        var tutorialWithCounter = GetTutorialWithCounter(name);
        if (tutorialWithCounter != null)
            return tutorialWithCounter.Passed;

        if (passedTutorials.Contains(name))
            return true;

        return false;
    }

    /// <summary>
    /// For counters, param goes to UpdateProgress as a delta, or as a mission number for the start
    /// mission tutorial; a plain name is recorded once and announced only the first time.
    /// </summary>
    public void UpdateTutorial(string name, int param = 0)
    {
        var tutorialWithCounter = GetTutorialWithCounter(name);
        if (tutorialWithCounter != null)
        {
            tutorialWithCounter.UpdateProgress(param);
        }
        else if (!IsTutorialPassed(name))
        {
            passedTutorials.Add(name);
            TutorialPassed(name);
        }
    }

    /// <summary>
    /// These names match the TutorialName values the step classes return, for example
    /// "TutorialStep1" for the naked hire step.
    /// </summary>
    public void PassAll()
    {
        ForcePassTutorial(TutorialBuyUnit);
        ForcePassTutorial(TutorialUnitsUpgrade);
        ForcePassTutorial(TutorialBuffCook);
        ForcePassTutorial(TutorialStaminaTile);
        ForcePassTutorial(TutorialStartMissionKey);
        ForcePassTutorial(TutorialKTPlay);

        ForcePassTutorial("TutorialBarrel");
        ForcePassTutorial("TutorialStep1");
        ForcePassTutorial("TutorialMedkit");
        ForcePassTutorial("TutorialMorale");
        ForcePassTutorial("TutorialNoise");
        ForcePassTutorial("TutorialEliteUnit");
        ForcePassTutorial("TutorialFinalBar");
        ForcePassTutorial("TutorialMinigun");

        Shop.Instance.CompleteTutorial();
        TimeBoxes.Instance.CompleteTutorial();
        SetManager.Instance.MarkSetAsShowed(2);
    }

    private void ForcePassTutorial(string name)
    {
        if (IsTutorialPassed(name))
            return;

        var tutorialWithCounter = GetTutorialWithCounter(name);
        if (tutorialWithCounter != null)
        {
            // The start mission counter advances only on the expected mission, so all missions are
            // fed in order and each call moves it one step.
            if (tutorialWithCounter is TutorialStartMission)
            {
                foreach (var mission in TutorialStartMission.Missions)
                {
                    tutorialWithCounter.UpdateProgress(mission);
                }
            }
            else
            {
                // Adds exactly the remaining distance, for example 2 for Target 3 and Current 1,
                // so Current lands on Target and the passed event fires.
                tutorialWithCounter.UpdateProgress(tutorialWithCounter.Target - tutorialWithCounter.Current);
            }
        }
        else
        {
            passedTutorials.Add(name);
            TutorialPassed(name);
        }
    }
}
