/*
 * Renders one map cell and the overlays tied to it. Init places the sprite on the isometric grid,
 * picks its tile sprite and stores the cell and materials; UpdateColor then applies a material
 * chosen by the cell's color, because tutorial state may change before or after Init. Once
 * MapDrawingFinished sets mapDrawingComplete, the blocked-edge shader flags and the stamina cost
 * icon with its tutorial balloon can be applied. SpendStamina animates the cost icon away, and
 * Jump briefly presses the tile down while a shared shadow shows behind it. The viewer listens for
 * passed tutorials from Awake until OnDestroy.
 */
using UnityEngine;
using System;
using System.Linq;
using DG.Tweening;

public class CellViewer : MonoBehaviour
{
    public SpriteRenderer CellSprite { get { return cellSprite; } }
    [SerializeField] private SpriteRenderer cellSprite;
    [SerializeField] private Material defaultMaterial;
    [SerializeField] private CellCostIcon tileCostIcon;
    [SerializeField] private GameObject rewardIconPrefab;
    [SerializeField] private Sprite spriteTileShadow;
    // приходится делить рисование на 2 части: создание и изменение цвета (UpdateColor)
    // из-за того что порядок вызова Init может отличаться от порядка в котором происходят изменения в TutorialStorage

    private Material blackMaterial;
    private Material preGreenMaterial;
    private Material permanentlyBlockedMaterial;

    private Tweener tweenJump;
    private Cell cell;
    private CellCostIcon tileCostInstance;
    private GameObject rewardIcon;
    /// <summary>
    /// Gates the cost icon and the blocked-edge flags. Init clears it, and only MapDrawingFinished
    /// sets it.
    /// </summary>
    private bool mapDrawingComplete = false;
    /// <summary>
    /// Non-null once SpendStamina has started. While it is set, UpdateCostIconAndBalloon neither
    /// creates nor destroys the cost icon, and only Init clears it again.
    /// </summary>
    private Sequence costOutAnimation;
    private SpriteRenderer leftShadow;
    private SpriteRenderer rightShadow;
    /// <summary>
    /// Handed by reference to the balloon manager, which creates or removes it.
    /// </summary>
    private BalloonMessage staminaTutorialBalloon;

    void Awake()
    {
        TutorialStorage.Instance.TutorialPassed += OnTutorialPassed;
    }

    public void Init(Transform parent, Cell cell, Material blackMaterial, Material preGreenMaterial, Material permanentlyBlockedMaterial, SpriteHolder tilesHolder)
    {
        transform.SetParent(parent, false);
        // The offset is added to the existing local position. Example: X=3, Y=1 gives
        // x=(2*160)/2=160, y=(4*80)/2=160 and z=4, so cells with a larger X+Y sit higher on screen
        // and further back in depth.
        transform.localPosition += new Vector3((cell.X - cell.Y) * 160 / 2, (cell.X + cell.Y) * 80 / 2, cell.X + cell.Y);
        name = string.Format("Cell[{0}][{1}]", cell.X, cell.Y);

        var sprite = tilesHolder.GetSprite("tile" + cell.TileId);
        if (sprite == null)
        {
            // A missing sprite only raises an alert, and the null sprite is still assigned below.
            NativeAlert.Instance.Show("Tile not found in AssetBundle: tile" + cell.TileId);
        }
        cellSprite.sprite = sprite;

        // для применения right materials, когда закончится прорисовка.
        this.blackMaterial = blackMaterial;
        this.preGreenMaterial = preGreenMaterial;
        this.permanentlyBlockedMaterial = permanentlyBlockedMaterial;

        this.cell = cell;

        // пересоздаем иконки хп:
        tileCostInstance = null;
        // Until MapDrawingFinished runs again, no cost icon or blocked-edge flags are applied for
        // the new cell.
        mapDrawingComplete = false;
        // отменяем анимацию
        costOutAnimation = null;
    }

    public void UpdateColor()
    {
        UpdateCostIconAndBalloon();

        switch (cell.CellColor)
        {
            case Cell.Color.None:
                // A None cell is hidden by a transparent tint, and its material is left as it was.
                cellSprite.color = Color.clear;
                break;
            case Cell.Color.Black:
                cellSprite.color = Color.white;
                cellSprite.material = blackMaterial;
                break;
            case Cell.Color.PreGreen:
                cellSprite.color = Color.white;
                // Permanently blocked pre-green cells get their own material, and
                // UpdateLockedCover skips them too.
                cellSprite.material = cell.IsPermanentlyBlocked ? permanentlyBlockedMaterial : preGreenMaterial;
                break;
            case Cell.Color.Green:
                cellSprite.color = Color.white;
                cellSprite.material = defaultMaterial;
                break;
        }
    }

