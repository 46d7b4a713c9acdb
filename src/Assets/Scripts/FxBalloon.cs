/*
 * Text balloon that fades in, holds, fades out and destroys itself. A static timestamp gives all
 * balloons one shared cooldown. Callers check CanSpawnBalloon before creating a balloon, and each
 * balloon's Awake restarts the 3 s cooldown.
 */
using DG.Tweening;
using UnityEngine;

public class FxBalloon : BaseBattleUI
{
    static readonly float BalloonSpawnInterval = 3;
    /// <summary>
    /// Shared by all instances and set in Awake, so any new balloon blocks others for
    /// BalloonSpawnInterval seconds of fixed time.
    /// </summary>
    static float lastBalloonSpawnTime;

    [SerializeField] TextV2 text;
    /// <summary>
    /// Both durations are in milliseconds; balloonHideTime is used for the fade-in and for the
    /// fade-out, so 300 and 2000 give 0.3 + 2 + 0.3 = 2.6 s in all.
    /// </summary>
    [SerializeField] int balloonLifeTime;
    [SerializeField] int balloonHideTime;

    CanvasGroup canvasGroup;
    Sequence sequence;

    public string Text
    {
        get
        {
            return text.text;
        }
        set
        {
            text.text = value;
        }
    }

    public static bool CanSpawnBalloon(bool ignoreCooldown = false)
    {
        // ignoreCooldown skips only the time check; the battle must still be in progress.
        if(!ignoreCooldown && Time.fixedTime - lastBalloonSpawnTime < BalloonSpawnInterval)
            return false;

        if (GameController.Instance.BattleState != GameController.BattleStateEnum.InProgress)
            return false;

        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        DestroyOnHide = true;
        canvasGroup = GetComponent<CanvasGroup>();
        lastBalloonSpawnTime = Time.fixedTime;
    }

    void Start()
    {
        // A balloon created after the battle left InProgress is destroyed without being shown.
        if (GameController.Instance.BattleState == GameController.BattleStateEnum.InProgress)
            Animate();
        else
            Destroy(gameObject);
    }

    void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequence);
    }

    void Animate()
    {
        canvasGroup.alpha = 0;
        TweenUtils.KillAndNull(ref sequence);
        sequence = DOTween.Sequence();
        sequence.Append(canvasGroup.DOFade(1, balloonHideTime / 1000f));
        sequence.AppendInterval(balloonLifeTime / 1000f);
        sequence.Append(canvasGroup.DOFade(0, balloonHideTime / 1000f));
        // OnKill nulls the field, so a later KillAndNull in OnHiding or OnDestroy finds nothing
        // left to kill.
        sequence.OnComplete(() => Destroy(gameObject)).OnKill(() => sequence = null);
    }

    protected override void OnHiding()
    {
        base.OnHiding();
        TweenUtils.KillAndNull(ref sequence);
    }
}
