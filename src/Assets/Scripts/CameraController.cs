/*
 * Plays two independent camera shakes with DOTween, a ground-hit shake and a short recoil per
 * bullet shot, each with its own offset; UpdatePosition sets the local position to their sum after
 * every step. Starting either kind first kills the running one of that kind, and OnKill clears the
 * field so null means none is running.
 */
using UnityEngine;
using DG.Tweening;

public class CameraController : MonoBehaviour
{
    private const int BulletShotLength = 4;
    private const float DurationForward = 0.016f;
    private const float DurationBack = 0.096f;
    private Tween shakeOnGroundHit;
    private Tween shakeOnBulletShot;
    private Vector3 currentGroundHitOffset;
    private Vector3 currentBulletShotOffset;

    public void ShakeOnGroundHit(float duration)
    {
        if (shakeOnGroundHit != null)
        {
            TweenUtils.KillAndNull(ref shakeOnGroundHit, false);
        }
        shakeOnGroundHit = DOTween.Shake(() => currentGroundHitOffset, v =>
        {
            currentGroundHitOffset = v;
            UpdatePosition();
        }, duration, new Vector3(2.5f, 5, 0), 20, 90, true).OnKill(() => { shakeOnGroundHit = null; });
    }

    public void ShakeOnBulletShot()
    {
        if (shakeOnBulletShot != null)
        {
            TweenUtils.KillAndNull(ref shakeOnBulletShot, false);
        }

        // Random direction, length 4; the target builds on the current offset, so a shot during a
        // recoil pushes further out.
        float angle = Random.Range(0, 2 * Mathf.PI);
        Vector3 delta = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * BulletShotLength;
        Vector3 target = currentBulletShotOffset + delta;

        shakeOnBulletShot = DOTween.Sequence().
            Append(DOTween.To(() => currentBulletShotOffset, v =>
            {
                currentBulletShotOffset = v;
                UpdatePosition();
            }, target, DurationForward)).
            Append(DOTween.To(() => target, v =>
            {
                currentBulletShotOffset = v;
                UpdatePosition();
            }, Vector3.zero, DurationBack)).
            OnKill(() => { shakeOnBulletShot = null; });
    }

    private void UpdatePosition()
    {
        transform.localPosition = currentGroundHitOffset + currentBulletShotOffset;
    }

    public void StopShake()
    {
        // Only the ground-hit shake; the recoil runs on until it ends or OnDestroy.
        TweenUtils.KillAndNull(ref shakeOnGroundHit, true);
    }

    public void OnDestroy()
    {
        StopShake();
        TweenUtils.KillAndNull(ref shakeOnBulletShot, true);
    }
}
