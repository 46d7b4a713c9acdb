/*
 * Lists the units the player can't use yet because their rank is too low, with one
 * TeamMenuPanelNeedRank row per required rank. RecreateButtons hands the shared sorted list to
 * UnitsManager to fill, destroys the old rows, builds new ones and relays their button clicks
 * through UnitButtonClicked. Whether the panel is shown depends on both IsHidden and whether any
 * rank entry exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeamMenuPanelNotFound : MonoBehaviour
{
	public event Action<UnitButton> UnitButtonClicked = delegate { };


	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private TeamMenuPanelNeedRank prefabTeamMenuPanelNeedRank;
	[SerializeField] private UnityEngine.UI.VerticalLayoutGroup groupRowsNeedRank;

	/// <summary>
	/// Keyed by required player rank. SortedList keeps the keys ascending, so rows run from the
	/// lowest rank up.
	/// </summary>
	private readonly SortedList<int, List<CreatureTemplate.CreatureType>> unitsNotFoundNeedRank = new SortedList<int, List<CreatureTemplate.CreatureType>>();
	private readonly List<TeamMenuPanelNeedRank> unitsNotFoundRankRows = new List<TeamMenuPanelNeedRank>();

	private bool isHidden;

	public bool IsHidden
	{
		get { return isHidden; }
		set
		{
			// The setter applies visibility at once rather than waiting for the next
			// RecreateButtons.
			isHidden = value;
			UpdateVisibility();
		}
	}

	public void RecreateButtons()
	{
		for (int i = 0; i < groupRowsNeedRank.transform.childCount; ++i)
			Destroy(groupRowsNeedRank.transform.GetChild(i).gameObject);

		RecreateUnitLists();

		// Clearing the references stops RefreshButtons from reaching rows that were just
		// destroyed.
		unitsNotFoundRankRows.Clear();
		foreach (KeyValuePair<int, List<CreatureTemplate.CreatureType>> unitsPerRank in unitsNotFoundNeedRank)
		{
			int requiredPlayerRank = unitsPerRank.Key;
			List<CreatureTemplate.CreatureType> units = unitsPerRank.Value;

			TeamMenuPanelNeedRank panel = Instantiate(prefabTeamMenuPanelNeedRank);
			panel.transform.SetParent(groupRowsNeedRank.transform, false);
			panel.Init(requiredPlayerRank, units);
			panel.UnitButtonClicked += OnUnitButtonClicked;
			unitsNotFoundRankRows.Add(panel);
		}

		// The rows container is active only when at least one rank entry exists.
		groupRowsNeedRank.gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);

		UpdateVisibility();
	}

	/// <summary>
	/// IsHidden wins over everything else. Otherwise the panel is shown only when entries exist, so
	/// with no locked units it stays inactive even when IsHidden is false.
	/// </summary>
	private void UpdateVisibility()
	{
		// If the panel is force hidden, hide it
		if (IsHidden)
		{
			gameObject.SetActive(false);
			return;
		}

		// Hide if there's no units to show
		gameObject.SetActive(unitsNotFoundNeedRank.Count != 0);
	}

	public void RefreshButtons()
	{
		foreach (TeamMenuPanelNeedRank panel in unitsNotFoundRankRows)
			panel.RefreshButtons();
	}

	private void OnUnitButtonClicked(UnitButton button)
	{
		UnitButtonClicked(button);
	}

	private void RecreateUnitLists()
	{
		UnitsManager.Instance.GetUnavailableUnits_NeedPlayerRank(unitsNotFoundNeedRank);
	}
}
