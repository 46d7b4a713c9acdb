/*
 * Shows a dead creature's sprite for a set lifetime, then raises CorpseLifeTimeEnded so an owner
 * can remove it. Hide either destroys the corpse at once or first fades it over 2 s. The destroyed
 * flag and tweenerHide keep destruction to a single run. They also suppress the lifetime event
 * once a hide has begun.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FxCreatureCorpse : MonoBehaviour
{
    const float HidingLifeTime = 2;
    
    [SerializeField] SpriteRenderer spriteRenderer;

    public event Action<FxCreatureCorpse> CorpseLifeTimeEnded = _ => { };

    bool destroyed;
    Tweener tweenerHide;

    public Vector3 Scale
    {
        get
        {
            return spriteRenderer.transform.localScale;
        }
        set
        {
            spriteRenderer.transform.localScale = value;
        }
    }

    public Color SpriteBlendColor
    {
        get
        {
            return spriteRenderer.material.GetColor(Colors.LerpColor.Id);
        }
        set
        {
            spriteRenderer.material.SetColor(Colors.LerpColor.Id, value);
        }
    }

    public void Init(CreatureTemplate.CreatureType corpseType, float corpseLifeTime)
    {
        CreatureTemplate.ApplyAnimOffsetY(corpseType, spriteRenderer.transform);
        StartCoroutine(Coroutine(corpseType, corpseLifeTime));
    }

    IEnumerator Coroutine(CreatureTemplate.CreatureType corpseType, float corpseLifeTime)
    {
        spriteRenderer.sprite = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(corpseType, true).SpriteDeath;

        float started = Time.fixedTime;

        while (Time.fixedTime - started < corpseLifeTime)
        {
            yield return new WaitForFixedUpdate();
        }

        // Skips the event when a fade has started or the corpse is already destroyed.
        if (tweenerHide != null || destroyed)
            yield break;

        CorpseLifeTimeEnded(this);
    }

    public void Hide(bool fade = false)
    {
        if (destroyed)
            return;

        if (fade)
        {
            // Repeated fade requests keep the running fade; a non-fade Hide during a fade destroys
            // at once and kills the tween.
            if (tweenerHide == null)
            {
                tweenerHide = DOTween.ToAlpha(() => spriteRenderer.color, x => spriteRenderer.color = x, 0, HidingLifeTime).OnComplete(OnHideFinished);
            }
        }
        else
        {
            DestroyNow();
        }
    }

    void OnHideFinished()
    {
        // Nulling first keeps DestroyNow's KillAndNull from killing the tween that is completing.
        tweenerHide = null;
        DestroyNow();
    }

    void DestroyNow()
    {
        if (destroyed)
            return;

        destroyed = true;

        TweenUtils.KillAndNull(ref tweenerHide);

        Destroy(gameObject);
    }
}
