using System;
using System.Collections.Generic;
using System.Linq;
using SaveGame;
using UnityEngine;

/// <summary>
/// Логика таймбокса и его сохранения.
/// </summary>
public class TimeBoxInfo
{
    /// <summary>
    /// Открытие будет выполнено с этим рангом,
    /// независимо от того, меняется ли текущий левел.
    /// Таким образом позволяет сохранить один и тот же ранг,
    /// чтобы исключить обман, когда юзер качает медальку
    /// после старта таймбокса.
    /// </summary>
    private int openingRank;

    /// <summary>
    /// Состояние таймбокса. Устанавливается OnLoad и периодически обновляется до того,
    /// как состояние изменится.
    /// </summary>
    private TimeBoxes.BoxState state;

    public event Action<TimeBoxInfo> RewardClaimed = delegate {};

    public event Action<TimeBoxInfo> StateChanged = delegate {};

    public TimeBoxInfo(TimeBox box)
    {
        Box = box;
    }

    // Описание Time Box (идентификатор, цена за срочное открытие, список наград, и т.п.)
    public TimeBox Box { get; private set; }

    /// <summary>
    /// Префикс, использующийся для сохранения и загрузки.
    /// </summary>
    public string SaverPrefix { get { return "TimeBox1." + Box.ID + "."; } }

    // Старт таймбокса - с этого времени его открытие начинает идти.
    // Если здесь DateTime.MinValue - значит, бокс не начинал открываться.
    // Всегда интерпретируется в отношении NTP-based-date.
    public DateTime StartDate { get; private set; }

    public QuestReward Reward { get { return Box.GetReward(openingRank); } }

    public bool IsTutorial { get; private set; }

    private DateTime Now { get { return ConfigAndDateLoader.Instance.NTPBasedDate; } }

    public TimeSpan Duration { get { return Box.Duration; } }

    public TimeBoxes.BoxState State
    {
        get { return state; }
        private set
        {
            // StateChanged fires only on an actual change.
            if (state == value)
                return;
            state = value;
            StateChanged(this);
        }
    }

    // Оставшееся время открытия
    public TimeSpan TimeRemaining
    {
        get
        {
            if (State != TimeBoxes.BoxState.Opening)
                return TimeSpan.Zero;
            return StartDate + Box.Duration - Now;
        }
    }

    /// <summary>
    /// Saved values win. Without a saved start, a tutorial box stays unstarted (MinValue) and a
    /// regular box starts now. The field is set directly, so no StateChanged is raised during load.
    /// </summary>
    public void OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer, bool isTutorial)
    {
        DateTime now = Now;

        IsTutorial = isTutorial;

        DateTime startDate;
        if (loaderServer.LoadItem(SaverPrefix + "StartDate", out startDate, DateTime.MinValue))
            StartDate = startDate;
        else if (isTutorial)
            StartDate = DateTime.MinValue;
        else
            StartDate = now;

        // The tutorial box always opens with rank 1, and that rank is never saved. A regular box
        // with no saved rank takes the current player level.
        if (isTutorial)
            openingRank = 1;
        else if (!loaderServer.LoadItem(SaverPrefix + "openingRank", out openingRank, 1))
            UpdateOpeningRank();

        state = GetState(now);
    }

    public void OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
    {
        saverServer.SaveItem(SaverPrefix + "StartDate", StartDate);
        if (!IsTutorial)
            saverServer.SaveItem(SaverPrefix + "openingRank", openingRank);
    }

    /// <summary>
    /// Автоматически запускает таймбокс, если он ещё не запущен или не является туториальным.
    /// Вызывается только тогда, когда таймбоксы доступны игроку.
    /// </summary>
    public void OnFirstShow()
    {
        // For a regular box the condition is always true, so every call restarts it from now with
        // a fresh rank.
        if (StartDate == DateTime.MinValue || !IsTutorial)
            StartAutoBox();
    }

    private void StartAutoBox()
    {
        DateTime now = Now;
        // StartDate must be set before UpdateState so the new state is computed from the new
        // start. The rank is fixed at this moment.
        StartDate = now;
        UpdateOpeningRank();
        UpdateState(now);
    }

    /// <summary>
    /// Если таймбокс закончил открытие, даёт награду и начинает новый.
    /// Об остальном думать не надо - включая состояние.
    /// </summary>
    /// <returns>Выданная награда</returns>
    public QuestReward ClaimRewardWithAnimating()
    {
        if (State != TimeBoxes.BoxState.ReadyToClaim)
        {
            Debug.LogWarning("ClaimReward, invalid state: " + State);
            return null;
        }
        // Take the reward before StartAutoBox, because that call refreshes openingRank and Reward
        // is computed from it.
        QuestReward reward = Reward;
        reward.Give(true);

        StartAutoBox();

        // Raised after the restart, so handlers see the box back in Opening. For the tutorial box
        // this is what starts the regular boxes and completes the tutorial.
        RewardClaimed(this);

        return reward;
    }

    private TimeBoxes.BoxState GetState(DateTime date)
    {
        if (StartDate == DateTime.MinValue)
            return TimeBoxes.BoxState.Opening;
        DateTime endOpening = StartDate + Duration;
        DateTime now = Now;
        if (now < endOpening)
            return TimeBoxes.BoxState.Opening;
        return TimeBoxes.BoxState.ReadyToClaim;
    }

    public void ForceEnd()
    {
        if (State == TimeBoxes.BoxState.Opening)
        {
            DateTime now = Now;
            // The extra millisecond puts the end of opening strictly before now, so GetState
            // returns ReadyToClaim.
            StartDate = now - Duration - TimeSpan.FromMilliseconds(1);
            UpdateState(now);
        }
    }

    private void UpdateOpeningRank()
    {
        openingRank = IsTutorial ? 1 : RankStorage.Instance.PlayerLevel;
    }

    public void UpdateState(DateTime date)
    {
        State = GetState(date);
    }
}

