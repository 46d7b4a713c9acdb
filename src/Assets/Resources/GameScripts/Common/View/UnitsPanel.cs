/*
 * Builds one hire button for each unit selected for battle and reports hires through UnitHired
 * with the unit id. Human units get a unit button and other units get an action button tied to the
 * drop area viewer. The subscriptions made in Awake are removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitsPanel : MonoBehaviour
{
	public event System.Action<CreatureTemplate.CreatureType> UnitHired = delegate { };

	[SerializeField] private CommonHireButton unitHireBtnPref;
	[SerializeField] private CommonHireButton actionHireBtnPref;
	[SerializeField] private DropAreaViewer dropAreaViewer;
	
	private HorizontalLayoutGroup group;
	private List<CommonHireButton> buttons = new List<CommonHireButton>();
	
	private void Awake()
	{
		group = GetComponent<HorizontalLayoutGroup>();

		// The selected units are copied into a new list first, and buttons are created in that
		// order.
		var units = new List<CreatureTemplate.CreatureType>(UnitsManager.Instance.UnitsSelectedForBattle);

		foreach(var u in units)
		{
			CommonHireButton btn;

			if (UnitsManager.IsHumanPerson(u))
			{
				// The prefab must really be a UnitHireButton, or the as cast gives null and Init
				// throws. The same holds for the action prefab below.
				var humanBtn = Instantiate(unitHireBtnPref) as UnitHireButton;
				humanBtn.transform.SetParent(group.transform, false);

				humanBtn.Init(u);
				btn = humanBtn;
			}
			else
			{
				var actionBtn = Instantiate(actionHireBtnPref) as ActionHireButton;
				actionBtn.transform.SetParent(group.transform, false);

				actionBtn.Init(u, dropAreaViewer);
				btn = actionBtn;
			}

			buttons.Add(btn);
		}

		foreach(var btn in buttons)
		{
			btn.Hired += OnButtonHired;
		}

        // The layout spacing is passed on so the rage button can be placed to match the hire
        // buttons.
        MenuManager.Instance.RageBar.ReplaceRageButton(group.spacing);
	}

	private void OnButtonHired(CommonHireButton button)
	{
		UnitHired(button.UnitId);
	}
	
	private void OnDestroy()
	{
		foreach(var btn in buttons)
		{
			btn.Hired -= OnButtonHired;
		}
	}

	/// <summary>
	/// Returns the first button for the id, or null when that unit was not selected.
	/// </summary>
	public CommonHireButton FindButton(CreatureTemplate.CreatureType unitId)
	{
		return buttons.Find(b => b.UnitId == unitId);
	}
}
