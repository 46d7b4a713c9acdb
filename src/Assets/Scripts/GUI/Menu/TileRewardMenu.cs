/*
 * Adapts the enter-tile menu to claim the reward stored on a cell. It keeps the base layout and
 * swaps in the reward texts, the box icon and the cell's own tile image. On OK it marks the cell
 * collected, records its coordinate, gives the reward, animates it and closes. Init must set the
 * cell before the overridden hooks run, because each of them dereferences it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileRewardMenu : EnterTheTileMenu
{
	[SerializeField] private UnityEngine.UI.Image centralStar;

	private Cell cell;

	public void Init(Cell cell)
	{
		this.cell = cell;
	}

	protected override void SetReward()
	{
		base.SetReward();

		// A cell without a reward leaves the reward panel as the base class set it.
		if (cell.CellReward != null)
			RewardPanel.Set(cell.CellReward, true, false);
	}

	protected override void SetStars()
	{
		base.SetStars();

		Stars[1].SetActive(true);
		centralStar.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite("boxMenu");
		centralStar.SetNativeSize();
	}

	protected override void SetTileImage(int tileIndex, SpriteHolder tilesHolder)
	{
		// Ignores the index the base passes in and always draws the cell's own tile.
		base.SetTileImage(cell.TileId, tilesHolder);
	}

	public override void Show()
	{
		base.Show();

		ButtonOkResourceImage.gameObject.SetActive(false);
		TextCaption.text = LocalizationManager.Instance.Get("gui.menu.tileReward.resourcesFound");
		TextName.text = LocalizationManager.Instance.Get("gui.menu.tileReward.fuelTrack");
		TextButtonOk.text = LocalizationManager.Instance.Get("quest.claim");
	}

	protected override void OnButtonOKClicked()
	{
		// While RankStorage reports a pending rank reward, OK does nothing and the menu stays
		// open.
		if (RankStorage.Instance.NeedTakeReward)
			return;

		// The cell is marked collected and its coordinate stored before the reward is given.
		cell.MarkAsRewardCollected();
		TilesStorage.Instance.CellCollection.AddCollectedRewardTileCoord(cell.Coord);
		
		
		QuestReward reward = cell.CellReward;
		reward.Give();
		RewardPanel.AnimateFlyingReward(reward);

		RaiseMenuClosed();
	}

	protected override void OnToggleInfoClicked(Toggle toggle)
	{
		// World-space corners of the info button
		Vector3[] corners = new Vector3[4];
		((RectTransform)toggle.transform).GetWorldCorners(corners);

		MenuManager.Instance.Present<PutItemMenu>(m =>
		{
			m.MenuClosed += OnItemListMenuClosed;
			// GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
			// bottom-right. Averaging corners 1 and 2 therefore gives the top centre of the
			// toggle, and the popup is then moved 4 units lower in the menu's local space.
			Vector3 worldPos = (corners[1] + corners[2]) / 2;
			Vector3 localPos = m.transform.InverseTransformPoint(worldPos) + new Vector3(0, -4, 0);

			string caption = LocalizationManager.Instance.Get("gui.menu.putitem.caption.possibleRewards");
			m.Init(cell.CellReward.Items, null, localPos, Corners.CornerType.bottom, caption);
		});
	}
}
