/*
 * Places the left and right arrows in the middle of the gaps between the menu background and the
 * screen edges.
 */
using UnityEngine;

public class SwitchMenuArrows : MonoBehaviour 
{
	[SerializeField]
	private RectTransform menuBackround;
	
	[SerializeField]
	private RectTransform leftArrow;
	[SerializeField]
	private RectTransform rightArrow;

	[SerializeField]
	private bool autoPositionArrows = true;

	void Start()
	{
		InitArrowsPosition();
	}

	private void InitArrowsPosition()
	{
		var canvasSize = (RectTransform)MapController.Instance.CanvasHUD.transform;
		float screenWidth = canvasSize.sizeDelta.x / 2;
		float menuWidth = menuBackround.sizeDelta.x / 2;
		// Half-widths are used because positions are measured from the centre. Example: a 1280
		// canvas and an 800 menu give 640 and 400, so arrowPosX = 400 + (640 - 400) / 2 = 520.
		float arrowPosX = menuWidth + (screenWidth - menuWidth) / 2;

		if(autoPositionArrows)
		{
			leftArrow.localPosition = new Vector3(-arrowPosX, 0, 0);
			rightArrow.localPosition = new Vector3(arrowPosX, 0, 0);
		}
	}
}
