using DG.Tweening;
using UnityEngine;

/// <summary>
/// Debug marks of the battle (switch "debug effects" of the debug menu, never in production):
/// drop areas, unit colliders, background layers.
/// </summary>
public class BattleDebugEffects
{
    private const float MarkFadeDelay = 2f;
    private const float MarkFadeTime = 1f;

    private static readonly BattleDebugEffects instance = new BattleDebugEffects();

    private BattleDebugEffects()
    {
    }

    public static BattleDebugEffects Instance
    {
        get { return instance; }
    }

    private bool IsOn
    {
        get { return !Game.IsProduction && Settings.Instance.LocalSave.IsDebugEffectsOn; }
    }

    public void SetColorForRenderers(GameObject root, Color color)
    {
        if (!IsOn || root == null)
            return;

        foreach (var spriteRenderer in root.GetComponentsInChildren<SpriteRenderer>(true))
        {
            spriteRenderer.color = color;
        }
    }

    // marks the borders of a drop area: its center and both sides halfWidth away
    public void ShowForDropArea(Vector3 position, Transform parent, bool fade, int halfWidth, Color color)
    {
        if (!IsOn)
            return;

        SpawnMark(position, parent, fade, color);
        if (halfWidth > 0)
        {
            SpawnMark(position + new Vector3(-halfWidth, 0, 0), parent, fade, color);
            SpawnMark(position + new Vector3(halfWidth, 0, 0), parent, fade, color);
        }
    }

    // marks the collider of a unit: its center and its front and back edges
    public void ShowForUnitCollider(CreatureTemplate.CreatureType unitType, BattleUnit unit)
    {
        if (!IsOn)
            return;

        var radius = unit.CapsuleCollider.radius;
        var parent = unit.SpriteContainer.transform;
        var center = unit.transform.position;
        var color = UnitsManager.IsZombie(unitType) || UnitsManager.IsBandit(unitType) ? Color.red : Color.green;

        SpawnMark(center, parent, false, color);
        SpawnMark(center + new Vector3(-radius, 0, 0), parent, false, color);
        SpawnMark(center + new Vector3(radius, 0, 0), parent, false, color);
    }

    private void SpawnMark(Vector3 position, Transform parent, bool fade, Color color)
    {
        var mark = Object.Instantiate(GameController.Instance.BattleEffects.RedCrossPrefab);
        mark.name = "DebugMark";
        mark.transform.SetParent(parent, true);
        mark.transform.position = position;
        mark.color = color;

        if (fade)
        {
            DOTween.ToAlpha(() => mark.color, c => mark.color = c, 0f, MarkFadeTime)
                .SetDelay(MarkFadeDelay)
                .OnComplete(() => Object.Destroy(mark.gameObject));
        }
    }
}
