/*
 * One burning sprite with its own black smoke. Hide kills the smoke and fades the sprite over 0.2
 * s. IsHided turns true only after the sprite fade has completed and the smoke has been destroyed.
 * LifeTime is set by the owner.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class FxIdleFire : MonoBehaviour
{
    const string ClipName = "molotov_idle";

    [SerializeField] Animator animator;
    [SerializeField] SpriteRenderer sprite;
    [SerializeField] Transform spriteContainer;
    [SerializeField] Vector3 smokeOffset;
    FxBlackSmoke smokeInstance;

    bool smokeDestoyCalled;
    bool hideComplete;
    bool hideCalled;

    public float LifeTime { get; set; }
    public bool IsHided { get; set; }

    void Start()
    {
        smokeInstance = Instantiate(GameController.Instance.BattleEffects.FxBlackSmoke);
        smokeInstance.transform.SetParent(spriteContainer, false);
        smokeInstance.transform.localPosition = smokeOffset;
        smokeInstance.SmokeDestroy += OnSmokeDestroy;

        smokeDestoyCalled = false;
        hideComplete = false;

        // A random normalized start time keeps neighbouring fires out of step.
        animator.Play(ClipName, 0, UnityEngine.Random.Range(0f, 1f));
    }

    void OnSmokeDestroy()
    {
        smokeInstance.SmokeDestroy -= OnSmokeDestroy;
        smokeDestoyCalled = true;
        CheckHide();
    }

    public void Hide()
    {
        if (hideCalled)
            return;
        hideCalled = true;

        if (smokeInstance != null)
            smokeInstance.Kill();

        var tween = DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0, 0.2f);
        tween.OnComplete(HideComplete);
    }

    void HideComplete()
    {
        hideComplete = true;
        CheckHide();
    }

    void CheckHide()
    {
        // Set from both flags, so whichever of the two callbacks arrives last makes IsHided true.
        IsHided = smokeDestoyCalled && hideComplete;
    }
}
