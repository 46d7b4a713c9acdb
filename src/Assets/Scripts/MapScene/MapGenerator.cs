/*
 * Draws the map from a CellCollection as an enumerator that the caller steps through, one step per
 * yield. DrawMap clears the collection, loads the tile sprite bundle for the given set, creates
 * and colours a CellViewer for each main tile, then replays the stored tapped tiles as completed.
 * Progress runs from 0 to 0.5 while cells are created and from 0.5 to 1 while tapped tiles are
 * restored. The bundle loader is created in Awake and disposed in OnDestroy.
 * UnloadTilesAssetBundle releases it and drops the held sprites.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

public class MapGenerator : MonoBehaviour
{
    [SerializeField]
    private CellViewer cellViewerPrefab;
    [SerializeField]
    private Material blackMaterial;
    [SerializeField]
    private Material preGreenMaterial;
    [SerializeField]
    private Material permanentlyBlockedMaterial;

    private AssetBundleLoader<int, SpriteHolder> bundleLoader;
    private SpriteHolder tilesSpriteHolder;
    /// <summary>
    /// The same instance is mutated and yielded at every step, so its values change each time the
    /// enumerator advances.
    /// </summary>
    private DrawMapProgress progress = new DrawMapProgress();

    public SpriteHolder TilesSpriteHolder
    {
        get
        {
            return tilesSpriteHolder;
        }
    }

    private void Awake()
    {
        bundleLoader = new AssetBundleLoader<int, SpriteHolder>("maptiles");
    }

    private void OnDestroy()
    {
        bundleLoader.Dispose();
    }

    public void UnloadTilesAssetBundle() {
        bundleLoader.UnloadAll();
        tilesSpriteHolder = null;
        Game.Instance.UnloadUnusedAssetsInNextFrame();
    }

    public class DrawMapProgress {
        // 0..1
        public float Progress { get; set; }
        public string Message { get; set; }

        public DrawMapProgress SetProgress(float progress, string message) {
            Progress = progress;
            Message = message;
            return this;
        }
    }

    public IEnumerator<DrawMapProgress> DrawMap(CellCollection cellCollection, int newSet)
    {
        yield return progress.SetProgress(0, "Loading map...");

        cellCollection.ClearCells();
        // The flag stays set for the whole enumeration and is cleared only after the last tapped
        // tile is restored.
        cellCollection.IsMapGenerating = true;

        tilesSpriteHolder = bundleLoader.LoadBundle(newSet, true);

        int count = 0;
        int cellCount = cellCollection.MainTiles.Count();

        foreach (Cell cell in cellCollection.MainTiles)
        {
            CellViewer cellViewer = Instantiate(cellViewerPrefab);
            cell.SetViewer(cellViewer);
            cell.Viewer.Init(MapController.Instance.Map.Cells, cell, blackMaterial,
                            preGreenMaterial, permanentlyBlockedMaterial, tilesSpriteHolder);
            cell.ForceUpdateColor(Cell.Color.None, cellCollection);

            count++;
            // The first half of the bar is split by cell: with 200 cells, the 50th gives 0.5 * 50
            // / 200 = 0.125.
            yield return progress.SetProgress((0.5f) * count / cellCount, "Loading cells " + count + "/" + cellCount);
        }

        yield return progress.SetProgress(0.5f, "Restoring tapped cells...");

        cellCollection.InitStartingCell();

        List<CellCollection.TappedTileInfo> tappedTiles = cellCollection.RawTappedTiles.ToList();
        int completedMissionId = MissionsStorage.Instance.MissionIdToGiveReward;
        MissionsStorage.MissionData completedMissionData = MissionsStorage.Instance.GetMissionData(completedMissionId, false);

        // A mission with a pending reward and exactly one win counts as newly completed, and its
        // tile is taken to be the last entry of the tapped list.
        bool needAnimateNewCompletedMission = completedMissionId != 0 && completedMissionData != null && completedMissionData.Wins == 1;
        if (needAnimateNewCompletedMission) // if we just completed a mission we will show it animation later, so exclude it from list
        {
            // On an empty list, Take with a negative count returns no items, so nothing fails.
            tappedTiles = tappedTiles.Take(tappedTiles.Count - 1).ToList();
        }

        count = 0;
        cellCount = tappedTiles.Count;

        foreach (CellCollection.TappedTileInfo tappedTile in tappedTiles)
        {
            cellCollection.MakeCellCompleted(tappedTile);

            count++;
            // For example, 3 of 4 tiles gives 0.5 + 3/4/2 = 0.875. With no tapped tiles the loop
            // body never runs, so there is no division by zero.
            yield return progress.SetProgress(0.5f + (float)count/cellCount/2, "Restoring tapped cell " + count + " out of " + cellCount);
        }

        cellCollection.IsMapGenerating = false;
    }
}