    public void SpendStamina()
    {
        if (tileCostInstance == null)
        {
            Debug.LogWarning("Trying to spend stamina, but icon not instantiated", this);
            return;
        }

        // The sequence lasts 0.75 s. The icon rises 40 units over 0.6 s with an ease-out, and its
        // fade starts at 0.25 s and runs for 0.5 s. The sequence is built paused and started with
        // Restart once every part is inserted.
        costOutAnimation = DOTween.Sequence().Pause();
        costOutAnimation.Insert(0, tileCostInstance.transform.DOLocalMoveY(tileCostInstance.transform.localPosition.y + 40, 0.6f).SetEase(Ease.OutCubic));
        costOutAnimation.Insert(0.25f, tileCostInstance.GetComponent<CanvasGroup>().DOFade(0, 0.5f));
        // costOutAnimation stays set after completion, so a later UpdateCostIconAndBalloon does
        // not recreate the destroyed icon.
        costOutAnimation.OnComplete(() =>
        {
            Destroy(tileCostInstance.gameObject);
            tileCostInstance = null;
        });
        costOutAnimation.Restart(); 
    }

    public void Jump(bool isBigJump)
    {
        TweenUtils.KillAndNull(ref tweenJump, true);

        // One shadow is shared by all cells, and Hide acts only for the cell that last called
        // Show.
        var shadow = MapController.Instance.Map.ShadowBehindTile;
        shadow.Show(cell);

        // The tile drops at once by 10 units for a big jump or 2 for a small one, then tweens back
        // to its previous y over 0.2 s.
        var jumpPower = isBigJump ? 10 : 2;
        var newPos = transform.localPosition;
        var prevY = newPos.y;
        newPos.y -= jumpPower;
        transform.localPosition = newPos;
        FpsManager.Instance.PushHighFps(GetType().Name);
        // With DOTween's default auto-kill, OnKill also runs after the tween completes, which pops
        // the high-fps request pushed above.
        tweenJump = transform.DOLocalMoveY(prevY, 0.2f).OnComplete(() => shadow.Hide(cell))
        .OnKill(() =>
        {
            FpsManager.Instance.PopFps(GetType().Name);
            tweenJump = null;
        });
    }

    private void OnTutorialPassed(string name)
    {
        // Only the stamina tile tutorial affects this cell, and passing it lets the balloon be
        // removed.
        if (name.Equals("tutorialStaminaTile"))
        {
            UpdateStaminaTutorialBalloon();
        }
    }

    public void MapDrawingFinished()
    {
        mapDrawingComplete = true;
        UpdateLockedCover();
        UpdateCostIconAndBalloon();
    }

    public void UpdateLockedCover()
    {
        // Only pre-green cells get edge flags, and only after the whole map is drawn.
        if (cell.CellColor != Cell.Color.PreGreen || !mapDrawingComplete)
            return;

        if (cell.IsPermanentlyBlocked || !cell.BlockedBy.Any())
        {
            return;
        }
        var orData = new TileShaderData();
        // Each blocked neighbour offset adds its edge flags. Example: offsets (1,1) and (1,0) set
        // Top and TopRight to 1, and the other flags stay 0.
        foreach (var coord in TileUtils.NeighbourOffsetsClockwise)
        {
            if (!cell.BlockedByOffsets.Contains(coord))
            {
                continue;
            }
            var block = TileShaderData.GetData(Mathf.RoundToInt(coord.x), Mathf.RoundToInt(coord.y));
            orData.Merge(block);
        }
        // Unity's Renderer.material returns a per-renderer instance, so these flags affect only
        // this cell's sprite.
        orData.SetToMaterial(CellSprite.material);
    }

    private BalloonMessage TutorialBalloonSpawner()
    {
        var balloonText = LocalizationManager.Instance.Get("gui.map.tile.stamina.tutorial");
        // The balloon is placed 70 units above the cell and 20 units toward the camera.
        return MapController.Instance.BalloonMsgManager.SpawnBalloonAtMap(balloonText, transform.position + new Vector3(0, 70, -20), Corners.CornerType.bottom);
    }

