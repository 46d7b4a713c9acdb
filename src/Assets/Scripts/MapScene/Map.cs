/*
 * Holds the scene's cell and tile containers and the shadow object, and clears a drawn map by
 * destroying every child of the cell, tile and map GUI containers.
 */
using UnityEngine;

public class Map : MonoBehaviour
{
    [SerializeField]
    private Transform cells;
    [SerializeField]
    private Transform tiles;
    [SerializeField]
    private ShadowBehindTile shadowBehindTile;

    public Transform Cells
    {
        get
        {
            return cells;
        }
    }
    public Transform Tiles
    {
        get
        {
            return tiles;
        }
    }
    public ShadowBehindTile ShadowBehindTile
    {
        get
        {
            return shadowBehindTile;
        }
    }

    public void Clear()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed and indexing by i
        // reaches each child; MapController.Instance must be set.
        for (int i = 0; i < cells.childCount; i++)
        {
            Destroy(cells.GetChild(i).gameObject);
        }
        for (int i = 0; i < tiles.childCount; i++)
        {
            Destroy(tiles.GetChild(i).gameObject);
        }
        for (int i = 0; i < MapController.Instance.MapGUI.childCount; i++)
        {
            Destroy(MapController.Instance.MapGUI.GetChild(i).gameObject);
        }
    }
}
