/*
 * Mixes named color layers on a battle unit's sprite and displays only the highest-priority one.
 * Each set or clean call ends in UpdateColor, which applies the first present layer in ColorLayer
 * order. Hidding goes to the sprite's vertex color and every other layer goes to the material's
 * LerpColor. Locked layers ignore writes: the freeze effect locks Burning while a looping DOTween
 * sequence pulses the FreezeEffect layer, and its exit fades that layer to the color beneath
 * before removing it. Init must run first, since it creates both tables.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BattleUnitColorController : MonoBehaviour
{
    private const Ease Easing = Ease.Linear;
    /// <summary>
    /// Shared by the freeze loop and exit tweens; one freeze pulse is two 0.2 s tweens, 0.4 s per
    /// loop.
    /// </summary>
    private const float EffectTime = .2f;
    private BattleUnit Unit { get; set; }
    /// <summary>
    /// A missing key means the layer is inactive and UpdateColor skips it.
    /// </summary>
    private Dictionary<ColorLayer, Color> LayerColors { get; set; }
    /// <summary>
    /// Init fills every layer with false, so the indexer in SetLayerColor never misses a key.
    /// </summary>
    private Dictionary<ColorLayer, bool> LockedLayers { get; set; }

    /// <summary>
    /// Binds DOTween to the FreezeEffect layer, so each tween step goes through SetLayerColor and
    /// refreshes the display.
    /// </summary>
    private DG.Tweening.Core.DOGetter<Color> ColorGetter
    {
        get
        {
            return () => GetLayerColor(ColorLayer.FreezeEffect);
        }
    }

    private DG.Tweening.Core.DOSetter<Color> ColorSetter
    {
        get
        {
            return c => SetLayerColor(ColorLayer.FreezeEffect, c);
        }
    }

    /// <summary>
    /// Each sequence's OnKill resets its field to null, so a non-null field means the sequence is
    /// alive.
    /// </summary>
    private Sequence sequenceFreezeEffectLoop;
    private Sequence sequenceEffectExit;

    public void Init(BattleUnit unit)
    {
        Unit = unit;
        LayerColors = new Dictionary<ColorLayer, Color>();
        LockedLayers = new Dictionary<ColorLayer, bool>();

        foreach (ColorLayer layer in Enum.GetValues(typeof(ColorLayer)))
        {
            LockedLayers.Add(layer, false);
        }
    }

    private void SetLayerColor(ColorLayer layer, Color color)
    {
        // Writes to a locked layer are dropped, tween steps included.
        if (LockedLayers[layer])
        {
            return;
        }

        if (LayerColors.ContainsKey(layer))
        {
            LayerColors[layer] = color;
        }
        else
        {
            LayerColors.Add(layer, color);
        }

        UpdateColor();
    }

    private void CleanLayer(ColorLayer layer)
    {
        if (LayerColors.ContainsKey(layer))
        {
            LayerColors.Remove(layer);
        }

        UpdateColor();
    }

    private void UpdateColor()
    {
        // Enum.GetValues yields ascending values, which here is declaration order. With
        // FreezeEffect and Burning both set, only FreezeEffect is written; with no layer present,
        // nothing changes.
        foreach (ColorLayer layer in Enum.GetValues(typeof(ColorLayer)))
        {
            if (LayerColors.ContainsKey(layer))
            {
                var x = LayerColors[layer];

                if (layer == ColorLayer.Hidding)
                {
                    SetNormalColor(x);
                }
                else
                {
                    SetBlendColor(x);
                }

                break;
            }
        }
    }

    private void SetNormalColor(Color x)
    {
        Unit.AnimatorSprite.color = x;
    }

    private void SetBlendColor(Color x)
    {
        Unit.AnimatorSprite.material.SetColor(Colors.LerpColor.Id, x);
    }

    public Color GetRealBlendColor()
    {
        return Unit.AnimatorSprite.material.GetColor(Colors.LerpColor.Id);
    }

    /// <summary>
    /// Falls back to the material's current LerpColor, so a tween on an empty layer starts from
    /// what is shown.
    /// </summary>
    private Color GetLayerColor(ColorLayer layer)
    {
        if (LayerColors.ContainsKey(layer))
        {
            return LayerColors[layer];
        }

        return GetRealBlendColor();
    }

    public void SetBackgroundColor(Color x)
    {
        SetLayerColor(ColorLayer.Background, x);
    }

    public void SetFireDisintegrationColor()
    {
        SetLayerColor(ColorLayer.Disintegrate, Colors.DefaultUnitColor);
    }

    /// <summary>
    /// The first call only seeds BurningInitial and sets WasBurned; later calls derive the tint
    /// from health, e.g. 30 of 120 HP gives 0.25 and a darkest alpha of 0.75.
    /// </summary>
    public void UpdateFireColor(bool instant = false)
    {
        if (Unit.WasBurned)
        {
            var behaviour = Unit.Behaviour as CommonUnitBehaviour;
            if (behaviour == null)
                throw new Exception("BattleUnit behaviour not found");

            var currentHealth = behaviour.Creature.HealthPoints.Current;
            var maxHealth = behaviour.Creature.HealthPoints.Max;
            var healthPercent = (float)currentHealth / maxHealth;
            var newBurningColor = GetNewBurningColor(healthPercent);

            if (instant)
            {
                SetLayerColor(ColorLayer.Burning, newBurningColor);
            }
            else
            {
                DOTween.To(() => GetLayerColor(ColorLayer.Burning), x => SetLayerColor(ColorLayer.Burning, x), newBurningColor, .7f);
            }
        }
        else
        {
            //Add burning to base color
            if (!(Unit.Behaviour is CommonUnitBehaviour))
                return;

            Unit.BurningInitial = GetLerpDarkestColor(Unit.BurningInitial, GetLayerColor(ColorLayer.Burning));
            SetLayerColor(ColorLayer.Burning, Unit.BurningInitial);

            Unit.WasBurned = true;
        }
    }

    /// <summary>
    /// Keeps the darker of each RGB channel and the more opaque alpha: (1, 0.5, 0.2, 0.3) and (0.4,
    /// 0.8, 0.2, 0.9) give (0.4, 0.5, 0.2, 0.9).
    /// </summary>
    private Color GetLerpDarkestColor(Color c1, Color c2)
    {
        var r = Math.Min(c1.r, c2.r);
        var g = Math.Min(c1.g, c2.g);
        var b = Math.Min(c1.b, c2.b);
        var a = Math.Max(c1.a, c2.a);
        return new Color(r, g, b, a);
    }

    /// <summary>
    /// Folding in GetLayerColor(Burning) means the result is never lighter or more transparent than
    /// that value, so the tint only deepens.
    /// </summary>
    private Color GetNewBurningColor(float healthPercent)
    {
        healthPercent = Mathf.Clamp(healthPercent, 0, 1);

        var darkest = new Color(Unit.BurningDarkest.r, Unit.BurningDarkest.g, Unit.BurningDarkest.b, 1 - healthPercent);
        darkest = GetLerpDarkestColor(darkest, Unit.BurningInitial); //Add initial burning color on top
        var newColor = GetLerpDarkestColor(darkest, GetLayerColor(ColorLayer.Burning));

        return newColor;
    }

    /// <summary>
    /// Starting from the current sprite color avoids a jump; Hidding then outranks every layer, and
    /// complete must not be null because it is invoked directly.
    /// </summary>
    public void Hide(Action complete)
    {
        var color = Unit.AnimatorSprite.color;
        SetLayerColor(ColorLayer.Hidding, color);
        var c = new Color(color.r, color.g, color.b, 0);
        DOTween.To(() => GetLayerColor(ColorLayer.Hidding), x => SetLayerColor(ColorLayer.Hidding, x), c, 3f).OnComplete(() => complete());
    }

    public void InstantHide()
    {
        SetLayerColor(ColorLayer.Hidding, Colors.TransparantWhite);
    }

    public void SetFreezeEffect(bool active)
    {
        // Only the loop counts: deactivating during an exit fade is ignored, while activating
        // kills the fade.
        bool effectInProgress = sequenceFreezeEffectLoop != null;
        if (effectInProgress == active)
        {
            return;
        }

        TweenUtils.KillAndNull(ref sequenceFreezeEffectLoop);
        TweenUtils.KillAndNull(ref sequenceEffectExit);

        if (active)
        {
            StartFreezeEffect();
        }
        else
        {
            StopEffect();
        }
    }

    /// <summary>
    /// Declaration order is UpdateColor's priority, first entry highest.
    /// </summary>
    private enum ColorLayer
    {
        Hidding,
        Disintegrate,
        FreezeEffect,
        Burning,
        Background,
    }

    private void StopEffect()
    {
        // Unlocked just long enough for UpdateFireColor to write the current burn tint, then
        // relocked so the fade target stays fixed.
        LockedLayers[ColorLayer.Burning] = false;
        Color newColor;
        if (Unit.WasBurned)
        {
            UpdateFireColor(instant: true);
            newColor = GetLayerColor(ColorLayer.Burning);
        }
        else
        {
            newColor = GetLayerColor(ColorLayer.Background);
        }
        LockedLayers[ColorLayer.Burning] = true;

        sequenceEffectExit = DOTween.Sequence();
        // FreezeEffect outranks Burning, so fading it to the target and then removing it hands
        // over without a visible step.
        sequenceEffectExit.Append(DOTween.To(ColorGetter, ColorSetter, newColor, EffectTime).SetEase(Easing));
        sequenceEffectExit.AppendCallback(delegate { LockedLayers[ColorLayer.Burning] = false; });
        sequenceEffectExit.AppendCallback(delegate { CleanLayer(ColorLayer.FreezeEffect); });
        sequenceEffectExit.OnKill(delegate { sequenceEffectExit = null; });
    }

    private void StartFreezeEffect()
    {
        LockedLayers[ColorLayer.Burning] = true; //Lock layer
        // Seeding the hidden color makes the first tween start from it rather than from the
        // material color.
        SetLayerColor(ColorLayer.FreezeEffect, Colors.FreezeEffectColorHidden);

        sequenceFreezeEffectLoop = DOTween.Sequence();
        sequenceFreezeEffectLoop.Append(DOTween.To(ColorGetter, ColorSetter, Colors.FreezeEffectColor, EffectTime).SetEase(Easing));
        sequenceFreezeEffectLoop.Append(DOTween.To(ColorGetter, ColorSetter, Colors.FreezeEffectColorHidden, EffectTime).SetEase(Easing));
        // -1 repeats until the sequence is killed by SetFreezeEffect or OnDestroy.
        sequenceFreezeEffectLoop.SetLoops(-1);
        sequenceFreezeEffectLoop.OnKill(delegate { sequenceFreezeEffectLoop = null; });
    }

    private void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequenceFreezeEffectLoop);
        TweenUtils.KillAndNull(ref sequenceEffectExit);
    }
}
