/*
 * Follows battle events to record which book enemies were met and killed, with kill counts, total
 * kills and time survived, and keeps the spread the book is open at. The page methods turn that
 * state into what each page shows. Events are counted only after Init has subscribed; Init runs
 * its subscriptions once, however often it is called. Through ISaveable, progress goes to the
 * server saver and the open page to the local one. CleanupBeforeOnLoad resets everything before
 * OnLoad, so keys missing from a save leave the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SaveGame;

/// <summary>
/// The Zombiepedia's book: the enemies met in battles (unlocked, and the ones not looked at yet),
/// kills per enemy, all the kills and the time survived in battles, and the page the book is open at.
/// Pages: 0 - first page (statistics), 1..N - the enemies, N+1 - last page; the book opens on spreads
/// (even page on the left, odd page on the right).
/// </summary>
public class ZombiepediaManager : ISaveable
{
	private const int PagesPerSpread = 2;
	/// <summary>
	/// Six pages: the spread before the open one, the open spread and the spread after it
	/// (CreaturesAtPages).
	/// </summary>
	private const int PagesOnScreen = 6;

	private const string SaveKeyUnlocked = "Zombiepedia.Unlocked";
	private const string SaveKeyNotVisited = "Zombiepedia.NotVisited";
	private const string SaveKeyKills = "Zombiepedia.Kills";
	private const string SaveKeyUnitsKilled = "Zombiepedia.UnitsKilled";
	private const string SaveKeyTimeSurvived = "Zombiepedia.TimeSurvived";
	private const string SaveKeyLastPage = "Zombiepedia.LastPage";

	private static readonly ZombiepediaManager instance = new ZombiepediaManager();

	private readonly List<CreatureTemplate.CreatureType> unlockedUnits = new List<CreatureTemplate.CreatureType>();
	private readonly List<CreatureTemplate.CreatureType> notVisitedUnits = new List<CreatureTemplate.CreatureType>();
	private readonly Dictionary<CreatureTemplate.CreatureType, int> kills = new Dictionary<CreatureTemplate.CreatureType, int>();
	private List<CreatureTemplate.CreatureType> units;
	private GameController battle;
	private bool inited;

	public event Action NotVisitedUnitsChanged = () => { };

	private ZombiepediaManager()
	{
	}

	public static ZombiepediaManager Instance
	{
		get { return instance; }
	}

	public bool Available
	{
		get { return UnitsUnlockedCount > 0; }
	}

	public int UnitsTotalCount
	{
		get { return Units.Count; }
	}

	public int UnitsUnlockedCount
	{
		// Counts only unlocked types that are in the book's list, so a loaded type that has no
		// page is not counted; Available relies on this.
		get { return Units.Count(u => unlockedUnits.Contains(u)); }
	}

	public int UnitsKilled { get; private set; }

	public TimeSpan TimeSurvived { get; private set; }

	// left page of the spread the book is open at
	public int LastPage { get; private set; }

	public List<CreatureTemplate.CreatureType> NotVisitedUnits
	{
		get { return notVisitedUnits; }
	}

	public bool HaveNotVisitedUnits
	{
		get { return notVisitedUnits.Count > 0; }
	}

	// enemies of the book in its order
	private List<CreatureTemplate.CreatureType> Units
	{
		get
		{
			// The list is rebuilt while it is empty, so an empty result from UnitsManager is not
			// kept for good.
			if (units == null || units.Count == 0)
			{
				// Duplicates are dropped and the types sorted by enum value, which fixes the page
				// order: Units[i] is on page i + 1.
				units = UnitsManager.Instance.Zombies.Concat(UnitsManager.Instance.Bandits)
					.Select(c => c.UnitId)
					.Where(id => !UnitsManager.IsBase(id))
					.Distinct()
					.OrderBy(id => (int)id)
					.ToList();
			}

			return units;
		}
	}

	private int LastPageNumber
	{
		get { return Units.Count + 1; }
	}

	private int LastSpreadPage
	{
		// Rounds the last page down to even. With 5 units the last page is 6, so the last spread
		// starts at 6; with 4 units it is 5, which sits on the right of spread 4.
		get { return LastPageNumber - LastPageNumber % PagesPerSpread; }
	}

	public void Init()
	{
		if (inited)
			return;

		inited = true;
		Events.Instance.AppearedOnBattlefield += OnAppearedOnBattlefield;
		Events.Instance.UnitKilled += OnUnitKilled;
		Events.Instance.BattleStart += OnBattleStart;
	}

	public int GetKills(CreatureTemplate.CreatureType unit)
	{
		// -1 marks an enemy not met yet, apart from 0 for one met but never killed.
		if (!unlockedUnits.Contains(unit))
			return -1;

		int count;
		return kills.TryGetValue(unit, out count) ? count : 0;
	}

	public void UnlockAllZombies()
	{
		foreach (var unit in Units)
			Unlock(unit);
	}

	public void MarkUnitAsVisited(CreatureTemplate.CreatureType unit)
	{
		if (notVisitedUnits.Remove(unit))
			NotVisitedUnitsChanged();
	}

	public void MarkCurrentPagesAsVisited()
	{
		// Covers both pages of the open spread; the first and last pages have no unit and are
		// skipped.
		for (int page = LastPage; page < LastPage + PagesPerSpread; page++)
		{
			CreatureTemplate.CreatureType unit;
			if (TryGetUnitAtPage(page, out unit))
				MarkUnitAsVisited(unit);
		}
	}

	public int GetNewUnitPage()
	{
		var list = Units;
		for (int i = 0; i < list.Count; i++)
		{
			// i + 1 because page 0 is the statistics page; the first unvisited enemy in book order
			// wins, and -1 means none.
			if (notVisitedUnits.Contains(list[i]))
				return i + 1;
		}

		return -1;
	}

	public void NavigateToNewUnit()
	{
		int page = GetNewUnitPage();
		if (page >= 0)
			NavigateToPage(page);
	}

	public void NavigateToPage(int page)
	{
		// Rounds down to the left page: 7 gives 6, and -3 gives -2, which the clamp then raises to
		// 0. With 4 units, 9 gives 8 and is clamped to 4.
		page -= page % PagesPerSpread;
		LastPage = Math.Max(0, Math.Min(page, LastSpreadPage));
		// Opening a spread marks its enemies as seen, which can raise NotVisitedUnitsChanged.
		MarkCurrentPagesAsVisited();
	}

	public void ChangePage(bool forward)
	{
		// At either end the clamp in NavigateToPage keeps the book on the same spread.
		NavigateToPage(LastPage + (forward ? PagesPerSpread : -PagesPerSpread));
	}

	public bool FirstPageReached()
	{
		return LastPage <= 0;
	}

	public bool LastPageReached()
	{
		return LastPage >= LastSpreadPage;
	}

	// the pages around the open spread: two before it, the spread, two after it
	public ZombiepediaInitInfo[] CreaturesAtPages()
	{
		var result = new ZombiepediaInitInfo[PagesOnScreen];
		for (int i = 0; i < PagesOnScreen; i++)
		{
			// Runs from LastPage - 2 to LastPage + 3. On spread 0 this gives pages -2 and -1,
			// which fall through to Shaded. In C# -1 % 2 is -1, so page -1 is still drawn on the
			// right.
			int page = LastPage - PagesPerSpread + i;
			var info = new ZombiepediaInitInfo
			{
				PageNumber = page,
				PageSide = page % PagesPerSpread == 0 ? ZombiepediaMenu.PageSideType.Left : ZombiepediaMenu.PageSideType.Right
			};

			CreatureTemplate.CreatureType unit;
			// The first and last pages are checked before the unit lookup, since they hold no
			// enemy.
			if (page == 0)
			{
				info.ContentType = ZombiepediaPageContent.ContentType.FirstPage;
			}
			else if (page == LastPageNumber)
			{
				info.ContentType = ZombiepediaPageContent.ContentType.LastPage;
			}
			else if (TryGetUnitAtPage(page, out unit))
			{
				info.UnitType = unit;
				// A locked enemy keeps its UnitType but is drawn as Unknown.
				if (!unlockedUnits.Contains(unit))
					info.ContentType = ZombiepediaPageContent.ContentType.Unknown;
				else if (UnitsManager.IsBoss(unit))
					info.ContentType = ZombiepediaPageContent.ContentType.BossPage;
				else
					info.ContentType = ZombiepediaPageContent.ContentType.Unit;
			}
			else
			{
				info.ContentType = ZombiepediaPageContent.ContentType.Shaded;
			}

			result[i] = info;
		}

		return result;
	}

	private bool TryGetUnitAtPage(int page, out CreatureTemplate.CreatureType unit)
	{
		var list = Units;
		int index = page - 1;
		if (index >= 0 && index < list.Count)
		{
			unit = list[index];
			return true;
		}

		unit = CreatureTemplate.CreatureType.None;
		return false;
	}

	private bool IsBookUnit(CreatureTemplate.CreatureType unit)
	{
		return (UnitsManager.IsZombie(unit) || UnitsManager.IsBandit(unit)) && !UnitsManager.IsBase(unit);
	}

	private void Unlock(CreatureTemplate.CreatureType unit)
	{
		if (unlockedUnits.Contains(unit))
			return;

		unlockedUnits.Add(unit);
		// Each newly unlocked enemy also starts as not visited, so it counts as new until its
		// spread is opened.
		notVisitedUnits.Add(unit);
		NotVisitedUnitsChanged();
	}

	private void OnAppearedOnBattlefield(CommonBehaviour behaviour)
	{
		var unit = behaviour as CommonUnitBehaviour;
		if (unit == null || unit.Creature == null)
			return;

		if (IsBookUnit(unit.CreatureType))
			Unlock(unit.CreatureType);
	}

	private void OnUnitKilled(CommonUnitBehaviour unit)
	{
		var type = unit.CreatureType;
		if (!IsBookUnit(type))
			return;

		// A kill unlocks too, for an enemy whose appearance was not counted.
		Unlock(type);
		int count;
		// TryGetValue leaves count at 0 when the type is absent, so the first kill stores 1.
		kills.TryGetValue(type, out count);
		kills[type] = count + 1;
		UnitsKilled++;
	}

	private void OnBattleStart(int missionId)
	{
		// Drops the handler from the previous battle, so a battle that started without ending does
		// not add its time twice.
		if (battle != null)
			battle.BattleEnded -= OnBattleEnded;

		battle = GameController.Instance;
		if (battle != null)
			battle.BattleEnded += OnBattleEnded;
	}

	private void OnBattleEnded()
	{
		// BattleDuration is taken as seconds; the handler removes itself so each battle is added
		// once.
		TimeSurvived += TimeSpan.FromSeconds(battle.BattleDuration);
		battle.BattleEnded -= OnBattleEnded;
		battle = null;
	}

	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		// Types are saved by enum name.
		saverServer.SaveItem(SaveKeyUnlocked, new JArray(unlockedUnits.Select(u => u.ToString())));
		saverServer.SaveItem(SaveKeyNotVisited, new JArray(notVisitedUnits.Select(u => u.ToString())));

		var killsObject = new JObject();
		foreach (var pair in kills)
			killsObject[pair.Key.ToString()] = pair.Value;
		saverServer.SaveItem(SaveKeyKills, killsObject);

		saverServer.SaveItem(SaveKeyUnitsKilled, UnitsKilled);
		saverServer.SaveItem(SaveKeyTimeSurvived, TimeSurvived);
		// Only the open page is kept locally; all other progress goes to the server saver.
		saverLocal.SaveItem(SaveKeyLastPage, LastPage);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		unlockedUnits.Clear();
		notVisitedUnits.Clear();
		kills.Clear();
		UnitsKilled = 0;
		TimeSurvived = TimeSpan.Zero;
		LastPage = 0;
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// A missing key gives an empty array, so the list is left empty.
		LoadUnits(loaderServer.LoadItem(SaveKeyUnlocked, new JArray()), unlockedUnits);
		LoadUnits(loaderServer.LoadItem(SaveKeyNotVisited, new JArray()), notVisitedUnits);

		var killsObject = loaderServer.LoadItem(SaveKeyKills, new JObject());
		foreach (var pair in killsObject)
		{
			CreatureTemplate.CreatureType unit;
			// Names that no longer parse as a type are skipped.
			if (Enum.TryParse(pair.Key, out unit))
				kills[unit] = (int)pair.Value;
		}

		UnitsKilled = loaderServer.LoadItem(SaveKeyUnitsKilled, 0);
		TimeSurvived = loaderServer.LoadItem(SaveKeyTimeSurvived, TimeSpan.Zero);
		LastPage = loaderLocal.LoadItem(SaveKeyLastPage, 0);

		// Raised once after loading so listeners refresh the marks for new enemies.
		NotVisitedUnitsChanged();
	}

	private static void LoadUnits(JArray array, List<CreatureTemplate.CreatureType> list)
	{
		list.Clear();
		if (array == null)
			return;

		foreach (var token in array)
		{
			CreatureTemplate.CreatureType unit;
			// Entries that do not parse are skipped, and duplicates are kept out of the list.
			if (Enum.TryParse((string)token, out unit) && !list.Contains(unit))
				list.Add(unit);
		}
	}
}
