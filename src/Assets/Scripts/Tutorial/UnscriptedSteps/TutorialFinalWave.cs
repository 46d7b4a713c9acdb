/*
 * Unscripted final wave step that pulses the balloon's final wave image once the balloon text
 * appears, and stops the pulse when disabled.
 */
using DG.Tweening;
using UnityEngine.UI;

public class TutorialFinalWave : UnscriptedStep
{
    #region Fields

    private Image finalWaveImage;
    private Tween tween;

    #endregion

    #region Overrides

    public override string TutorialName { get { return "TutorialFinalBar"; } }

    #endregion

    protected override void Awake()
    {
        base.Awake();

        finalWaveImage = GameController.Instance.CanvasHudBattle.DriverMenu.Balloon.ImageFinalWave;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        // Reset to transparent on each enable so the pulse starts from 0.
        finalWaveImage.SetAlpha(0);

        Balloon.BalloonTextAppeared += OnBalloonTextAppeared;
    }

    protected override void OnDisable()
    {
        Balloon.BalloonTextAppeared -= OnBalloonTextAppeared;
        TweenUtils.KillAndNull(ref tween, false);

        base.OnDisable();
    }

    private void OnBalloonTextAppeared()
    {
        // Killing any earlier tween first keeps repeated text appearances from stacking tweens.
        TweenUtils.KillAndNull(ref tween, false);

        // Fades between the current alpha and 1 every half second indefinitely; SetUpdate(true)
        // runs it on unscaled time, so a zero timeScale does not freeze it.
        tween = finalWaveImage
            .DOFade(1f, 0.5f)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.Linear)
            .SetUpdate(true);
    }
}
