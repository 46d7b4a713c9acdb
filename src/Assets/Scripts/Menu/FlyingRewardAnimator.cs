/*
 * FlyingRewardAnimator plays the flying-icon animations for a QuestReward and calls one callback
 * after every animation has finished. AnimateReward runs coins, badges, experience, stamina,
 * packs, items and up to two buff types in turn. Before each one it asks the optional delegate to
 * fill a shared Positions object. A counter tracks unfinished steps, and the completion callback
 * fires when it reaches zero. Items and buffs fall back to fixed bottom-panel targets when no end
 * position is supplied.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FlyingRewardAnimator : ScriptableObject
{
    /// <summary>
    /// The caller fills in start and end positions for the given reward type. Properties it leaves
    /// unset stay null after the reset.
    /// </summary>
    public delegate void GetPositionsDelegate(RewardType rewardType, Positions positions);

    [SerializeField]
    private SpriteHolder spriteHolderItems;

    [SerializeField]
    private SpriteHolder spriteHolderCarParts;

    [SerializeField]
    private SpriteHolder spriteHolderBuffs;

    /// <summary>
    /// One instance is reused by every step. Each step reads its values before the next
    /// GetPositions call overwrites them.
    /// </summary>
    private Positions positions = new Positions();

    public void AnimateReward(QuestReward reward,
        GetPositionsDelegate getPositions = null, System.Action completeCallback = null,
        FlyingMoney.Options options = FlyingMoney.Options.None, FlyingMoney.AnimationStepCompletedCallback coinsStepCompleteCallback = null,
        bool shiftItemsDestPosDown = false)
    {
        // Starts at 1 as a guard so the callback can't fire while steps are still being started.
        // The final onStepComplete call releases it. For example, with six fixed steps and one
        // buff present the counter rises to 8, and the callback runs after all seven animations
        // and the guard have counted down.
        int completedStepsCounter = 1;
        System.Action onStepComplete = () =>
        {
            completedStepsCounter--;
            if (completedStepsCounter == 0 && completeCallback != null) {
                completeCallback();
            }
        };

        GetPositions(RewardType.Coins, getPositions, positions);
        // Incremented before the animation starts, so a step that completes at once cannot bring
        // the counter to zero early.
        ++completedStepsCounter;
        MenuManager.Instance.FlyingMoney.AnimateCurrency(positions.StartPosition, positions.EndPosition,
                reward.Currencies[InGameCurrencies.Coins], InGameCurrencies.Coins, onStepComplete, options, coinsStepCompleteCallback);

        GetPositions(RewardType.Badges, getPositions, positions);
        ++completedStepsCounter;
        MenuManager.Instance.FlyingMoney.AnimateCurrency(positions.StartPosition, positions.EndPosition,
                reward.Currencies[InGameCurrencies.Badges], InGameCurrencies.Badges, onStepComplete, options, null);

        GetPositions(RewardType.Experience, getPositions, positions);
        ++completedStepsCounter;
        MenuManager.Instance.FlyingMoney.AnimateExperience(positions.StartPosition,
            reward.XP, onStepComplete, options);

        GetPositions(RewardType.Stamina, getPositions, positions);
        ++completedStepsCounter;
        MenuManager.Instance.FlyingMoney.AnimateStamina(positions.StartPosition,
            reward.Stamina, onStepComplete, options);

        GetPositions(RewardType.Packs, getPositions, positions);
        ++completedStepsCounter;
        // All pack counts in the reward are summed into a single pack animation.
        MenuManager.Instance.FlyingMoney.AnimatePacks(positions.StartPosition,
            reward.Packs.Select(i => i.Value).Sum(), onStepComplete, options);

        // Moves fallback destinations 70 units down when requested. The same shift is passed on to
        // the buff steps.
        Vector2 localShift = new Vector2(0, shiftItemsDestPosDown ? -70 : 0);
        GetPositions(RewardType.Items, getPositions, positions);
        // Without a delegate-supplied end position, item icons fly to the team button.
        if (positions.EndPosition == null)
        {
            positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.TeamButton.image, localShift);
        }

        //Filling icons list
        var itemsSprites = reward.ItemsList.Select(item => spriteHolderItems.GetSprite(item.Id));
        var partsSprites = reward.CarPartsList.Select(part => spriteHolderCarParts.GetSprite(part.ToString()));
        // Item icons come first, then car-part icons, in one animation.
        var icons = itemsSprites.Concat(partsSprites).ToList();

        ++completedStepsCounter;
        MenuManager.Instance.FlyingMoney.AnimateItems(positions.StartPosition, positions.EndPosition, icons, () =>
        {
            // The resume calls run only after the icons land, before the step is counted as done.
            ItemStorage.Instance.ResumeEventItemAdded();
            CarPartsManager.Instance.ResumeEventPartsChanged();
            onStepComplete();
        }, options);

        AnimateBuff(RewardType.BuffEnhancedTeam, BuffManager.Type.EnhancedTeam,
            getPositions, localShift, reward, ref completedStepsCounter,
            onStepComplete, options);
        AnimateBuff(RewardType.BuffImprovedGenerator, BuffManager.Type.ImprovedGenerator,
            getPositions, localShift, reward, ref completedStepsCounter,
            onStepComplete, options);

        // Releases the initial guard count. If every animation has already finished, the callback
        // fires here.
        onStepComplete();
    }

    private void AnimateBuff(RewardType rewardType, BuffManager.Type buffType,
        GetPositionsDelegate getPositions, Vector2 localShift, QuestReward reward, ref int completedStepsCounter,
        System.Action onStepComplete, FlyingMoney.Options options)
    {
        GetPositions(rewardType, getPositions, positions);
        if (positions.EndPosition == null)
        {
            positions.EndPosition = new FlyingMoney.AnimPosition(MenuManager.Instance.BottomButtonsPanel.BuffsDestination.image, localShift);
        }

        int count;
        // A step is added only when the reward contains this buff. It shows count copies of the
        // buff's icon, so three buffs show three icons.
        if (reward.Buffs.TryGetValue(buffType, out count))
        {
            var icons = Enumerable.Repeat(spriteHolderBuffs.GetSprite(buffType.ToString()), count).ToList();
            ++completedStepsCounter;
            MenuManager.Instance.FlyingMoney.AnimateItems(positions.StartPosition, positions.EndPosition, icons, () =>
            {
                BuffManager.Instance.ResumeEventItemAdded();
                onStepComplete();
            }, options);
        }
    }

    /// <summary>
    /// With no delegate, positions is not reset and keeps whatever earlier steps or calls left in
    /// it.
    /// </summary>
    private void GetPositions(RewardType rewardType, GetPositionsDelegate getPositions, Positions positions)
    {
        if (getPositions != null)
        {
            positions.Reset();
            getPositions(rewardType, positions);
        }
    }

    public class Positions
    {
        public FlyingMoney.AnimPosition StartPosition { get; set; }
        public FlyingMoney.AnimPosition EndPosition { get; set; }

        public void Reset()
        {
            StartPosition = null;
            EndPosition = null;
        }
    }
}
