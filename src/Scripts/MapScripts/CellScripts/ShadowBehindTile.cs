/*
 * Shows a two-half shadow behind a tapped cell. Each half is visible only when the cell up-left or
 * up-right of it is visible, and the shadow is hidden only for the cell that showed it last.
 */
using UnityEngine;

public class ShadowBehindTile : MonoBehaviour 
{
    [SerializeField] private SpriteRenderer leftHalf;
    [SerializeField] private SpriteRenderer rightHalf;

    private Cell tappedCell;

    public void Show(Cell tappedCell)
    {
        this.tappedCell = tappedCell;
        gameObject.SetActive(true);
        var isLeftVisible = TilesStorage.Instance.CellCollection.IsCellVisible(TileUtils.GetUpLeftCoord(tappedCell.Coord));
        var isRightVisible = TilesStorage.Instance.CellCollection.IsCellVisible(TileUtils.GetUpRightCoord(tappedCell.Coord));
        leftHalf.gameObject.SetActive(isLeftVisible);
        rightHalf.gameObject.SetActive(isRightVisible);
        // Placed 79 units above and 10 units behind the cell's viewer.
        transform.position = tappedCell.Viewer.transform.position + new Vector3(0, 79, 10);
    }

    public void Hide(Cell tappedCell)
    {
        // A jump that ends on another cell cannot hide a shadow that a newer cell is now showing.
        if (this.tappedCell == tappedCell)
        {
            gameObject.SetActive(false);
        }
    }
}
