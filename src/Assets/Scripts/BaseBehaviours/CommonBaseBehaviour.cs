/*
 * Base for defended structures such as the bus and the barricade, sharing health-driven death, a
 * lazily fetched health bar, a restartable hit-blink over mask sprites, spark and damage-number
 * spawns, hit and explosion sounds, and the BaseDestroyed event. Subclasses set HealthPoints and
 * call InitSounds before any sound is played, since the audio lists stay null until then.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommonBaseBehaviour : CommonBehaviour
{
    public event Action BaseDestroyed = () => { };

    [SerializeField]
    private List<SpriteRenderer> masks = new List<SpriteRenderer>();
    [SerializeField]
    private PrefabInstance healthBar;
    [SerializeField]
    private GameObject sparkPref;

    private Sequence maskAnim;
    private FxHealthBar healthBarInstance;
    private List<AudioSource> audioSources;
    private AudioSource audioSource;
    /// <summary>
    /// Placeholder health until a subclass assigns its real HealthPoints.
    /// </summary>
    private HealthPoints healthPoints = new HealthPoints(0, 0);

    public override bool IsDead
    {
        get { return healthPoints.IsEmpty; }
    }

    public HealthPoints HealthPoints {
        get { return healthPoints; }
        protected set { healthPoints = value; }
    }

    protected FxHealthBar HealthBar {
        // The health bar instance is fetched on first access and then cached.
        get { return healthBarInstance ?? (healthBarInstance = healthBar.GetInstance<FxHealthBar>()); }
    }

    protected virtual void Awake()
    {
    }

    /// <summary>
    /// Kill(false) stops the blink without completing it, so its OnComplete does not run.
    /// </summary>
    private void OnDestroy()
    {
        if (maskAnim != null)
        {
            maskAnim.Kill(false);
        }
    }

    public override void Destroy()
    {
        Destroy(this.gameObject);
        base.Destroy();
    }

    /// <summary>
    /// Builds a paused sequence that is not auto-killed, so every hit can restart it. It first
    /// shows each mask fully transparent, fades it to alpha 1 in 0.05 s, then back to 0 over 0.5 s,
    /// and hides all masks when done. With no masks, maskAnim stays null and hits do not blink.
    /// </summary>
    protected void InitMasksTween()
    {
        if (masks.Count > 0)
        {
            maskAnim = DOTween.Sequence().Pause().SetAutoKill(false).AppendCallback(() =>
            {
                foreach (SpriteRenderer ren in masks)
                {
                    ren.gameObject.SetActive(true);
                    ren.color = new Color(1, 1, 1, 0);
                }
            });
            foreach (SpriteRenderer ren in masks) 
            {
                SpriteRenderer temp = ren;
                maskAnim.Insert(0, DOTween.ToAlpha(() => { return temp.color; }, x => { temp.color = x; }, 1, 0.05f));
                maskAnim.Insert(0.05f, DOTween.ToAlpha(() => { return temp.color; }, x => { temp.color = x; }, 0, 0.5f));
            }
            maskAnim.OnComplete(() =>
            {
                foreach (SpriteRenderer ren in masks)
                {
                    ren.gameObject.SetActive(false);
                }
            });
        }
    }

    /// <summary>
    /// Builds the tween on first use if needed. Restart replays it from the beginning, even if an
    /// earlier blink is still running.
    /// </summary>
    protected void DoBlinkOnHit()
    {
        if (maskAnim == null)
        {
            InitMasksTween();
        }
        if (maskAnim != null)
        {
            maskAnim.Restart();
        }
    }

    protected void SpawnDamageTextOnHit(Vector3 pos, int dmgValue)
    {
        FxDamageText damageText = Instantiate<FxDamageText>(GameController.Instance.BattleEffects.FxDamageText);
        // x varies by -10 to 9 and y by 55 to 69, plus the sprite offset for this base's z rather
        // than the hit's z. z moves 0.02 toward negative z.
        damageText.transform.position = new Vector3(pos.x + UnityEngine.Random.Range(-10, 10),
                                                    pos.y + UnityEngine.Random.Range(55, 70) + ApplySpriteOffsetY.Get(XYZ.z),
                                                    pos.z - 0.02f);
        damageText.Init(dmgValue);
    }

    protected void SpawnSparkOnHit(Vector3 pos)
    {
        GameObject current = Instantiate(sparkPref);
        current.transform.position = new Vector3(pos.x + UnityEngine.Random.Range(-10, 10),
                                                 pos.y + UnityEngine.Random.Range(5, 10),
                                                 pos.z - 0.02f);
    }

    /// <summary>
    /// Adds five battle-mixer sources for hit sounds and one master-mixer source for the explosion.
    /// Calling it again adds more components.
    /// </summary>
    protected void InitSounds()
    {
        audioSources = new List<AudioSource>();
        for (int i = 0; i < 5; i++)
        {
            AudioSource current = gameObject.AddComponent<AudioSource>();
            SoundManager.Instance.SetBattleMixerGroupToSource(current);
            audioSources.Add(current);
        }

        audioSource = gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetMasterMixerGroupToSource(audioSource);
    }

    protected void PlayBarricadeAttackedSound()
    {
        SoundManager.Instance.BarricadeAttacked(audioSources);
    }

    public void PlayBarricadeExplosionSound()
    {
        SoundManager.Instance.PlayBaseExplosion(audioSource);
    }

    protected void RaiseBaseDestroyed()
    {
        BaseDestroyed.Invoke();
    }

}
