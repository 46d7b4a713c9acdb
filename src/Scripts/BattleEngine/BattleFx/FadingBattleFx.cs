using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Battle effect that plays its clip, lies for a while (blood, sparks, explosions) and then fades away.
/// </summary>
public class FadingBattleFx : BaseBattleFx
{
  [SerializeField] private AnimationEventHandler animationHandler;
  // milliseconds the last frame stays after the clip, then the time of fading
  [SerializeField] private int lifeTime = 3000;
  [SerializeField] private int fadeTime = 500;

  private Tweener fadeTween;

  public AnimationEventHandler AnimationHandler
  {
    get { return animationHandler; }
  }

  protected override void Awake()
  {
    base.Awake();
    if (animationHandler == null)
      animationHandler = GetComponentInChildren<AnimationEventHandler>();
  }

  protected override void Start()
  {
    base.Start();
    StartCoroutine(CoLive());
  }

  private IEnumerator CoLive()
  {
    while (!IsClipEnded())
      yield return new WaitForFixedUpdate();

    float endTime = Time.fixedTime + lifeTime / 1000f;
    while (Time.fixedTime < endTime)
      yield return new WaitForFixedUpdate();

    fadeTween = DOTween.ToAlpha(() => Sprite.color, c => Sprite.color = c, 0, fadeTime / 1000f)
      .OnComplete(() => Destroy(gameObject))
      .OnKill(() => fadeTween = null);
  }

  private void OnDestroy()
  {
    TweenUtils.KillAndNull(ref fadeTween);
  }
}
