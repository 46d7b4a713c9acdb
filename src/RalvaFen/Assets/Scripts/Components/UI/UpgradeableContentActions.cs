using System;

// What each kind of upgradeable content (a unit, a battle item) fills in: how it shows itself,
// what its upgrade button does and when the upgrade tutorial balloon may point at an item slot.
public abstract partial class UpgradeableContent<T> where T : IFormattable, IConvertible, IComparable
{
    // Shows the essence's current state: caption, level, slots, params, cost.
    public abstract void Refresh();

    protected abstract void OnUpgradeButtonClicked();

    protected abstract bool CanShowUpgradeTutorialBalloon();

    // The upgrade animation of content without item slots for the next level: the param panels
    // show their next values, then OnUpgradeAnimationCompleted.
    protected void AnimateUpgrade()
    {
        AnimateUpgrade(true, false, null);
    }
}
