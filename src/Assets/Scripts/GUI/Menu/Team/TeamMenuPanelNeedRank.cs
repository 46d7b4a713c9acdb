/*
 * Shows one row of units that need a higher player rank: a caption with the required rank and a
 * grid of locked unit buttons. Each button's click is passed on through this row's own
 * UnitButtonClicked event. Init may run only once per instance, and RefreshButtons asks every
 * button it created to redraw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamMenuPanelNeedRank : MonoBehaviour
{
	public event Action<UnitButton> UnitButtonClicked = delegate { };


	[SerializeField] private TextV2 smallCaption;
	[SerializeField] private UnitButton prefabUnitButton;
	[SerializeField] private GridLayoutGroup gridButtons;

	private readonly List<UnitButton> buttons = new List<UnitButton>();


	public void Init(int requiredPlayerRank, List<CreatureTemplate.CreatureType> units)
	{
		// A second Init throws because the list still holds the earlier buttons, so a new rank
		// needs a new row instance.
		if (buttons.Count != 0)
			throw new InvalidOperationException();

		smallCaption.text = string.Format(LocalizationManager.Instance.Get("gui.menu.team.notfound.needRank"), requiredPlayerRank);

		// Removes children already under the grid in the prefab. Destroy is deferred to the end of
		// the frame, so looping by index over childCount stays valid.
		for (int i = 0; i < gridButtons.transform.childCount; ++i)
			Destroy(gridButtons.transform.GetChild(i).gameObject);

		foreach (CreatureTemplate.CreatureType unit in units)
			AddButton(unit);
	}

	private void AddButton(CreatureTemplate.CreatureType unit)
	{
		UnitButton button = AddButton();
		// Every button in this row is shown as locked by rank, on the dark background.
		button.Init(unit, UnitButton.ButtonType.LockedByRank, UnitButton.BackgroundType.Dark, null, true);
	}

	private UnitButton AddButton()
	{
		UnitButton button = Instantiate(prefabUnitButton);
		button.transform.SetParent(gridButtons.transform, false);
		button.Clicked += OnUnitButtonClicked;
		buttons.Add(button);
		return button;
	}

	public void RefreshButtons()
	{
		foreach (UnitButton button in buttons)
			button.Refresh();
	}

	private void OnUnitButtonClicked(UnitButton button)
	{
		UnitButtonClicked(button);
	}
}
