/*
 * A one-shot effect. It starts the sprite at 0.1 scale, then over 0.6 seconds fades the alpha to
 * zero while scaling to 1.2. Both tweens start at time 0. The object destroys itself when the
 * sequence completes.
 */
using DG.Tweening;
using UnityEngine;

public class FxPsyDisplacementExplosion : MonoBehaviour {
    private static readonly Vector3 InitialScale = new Vector3(0.1f, 0.1f, 1.0f);
    private static readonly Vector3 MaxScale = new Vector3(1.2f, 1.2f, 1.0f);

    [SerializeField]
    private SpriteRenderer sprite;

    private void Start() {
        this.sprite.transform.localScale = InitialScale;

        Sequence sequence = DOTween.Sequence();
        sequence.Insert(0f, DOTween.ToAlpha(() => this.sprite.color, c => this.sprite.color = c, 0, 0.6f).
            SetEase(Ease.InOutQuad));
        sequence.Insert(0f, this.sprite.transform.DOScale(MaxScale, 0.6f).SetEase(Ease.OutExpo));
        sequence.OnComplete(() => {
            Destroy(this.gameObject);
        });
    }
}
