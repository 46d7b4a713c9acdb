/*
 * Represents one clickable reward in a loot pack. Init grants the reward at once through the
 * manager that matches its type and sets IsRare. A click disables the button, raises Clicked and
 * fades the item out before destroying it. DoBubble plays a squash-and-spring on the picture. Each
 * tween asks FpsManager for high frame rate under an instance-specific key and releases it when
 * the tween is killed.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class FxLootPackItem : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image pic;

    private Vector3 itemImageInitialScale;

    /// <summary>
    /// Clicked starts with an empty handler, so raising it with no subscribers does not throw.
    /// </summary>
    public event Action<FxLootPackItem> Clicked = a => { };

    public Reward Reward { get; private set; }
    public bool IsRare { get; private set; }
    public CanvasGroup CanvasGroup { get { return canvasGroup; } }
    public bool IsClicked { get; private set; }

    private void Awake()
    {
        itemImageInitialScale = pic.transform.localScale;
    }

    private void Start()
    {
        button.onClick.AddListener(OnDownAction);
    }

    /// <summary>
    /// Init adds the reward to the player's storage immediately, not on click. An unsupported
    /// reward type throws.
    /// </summary>
    public void Init(Reward reward)
    {
        Reward = reward;

        switch (reward.RewardType)
        {
            case ChestPlace.ChestType.Items:

                IsRare = Reward.Item.Type == ItemType.RareItem;

                // The suspend call on the manager is made before each add. The same order is kept
                // for parts and paints.
                ItemStorage.Instance.SuspendEventItemAdded();
                ItemStorage.Instance.AddItem(Reward.Item.Id, 1);

                break;

            case ChestPlace.ChestType.CarPart:

                IsRare = Reward.CarPart.Type == ItemType.RareItem;

                var partId = Reward.CarPart.Id;

                CarPartsManager.Instance.SuspendEventPartsChanged();
                CarPartsManager.Instance.AddOwnedPart(partId);

                break;

            case ChestPlace.ChestType.Paint:

                IsRare = false;

                PaintManager.Instance.SuspendEventPaintsChanged();
                // Which paint is unlocked is only known here, so it is written back into the
                // reward for later readers.
                var paint = PaintManager.Instance.UnlockRandomPaint();

                Reward.Paint = paint;

                break;

            case ChestPlace.ChestType.Buff:

                IsRare = false;
                var type = Reward.Buff.BuffType;
                // The stored buff count comes from a rank-dependent value, cast to int, which
                // truncates it.
                var count = (int)BuffManager.Instance.GetBuffRankDependentValue(type, BuffManager.RankDependentType.CraftCountAtOnce);
                BuffManager.Instance.AddBuffToStorage(Reward.Buff.BuffType, count);

                break;

            case ChestPlace.ChestType.Badges:

                // Badges and Stamina leave IsRare unchanged, which is false on a fresh instance.
                MoneyManager.Instance.AddCurrencyToStash(InGameCurrencies.Badges, reward.Currency.Count);
                break;

            case ChestPlace.ChestType.Stamina:
                StaminaManager.Instance.AddToStash(reward.StaminaDrop.Count);
                break;

            default:
                throw new InvalidOperationException("Unsupported chestType in FxLootPackItem: " + reward.RewardType);
        }
    }

    private void OnDownAction()
    {
        // Turning off the button allows only one click to take effect.
        button.interactable = false;
        IsClicked = true;
        Clicked(this);

        // The instance ID makes the key unique per item, so concurrent items push and pop
        // separately.
        var sender = GetType().Name + "_OnDownAction" + GetInstanceID();
        FpsManager.Instance.PushHighFps(sender);
        // The pop sits in OnKill so it also runs when the tween finishes, since DOTween kills
        // finished tweens by default.
        canvasGroup.DOFade(0f, 0.2f).OnComplete(() =>
        {
            Destroy(gameObject);
        }).OnKill(() =>
        {
            FpsManager.Instance.PopFps(sender);
        });
    }

    public void DoBubble()
    {
        // The scale is reset first, so repeated calls start from the original size. The picture
        // shrinks to 85 % in 0.1 s, then springs back over 0.8 s.
        pic.transform.localScale = itemImageInitialScale;
        var sender = GetType().Name + "_DoBubble" + GetInstanceID();
        FpsManager.Instance.PushHighFps(sender);
        DOTween.Sequence()
            .Append(pic.transform.DOScale(itemImageInitialScale * 0.85f, 0.1f).SetEase(Ease.OutQuad))
            .Append(pic.transform.DOScale(itemImageInitialScale, 0.8f).SetEase(Ease.OutElastic))
            .OnKill(() =>
        {
            FpsManager.Instance.PopFps(sender);
        });
    }
}