/// <summary>
/// Список таймбоксов, сохранение и т.д.
/// </summary>
public class TimeBoxes : CommonReader, ISaveable
{
    public enum BoxState
    {
        Opening,
        ReadyToClaim
    }

    /// <summary>
    /// Единственный инстанс этого класса.
    /// </summary>
    private static TimeBoxes instance = new TimeBoxes();

    /// <summary>
    /// Нельзя создавать инстанс напрямую.
    /// </summary>
    private TimeBoxes() : base(string.Empty) {}

    /// <summary>
    /// Таймбокс, с которым начинает играть новый пользователь.
    /// </summary>
    private TimeBox tutorialTimeBox;

    /// <summary>
    /// Информация о открытии tutorialTimeBox. Этот объект всегда присутствует.
    /// </summary>
    private TimeBoxInfo tutorialTimeBoxInfo;

    /// <summary>
    /// Все таймбоксы, кроме tutorialTimeBox.
    /// </summary>
    private List<TimeBox> timeBoxes;

    /// <summary>
    /// Если таймбокси видны на UI, здесь будет список соответствующих им объектов.
    /// Пока tutorial не пройден, здесь всегда будет только один элемент - tutorialTimeBoxInfo.
    /// Недоступно, пока все объекты не будут загружены.
    /// </summary>
    private List<TimeBoxInfo> timeBoxInfos;

    /// <summary>
    /// Число открытий. Каждое третье - мы пытаемся допросить к нотификациям.
    /// </summary>
    private int claimCounter;

    /// <summary>
    /// Вызывается, когда туториал выполнен, и обычные боксы становятся доступными.
    /// </summary>
    public event Action TutorialCompleted = () => {};

    public event Action<TimeBoxInfo> BoxStateChanged = delegate {};

    public event Action FeatureBecameAvailable = () => {};

    public event Action<bool> CanClaimStateChanged = delegate {};

    public event Action TimeBoxesViewed = () => {};

    /// <summary>
    /// Единственный инстанс этого класса.
    /// </summary>
    public static TimeBoxes Instance { get { return instance; } }

    /// <summary>
    /// Доступны ли tutorial-based таймбоксы.
    /// Устанавливается после реакции на событие изменения количества звёзд.
    /// </summary>
    public bool IsFeatureAvailable { get; private set; }

    /// <summary>
    /// true, если юзер уже выполнил квест-объект и ему стали доступны обычные таймбоксы.
    /// </summary>
    public bool IsTutorialDone { get; private set; }

    /// <summary>
    /// true, если getBox одного из user-time-боксов означает, что юзер может открыть какой-то
    /// таймбокс прямо сейчас.
    /// Всегда false, если IsTutorialDone false.
    /// </summary>
    public bool CanStart { get; private set; }

    /// <summary>
    /// true, если getBox одного из user-time-боксов означает, что юзер может получить
    /// награду за таймбокс прямо сейчас.
    /// </summary>
    public bool CanClaim { get; private set; }

    // Информация о боксе, доступном для ускорения открытия. Для этого нужно выполнить tutorial.
    // Может быть null.
    public TimeBoxInfo BoxInfoWithSpeedUp { get { return IsTutorialDone ? GetBoxInfo(1) : null; } }

    // Время остающееся до следующего вскрытия. Если какой-то бокс уже готов к вскрытию - возвращает 00.
    public TimeSpan TimeUntilClaim
    {
        get
        {
            IEnumerable<TimeBoxInfo> infos = BoxInfos.Where(i => i.State == BoxState.Opening);
            // Zero when nothing is opening or when some box is already claimable. Otherwise it is
            // the shortest remaining time.
            if (!infos.Any() || BoxInfos.Any(i => i.State == BoxState.ReadyToClaim))
                return TimeSpan.Zero;
            return infos.Min(i => i.TimeRemaining);
        }
    }