    private void UpdateStaminaTutorialBalloon()
    {
        var isTutorialFinished = TutorialStorage.Instance.IsTutorialPassed("tutorialStaminaTile");
        // The balloon is shown only while the cell costs stamina and the stamina tutorial is not
        // yet passed.
        var displayTheBalloon = IsCellWithStamina() && !isTutorialFinished;

        // The manager receives the wanted visibility, the balloon field to update and the factory
        // to call when a balloon must be created.
        MapController.Instance.BalloonMsgManager.CheckBalloon(displayTheBalloon, ref staminaTutorialBalloon, TutorialBalloonSpawner);
    }

    private void UpdateCostIconAndBalloon()
    {
        // Runs only for cells of type None, and only after the map is drawn.
        if (cell.CellType != Cell.Type.None || !mapDrawingComplete) return;

        if (IsCellWithStamina())
        {
            //нужно показать балон с костом
            if (tileCostInstance == null && costOutAnimation==null)
            {
                tileCostInstance = Instantiate(tileCostIcon);
                tileCostInstance.Init(WebConfigParams.Instance.StaminaSpendTile);
                tileCostInstance.transform.SetParent(transform, false);
                // One unit toward the camera in z keeps the icon drawn in front of the tile.
                tileCostInstance.transform.position = transform.position + Vector3.back;
            }
        }
        else
        {
            //нужно убрать баллон с костом
            if (tileCostInstance != null && costOutAnimation==null)
            {
                // The icon is removed at once when the cell stops costing stamina, but not while
                // the spend animation is running on it.
                Destroy(tileCostInstance.gameObject);
                tileCostInstance = null;
            }
        }

        UpdateStaminaTutorialBalloon();
    }

    public void UpdateRewardIcon(bool needToShow)
    {
        if (needToShow)
        {
            // The icon is created once and reused on later calls.
            if (rewardIcon == null)
            {
                rewardIcon = Instantiate(rewardIconPrefab) as GameObject;
                rewardIcon.transform.SetParent(transform, false);
                rewardIcon.transform.position += Vector3.back;
            }


            rewardIcon.gameObject.SetActive(needToShow);
        }
        else
        {
            if (rewardIcon != null)
            {
                // Hiding destroys the icon rather than deactivating it.
                Destroy(rewardIcon);
            }
        }
    }

    private bool IsCellWithStamina()
    {
        // Stamina is charged only for closed, pre-green cells that are not permanently blocked.
        return cell.CellColor == Cell.Color.PreGreen && cell.CellStatus == Cell.Status.Closed && !cell.IsPermanentlyBlocked;
    }

    public void Destroy()
    {
        GameObject.Destroy(gameObject);
    }

    public void SetShadowEnabled(bool isLeftHalf, bool enable)
    {
        if (isLeftHalf)
        {
            SetShadowEnabled(ref leftShadow, isLeftHalf, enable);
        }
        else
        {
            SetShadowEnabled(ref rightShadow, isLeftHalf, enable);
        }
    }

    private void SetShadowEnabled(ref SpriteRenderer currentShadow, bool isLeftHalf, bool enable)
    {
        // Returns early when the shadow already exists and is asked on, or is missing and asked
        // off.
        if (enable == (currentShadow != null))
        {
            return;
        }

        if (!enable)
        {
            Destroy(currentShadow.gameObject);
            currentShadow = null;
        }
        else
        {
            // The name marks the half: a backslash for left, a slash for right.
            var halfName = isLeftHalf ? "\\" : "/";
            var gameObject = new GameObject(string.Format("Shadow[{0};{1}] {2}", cell.X, cell.Y, halfName));
            gameObject.transform.SetParent(transform);
            // The shadow sits 39 units up and 80 units further back in z, which places it behind
            // this tile.
            var position = transform.position + new Vector3(0, 39, 80);
            gameObject.transform.position = position;
            currentShadow = gameObject.AddComponent<SpriteRenderer>();
            currentShadow.sprite = spriteTileShadow;
            // Both halves use the same sprite, and the right half is its mirror image.
            currentShadow.flipX = !isLeftHalf;
        }
    }

    void OnDestroy()
    {
        // Removes the handler added in Awake, so the storage no longer calls into a destroyed
        // viewer.
        TutorialStorage.Instance.TutorialPassed -= OnTutorialPassed;
    }
}
