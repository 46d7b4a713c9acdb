/*
 * Floating damage number that rises 25 units over 1 s and fades from 0.4 s to 0.9 s, then destroys
 * itself. The two GetHideTween overloads build this same motion, one driving a colour and the
 * other a CanvasGroup. FxDamageWordEffect reuses the colour overload.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

public class FxDamageText : BaseBattleUI
{
    const float MoveTime = 1;
    const float MoveDist = 25f;

    const float AlphaStartTime = 0.4f;
    const float AlphaHideDuration = 0.5f;

    const Ease EaseMove = Ease.OutCirc;

    [SerializeField] TextV2 text;

    CanvasGroup canvasGroup;
    Sequence sequence;

    protected override void Awake()
    {
        base.Awake();
        DestroyOnHide = true;
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public static Sequence GetHideTween
        (Transform t, DOGetter<Color> colorGetter, DOSetter<Color> colorSetter)
    {
        Sequence sequenceAppear = DOTween.Sequence();

        sequenceAppear.Append(t.DOLocalMoveY(t.localPosition.y + MoveDist, MoveTime).SetEase(EaseMove));
        // Inserted at 0.4 s, the fade ends at 0.9 s, before the 1 s rise finishes.
        sequenceAppear.Insert(AlphaStartTime, DOTween.ToAlpha(colorGetter, colorSetter, 0, AlphaHideDuration));

        return sequenceAppear;
    }
    public static Sequence GetHideTween(Transform t, CanvasGroup canvasGroup)
    {
        Sequence sequenceAppear = DOTween.Sequence();

        sequenceAppear.Append(t.DOLocalMoveY(t.localPosition.y + MoveDist, MoveTime).SetEase(EaseMove));
        sequenceAppear.Insert(AlphaStartTime, canvasGroup.DOFade(0, AlphaHideDuration));

        return sequenceAppear;
    }

    public void Init(int damageValue)
    {
        // Once hiding has begun, new values are ignored.
        if (IsHiding)
            return;

        text.text = damageValue.ToString();

        sequence = GetHideTween(transform, canvasGroup);
        sequence.OnComplete(() => Destroy(gameObject));
    }

    protected override void OnHiding()
    {
        base.OnHiding();

        if (sequence != null)
        {
            // Killing the sequence stops its OnComplete from destroying the object after hiding
            // has taken over.
            sequence.Kill();
            sequence = null;
        }
    }
}