    /// <summary>
    /// Список информации обо всех таймбоксах. Доступно только после того, как
    /// все объекты будут загружены (иначе будет исключение).
    /// </summary>
    public IEnumerable<TimeBoxInfo> BoxInfos
    {
        get
        {
            // The count is read when enumeration starts. Before the tutorial is done this yields
            // only the tutorial info.
            int count = GetBoxCount();
            for (int i = 0; i < count; i++)
                yield return GetBoxInfo(i);
        }
    }

    public void Init()
    {
        // Each call adds another set of handlers.
        ConfigAndDateLoader.Instance.Loaded += OnConfigLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnNTPDateChanged;
        SaveGame.SaveGameService.Instance.Loaded += OnSaveGameLoaded;
        MissionsStorage.Instance.TotalEarnedStarsChanged += OnTotalEarnedStarsChanged;
    }

    /// <summary>
    /// Проверяет, готов ли хоть один таймбокс с наградой в указанной валюте.
    /// </summary>
    /// <returns>true, если такой таймбокс есть.</returns>
    public bool CanClaimWithCurrency(InGameCurrencies currency)
    {
        return BoxInfos.Any(i => i.State == BoxState.ReadyToClaim && i.Reward.Currencies[currency] > 0);
    }

    public override void ClearLoadedItems()
    {
        timeBoxes = new List<TimeBox>();
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        tutorialTimeBox = LoadItem(dict, "tut", true);
        for (int i = 0; ; i++)
        {
            // Ids must be contiguous from 0: loading stops at the first missing id and drops any
            // later ones. Only id "1" warns when absent.
            TimeBox box = LoadItem(dict, i.ToString(), i == 1); // с единицы - обязательный
            if (box != null)
                timeBoxes.Add(box);
            else
                break;
        }
        return true;
    }

    /// <summary>
    /// Вызывается, когда UI таймбоксов был показан юзеру, и место возле кнопки в меню может быть обнулено.
    /// </summary>
    public void TimeBoxesMenuShowed()
    {
        if (!IsTutorialDone)
            tutorialTimeBoxInfo.OnFirstShow();
        TimeBoxesViewed();
    }

    // Обрабатывает нажатие кнопки speed up для нового бокса
    public void SpeedUpCoinsBox()
    {
        if (!IsTutorialDone)
            return;
        BoxInfoWithSpeedUp.ForceEnd();
    }

    private TimeBox LoadItem(Dictionary<string, object> dict, string id, bool warn)
    {
        Dictionary<string, object> values = GetValues(dict, "timeBox1_" + id, warn);
        if (values == null)
            return null;

        // Duration is configured in hours and may be fractional, e.g. 0.5 gives 30 minutes.
        float durationHours = Convert.ToSingle(GetValue(values, "Duration", 0, true));
        TimeSpan duration = TimeSpan.FromHours(durationHours);

        int rewardIndex = 1;
        SortedList<int, string> rewards = new SortedList<int, string>();
        // Reward indices start at 1 and stop at the first gap, e.g. keys "timeBoxReward1_2_1",
        // "timeBoxReward1_2_2" for id "2". Only the first reward warns when absent.
        while (true)
        {
            Dictionary<string, object> rewardValues = GetValues(dict, "timeBoxReward1_" + id + "_" + rewardIndex, rewardIndex == 1);
            if (rewardValues == null)
                break;
            string reward = (string) GetValue(rewardValues, "Reward", null, true);
            rewards.Add(rewardIndex, reward);
            rewardIndex++;
        }
        TimeBox result = new TimeBox(id, duration, rewards);
        return result;
    }

    // ISaveable.OnSave()
    void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
    {
        saverServer.SaveItem("TimeBoxes.IsTutorialDone", IsTutorialDone);
        saverServer.SaveItem("TimeBoxes.ClaimCounter", claimCounter);
        // The tutorial info is kept outside timeBoxInfos, so it is saved separately.
        tutorialTimeBoxInfo.OnSave(saverLocal, saverServer);
        foreach (TimeBoxInfo boxInfo in timeBoxInfos)
            boxInfo.OnSave(saverLocal, saverServer);
    }
    
    // ISaveable.CleanupBeforeOnLoad()
    void ISaveable.CleanupBeforeOnLoad()
    {
        // OnLoad only appends to this list, so it has to be recreated before each load.
        timeBoxInfos = new List<TimeBoxInfo>();
    }
    
