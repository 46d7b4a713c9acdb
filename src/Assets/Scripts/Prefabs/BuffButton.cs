/*
 * A button for one buff type that shows its remaining count, a light sprite, an animation and
 * coloured particles. Init sets the type, count, particle colour and light sprite. OnEnable plays
 * the animator state named after the buff type and starts the particles, and OnDisable stops them.
 * Clicks raise BuffCalled with this button only while the count is above zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuffButton : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Image buffImage;
    [SerializeField]
    private Image lightImage;
    [SerializeField]
    private Button buffButton;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private GameObject buffCircle;
    [SerializeField]
    private TextV2 buffCount;
    [SerializeField]
    private SpriteHolder lightsHolder;
    [SerializeField]
    private ParticleSystem particles;
    [SerializeField]
    private float bottomBalloonOffset;

    private BuffManager.Type buffType;
    private int count;

    /// <summary>
    /// The empty default handler lets BuffCalled be raised without a null check.
    /// </summary>
    public event Action<BuffButton> BuffCalled = (BuffButton a) => { };

    public CanvasGroup CanvasGroup { get { return canvasGroup; } }
    public bool ParticlesObjectActive { set { particles.gameObject.SetActive(value); } }
    public Image Image { get { return buffImage; } }
    public BuffManager.Type Type { get { return buffType; } }
    public float BottomBalloonOffset { get { return bottomBalloonOffset; } }

    private void Awake()
    {
        buffButton.onClick.AddListener(OnBuffButtonClicked);
    }

    private void OnEnable()
    {
        // The animator must contain a state whose name equals the buff type's enum name.
        animator.Play(buffType.ToString());
        lightImage.SetNativeSize();
        particles.gameObject.SetActive(true);
        particles.Play();
    }

    private void OnDisable()
    {
        particles.gameObject.SetActive(false);
        particles.Stop();
    }

    public void UpdateCount(int count)
    {
        this.count = count;
        buffCount.text = count.ToString();
    }

    public void Init(BuffManager.Type buffType, int count = 1)
    {
        this.buffType = buffType;

        UpdateCount(count);
        Colors.SetParticlesStartColor(particles, Colors.BuffColors[buffType]);
        lightImage.sprite = BuffManager.GetBuffLight(buffType, lightsHolder);
    }

    public void SetAsActive(bool isActive = true)
    {
        gameObject.SetActive(isActive);

        // Alpha and the circle are set even when deactivating, so they are already correct when
        // the object is enabled again.
        canvasGroup.alpha = isActive ? 1 : 0;

        buffCircle.SetActive(!isActive);
    }

    private void OnBuffButtonClicked()
    {
        // A count of zero or below ignores the click.
        if (count > 0)
        {
            BuffCalled(this);
        }
    }

    public void SetScale(int scale)
    {
        // The scale is a whole number; for example, 2 gives (2, 2, 2) on both the image and the
        // particles.
        var s = Vector3.one * scale;

        buffImage.transform.localScale = s;
        particles.transform.localScale = s;
    }
}
