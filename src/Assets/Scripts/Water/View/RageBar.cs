/*
 * Extends the water bar for the rage resource with a button that triggers the minigun special once
 * the bar is full. When no battle unit was rageable, Init hides the bar and returns before
 * base.Init. ResourceInfo then stays null, and the RecheckBar and SetActive overrides keep the bar
 * hidden and inert.
 */
using UnityEngine;
using UnityEngine.UI;

public class RageBar : WaterBar
{
	[SerializeField]
	private RectTransform rageButtonPlace;
	[SerializeField]
	private RectTransform rageButtonObject;
	[SerializeField]
	private Button rageButtonCollider;

	[SerializeField]
	private Image brownUnit;
	[SerializeField]
	private Image brownBg;
	[SerializeField]
	private TextV2 rageNeedCountText;

	private Vector2 defaultRageButtonPos;

	private bool wasAnyRageUnitAvailable;

	public override void Init(WaterManager.ResourceInfo resourceInfo)
	{
		wasAnyRageUnitAvailable = UnitsManager.Instance.WasAnyBattleUnitRageable;;
		if (!wasAnyRageUnitAvailable)
		{
			gameObject.SetActive(false);
			rageButtonObject.gameObject.SetActive(false);
			return;
		}
		
		base.Init(resourceInfo);
		rageButtonCollider.onClick.AddListener(OnRageButtonClicked);
		rageNeedCountText.text = resourceInfo.MaxValue.ToString();
	}

	/// <summary>
	/// Shifts the button place right by its own width plus the spacing, then records that position
	/// as the rest position RecheckBar offsets from. Until this runs, the rest position is zero.
	/// </summary>
	public void ReplaceRageButton(float spaceBetweenButtons)
	{
		rageButtonPlace.SetAsLastSibling();
		rageButtonPlace.transform.localPosition += new Vector3(rageButtonPlace.sizeDelta.x + spaceBetweenButtons, 0, 0);
		defaultRageButtonPos = rageButtonPlace.anchoredPosition;
	}

	private void OnRageButtonClicked()
	{
		if(GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
			return;

		if(ResourceInfo.Resource == ResourceInfo.MaxValue)
		{
			XRayManager.Instance.ActivateSpecial(XRayManager.SpecialsType.Minigun);
			if(!ResourceInfo.IsResourceUnlimited)
				rageButtonObject.gameObject.SetActive(false);
		}
	}

	protected override void RecheckBar(int delta)
	{
		if(!wasAnyRageUnitAvailable)
			return;

		base.RecheckBar(delta);
		// Example with MaxValue 10: the button shows at 9 or 10 while no special is active. The
		// full-bar effects (the 8-unit lift, the hidden brown parts and the active colour) apply
		// only at 10.
		bool active = ResourceInfo == null ? false : ResourceInfo.Resource >= ResourceInfo.MaxValue - 1 && !XRayManager.Instance.IsSpecialActive;
		bool isFull = ResourceInfo == null ? false : ResourceInfo.Resource == ResourceInfo.MaxValue;
		// In event missions, button visibility is left unchanged here.
		if(!GameController.Settings.Mission.IsEvent)
			rageButtonObject.gameObject.SetActive(active);

		rageButtonPlace.anchoredPosition = isFull ? defaultRageButtonPos + new Vector2(0, 8) : defaultRageButtonPos;
		brownUnit.gameObject.SetActive(!isFull);
		brownBg.gameObject.SetActive(!isFull);
		rageNeedCountText.color = isFull ? Colors.ActiveBattleButtonColors[WaterManager.Resource.Rage] : Colors.InActiveBattleButtonColors[WaterManager.Resource.Rage];
	}

	public void SetActive(bool isActive)
	{
		if(!wasAnyRageUnitAvailable)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(isActive);
	}
}