    // ISaveable.OnLoad()
    void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
    {
        IsTutorialDone = loaderServer.LoadItem("TimeBoxes.IsTutorialDone", false);
        claimCounter = loaderServer.LoadItem("TimeBoxes.ClaimCounter", 0);

        tutorialTimeBoxInfo = OnLoadBox(tutorialTimeBox, loaderLocal, loaderServer, true);
        foreach (TimeBox timeBox in timeBoxes)
            timeBoxInfos.Add(OnLoadBox(timeBox, loaderLocal, loaderServer, false));
    }

    private TimeBoxInfo OnLoadBox(TimeBox box, ILoader loaderLocal, ILoader loaderServer, bool isTutorial)
    {
        TimeBoxInfo boxInfo = new TimeBoxInfo(box);
        boxInfo.OnLoad(loaderLocal, loaderServer, isTutorial);
        // Handlers are attached after OnLoad, so loading a box raises no events here.
        boxInfo.RewardClaimed += OnRewardClaimed;
        boxInfo.StateChanged += OnBoxStateChanged;
        return boxInfo;
    }

    private void OnConfigLoaded()
    {
        foreach (TimeBox box in timeBoxes)
            box.ValidateRewards();
    }

    private void OnSaveGameLoaded()
    {
        UpdateIsFeatureAvailable(false);
        // Initialises CanClaim without notifying listeners.
        UpdateCanClaimState(false);
    }

    /// <summary>
    /// Вызывается при каждой попытке получить актуальную сетевую дату.
    /// Учитывая, что таймбоксы привязаны к актуальному времени, нужно
    /// сразу обновить их состояние.
    /// </summary>
    /// <param name="ntpDate">Полученное текущее сетевая дата.</param>
    // NTPDateChanged
    private void OnNTPDateChanged(DateTime ntpDate)
    {
        // States are refreshed first because UpdateCanClaimState reads them.
        UpdateBoxStates();
        UpdateCanClaimState();
    }

    // TotalEarnedStarsChanged
    private void OnTotalEarnedStarsChanged(int arg1, int arg2)
    {
        UpdateIsFeatureAvailable(true);
    }

    // Loaded, TotalEarnedStarsChanged
    private void UpdateIsFeatureAvailable(bool raiseEvent)
    {
        // Availability only goes from false to true. Once reached, it is never recomputed.
        if (IsFeatureAvailable)
            return;

        int totalEarnedStars = MissionsStorage.Instance.GetTotalEarnedStars();
        int minEarnedStars = WebConfigParams.Instance.TimeBoxesUnlockStars;
        IsFeatureAvailable = totalEarnedStars >= minEarnedStars;

        // Only star changes raise the event. The check after a save load is silent.
        if (raiseEvent && IsFeatureAvailable)
            FeatureBecameAvailable();
    }

    public TimeBoxInfo GetBoxInfo(int index)
    {
        // Before the tutorial is done the index is ignored and the tutorial info is always
        // returned.
        if (IsTutorialDone)
            return timeBoxInfos[index];
        return tutorialTimeBoxInfo;
    }

    public int GetBoxCount()
    {
        return IsTutorialDone ? timeBoxes.Count : 1;
    }

    private void OnRewardClaimed(TimeBoxInfo info)
    {
        if (info == tutorialTimeBoxInfo)
            OnTutorialBoxClaimed();
        else if (claimCounter++ % 3 == 0)
            NotificationManager.Instance.TryShowNotificationRequestMenu();
    }

    private void OnTutorialBoxClaimed()
    {
        // Called while still in tutorial mode, this starts every regular box from the claim moment
        // before the visible list switches to them.
        foreach (TimeBoxInfo boxInfo in timeBoxInfos)
            boxInfo.OnFirstShow();
        CompleteTutorial();
    }

    public void CompleteTutorial()
    {
        IsTutorialDone = true;
        TutorialCompleted();
    }

    // Обновляет статусы для всех таймбоксов (либо tutorial-based, либо обычных)
    private void UpdateBoxStates()
    {
        // Only the currently visible boxes are refreshed. While the tutorial is not done, regular
        // boxes keep their cached state.
        int count = GetBoxCount();
        DateTime now = ConfigAndDateLoader.Instance.NTPBasedDate;
        for (int i = 0; i < count; i++)
        {
            TimeBoxInfo boxInfo = GetBoxInfo(i);
            boxInfo.UpdateState(now);
        }
    }

    private void OnBoxStateChanged(TimeBoxInfo boxInfo)
    {
        BoxStateChanged(boxInfo);
    }

    private void UpdateCanClaimState(bool raiseEvent = true)
    {
        bool canClaim = BoxInfos.Any(i => i.State == BoxState.ReadyToClaim);
        // Listeners are notified only when the value actually flips.
        if (canClaim != CanClaim)
        {
            CanClaim = canClaim;
            if (raiseEvent)
                CanClaimStateChanged(canClaim);
        }
    }
}
