using System.Collections;
using DG.Tweening;
using UnityEngine;

// A mission on the world map: its icon on the mission's tile (a skull for a boss, stars when it needs
// earned stars, zombies otherwise), grey until the tile is open, and the stars won in it.
public class MissionPrefab : MonoBehaviour
{
    private static readonly Color ColorLocked = new Color(0.5f, 0.5f, 0.5f, 1f);

    [SerializeField]
    private SpriteRenderer icon;

    [SerializeField]
    private SpriteRenderer[] stars;

    public int MissionId { get; private set; }

    public void InitMission(Vector2 coord, Transform parent, Cell.Color color, int missionId)
    {
        MissionId = missionId;
        name = "Mission " + missionId;

        transform.SetParent(parent, false);
        Vector2 position = TileUtils.Map2RealCoords(coord);
        // above the middle of its tile, in front of it
        transform.localPosition = new Vector3(position.x, position.y + TileUtils.TileHeight / 2f, coord.x + coord.y - 1);

        MissionInfo mission = MissionsStorage.Instance.GetMission(missionId);
        if (mission != null)
        {
            string spriteName;
            if (MissionsStorage.Instance.IsBossMission(mission))
                spriteName = "skull";
            else if (mission.UnlockStars > 0)
                spriteName = "stars";
            else
                spriteName = "zombies";
            icon.sprite = MapController.Instance.SpriteHolderMissionIcons.GetSprite(spriteName);
        }

        UpdateColor(color);
        ShowStars(EarnedStars);
    }

    // Shown once the tile is revealed; in color when it can be played.
    public void UpdateColor(Cell.Color color)
    {
        gameObject.SetActive(color != Cell.Color.None);
        icon.color = color == Cell.Color.Green ? Color.white : ColorLocked;
    }

    public void HideStars()
    {
        ShowStars(0);
    }

    // The earned stars appear one by one.
    public IEnumerator AnimateStars()
    {
        int earned = EarnedStars;
        for (int i = 0; i < stars.Length && i < earned; i++)
        {
            var star = stars[i];
            star.gameObject.SetActive(true);
            star.transform.localScale = Vector3.zero;
            star.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
            SoundManager.Instance.Star();
            yield return new WaitForSeconds(0.2f);
        }
    }

    private int EarnedStars
    {
        get
        {
            var data = MissionsStorage.Instance.GetMissionData(MissionId, false);
            return data != null ? data.Stars : 0;
        }
    }

    private void ShowStars(int count)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < count);
            stars[i].transform.localScale = Vector3.one;
        }
    }
}
