/*
 * A puff of smoke. Init sends it drifting moveDistance units in a random horizontal direction
 * while it fades, then destroys it after two seconds.
 */
using DG.Tweening;
using UnityEngine;

public class ShielderSmoke : MonoBehaviour {
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    public void Init(int moveDistance) {
        float angle = Random.Range(0f, 360);
        // Rotating (moveDistance, 0, 0) about the Y axis keeps the offset in the XZ plane, at the
        // same length for any angle.
        Vector3 relativeDirection = Quaternion.AngleAxis(angle, new Vector3(0f, 1f, 0f)) * new Vector3(moveDistance, 0f, 0f);
        Vector3 toPosition = this.transform.localPosition + relativeDirection;

        Sequence sequence = DOTween.Sequence();

        sequence.Append(this.transform.DOLocalMove(toPosition, 2.0f).SetEase(Ease.OutQuint));
        sequence.Insert(0.0f, DOTween.ToAlpha(() => this.spriteRenderer.color, c => this.spriteRenderer.color = c, 0, 2.0f));

        // A random start angle plus a random extra half turn either way, eased over the same two
        // seconds, so puffs spin differently.
        this.spriteRenderer.transform.Rotate(new Vector3(0, 0, 1), Random.Range(0f, 360f), Space.Self);
        var randomRotation = new Vector3(0, 0, Random.Range(0, 2) == 0 ? 180 : -180);
        sequence.Insert(0.0f, this.spriteRenderer.transform.DORotate(randomRotation, 2.0f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuint));

        sequence.OnComplete(() => {
            Destroy(this.gameObject);
        });
    }
}
