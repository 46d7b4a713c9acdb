/*
 * When the battle ends, fades out the listed canvas groups and disables both the hire buttons
 * under the units panel and the pause button. It subscribes in Start and unsubscribes in
 * OnDestroy, and the null check there covers a controller that was destroyed first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ElemsSwitcher : MonoBehaviour
{
	[SerializeField]
	private GameObject unitsPanel;
	[SerializeField]
	private List<CanvasGroup> groupsToHide = new List<CanvasGroup> ();
	[SerializeField]
	private Button pauseButton;
	private void Start()
	{
		GameController.Instance.BattleEnded += OnBattleEnded;
	}
	private void OnDestroy()
	{
		if (GameController.Instance != null)
		{
			GameController.Instance.BattleEnded -= OnBattleEnded;
		}
	}
	private void OnBattleEnded()
	{
		_hideElems();
		_disableButtons();

	}
	private void _hideElems()
	{
		for (int i = 0; i < groupsToHide.Count; i++)
		{
			// The fade runs on its own over 0.3 seconds and changes only alpha, not interactable
			// or raycast blocking.
			groupsToHide[i].DOFade(0f,0.3f);
		}
	}

	private void _disableButtons()
	{
		var buttons = unitsPanel.GetComponentsInChildren<CommonHireButton>();
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].enabled = false;
		}
		pauseButton.enabled = false;
	}
}
